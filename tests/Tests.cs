using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine's state is static, as Unity's is, so the tests take turns
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example's scene, on a fresh scene, after its first frames have run the scripts' Start and the
// rest of TWPPFXLerper's prewarm
public abstract class SceneTest
{
    protected readonly Demo demo;

    // The scripts' awaits come back when a timer fires on a pool thread, and the test host keeps the few
    // pool threads a small machine starts with busy
    static SceneTest() => ThreadPool.SetMinThreads(16, 16);

    protected SceneTest(float transitionTime = 0.3f)
    {
        // Destroys every root object left by an earlier test that was not kept, so each test sees
        // only its own Demo.
        SceneManager.LoadScene("Test");
        demo = new Demo();
        // ZeroTimeTests passes 0 here; every other class uses 0.3 s.
        demo.root.GetComponent<SwitchKey>().transitionTime = transitionTime;
        // About six frames: the first runs every Start, and the rest let the scripts' first awaits
        // come back.
        Engine.RunFor(0.1f);
    }

    // Frames until done, with a generous limit
    protected static void Until(Func<bool> done) => Assert.True(Engine.RunFor(5, done));

    protected static void Press() => Engine.Press(KeyCode.Alpha1);

    protected static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>
    /// Exactly one universe is on: true means every A collider is enabled and every B collider is
    /// disabled.
    /// </summary>
    protected void AssertUniverseAOn(bool on)
    {
        Assert.All(demo.collidersA, c => Assert.Equal(on, c.enabled));
        Assert.All(demo.collidersB, c => Assert.Equal(!on, c.enabled));
    }
}

public class SwitchTests : SceneTest
{
    [Fact]
    public void CollidersFlipOncePastHalfAndBack()
    {
        // The scene starts with universe B on.
        AssertUniverseAOn(false);
        Press();
        // One frame consumes the press, so start is taken from the frame in which the switch
        // began.
        Engine.Frame();
        float start = Time.time;
        Until(() => demo.collidersA[0].enabled);
        // The flip comes after more than 0.15 s, half the 0.3 s transition, not on the press.
        Assert.True(Time.time - start > 0.15f);
        AssertUniverseAOn(true);
        Engine.RunFor(0.5f);
        AssertUniverseAOn(true);
        Press();
        Until(() => !demo.collidersA[0].enabled);
        AssertUniverseAOn(false);
    }

    [Fact]
    public void SongsCrossfadeAndMuteTheOutgoingOne()
    {
        AudioSource a = demo.songs[0], b = demo.songs[1];
        Assert.True(a.isPlaying && b.isPlaying);
        // Both songs play from the start, with A at full volume and B silent.
        Assert.Equal((1f, 0f), (a.volume, b.volume));
        Press();
        Until(() => b.volume > 0);
        // Mid-fade the two volumes sum to 1 within three decimals, for example 0.7 and 0.3.
        Assert.Equal(1f, a.volume + b.volume, 3);
        Until(() => a.mute);
        Assert.True(a.volume < 0.5f && b.volume == 1 && !b.mute);
        Press();
        Until(() => b.mute);
        Assert.True(a.volume == 1 && b.volume < 0.5f && !a.mute);
    }

    [Fact]
    public void PressDuringASwitchIsIgnored()
    {
        Press();
        Until(() => demo.songs[1].volume > 0);
        // This press lands while the first switch is still fading in B.
        Press();
        Engine.RunFor(1);
        AssertUniverseAOn(true);
        Assert.True(demo.songs[0].mute && !demo.songs[1].mute);
        // After 1 s the scene is just where the first switch alone leaves it.
        Assert.Same(demo.profileB, demo.volume.profile);
    }

    [Fact]
    public void VolumeBlendsToBAndBackLeavingTheAssets()
    {
        Assert.Same(demo.profileA, demo.volume.profile);
        Assert.Equal(Demo.intensityA, demo.volume.weight);
        Press();
        Engine.Frame();
        float start = Time.time;
        Until(() => demo.volume.weight < Demo.intensityA);
        // Part is the elapsed share of the 0.3 s transition: after 0.1 s it is 1/3, giving an
        // expected weight of Lerp(1, 0.5, 1/3) ≈ 0.833, saturation ≈ -33.3 and postExposure 0.5.
        float part = (Time.time - start) / 0.3f;
        ColorAdjustments blend = Demo.Effect(demo.volume.profile);
        Assert.Equal(Mathf.Lerp(Demo.intensityA, Demo.intensityB, part), demo.volume.weight, 3);
        Assert.Equal(-100f * part, blend.saturation.value, 2);
        Assert.Equal(1.5f * part, blend.postExposure.value, 3);
        Until(() => demo.volume.profile == demo.profileB);
        Assert.Equal(Demo.intensityB, demo.volume.weight);
        // The blend must not write into the assets themselves.
        Assert.Equal((0f, 0f), (Demo.Effect(demo.profileA).saturation.value, Demo.Effect(demo.profileA).postExposure.value));
        Assert.Equal((-100f, 1.5f), (Demo.Effect(demo.profileB).saturation.value, Demo.Effect(demo.profileB).postExposure.value));
        Press();
        Until(() => demo.volume.profile == demo.profileA);
        Assert.Equal(Demo.intensityA, demo.volume.weight);
    }
}

public class ZeroTimeTests : SceneTest
{
    public ZeroTimeTests() : base(0) { }

    [Fact]
    public void CollidersAndSongsSwitchAtOnce()
    {
        Press();
        Engine.RunFor(0.1f);
        AssertUniverseAOn(true);
        Assert.Equal((true, 1f), (demo.songs[0].mute, demo.songs[1].volume));
    }
}

public class PPFXLerpTests : SceneTest
{
    [Fact]
    public void IncompatibleProfilesLogAndKeepThePreviousSettings()
    {
        Volume other = new GameObject("Other").AddComponent<Volume>();
        // The prepared settings are B as target, a time of 0, the demo's volume and a weight of
        // 0.25.
        PPFXLerp.SetPPFXLerp(demo.profileA, demo.profileB, 0, demo.volume, 1, 0.25f);
        // Pairing profile A with an empty profile is the incompatible case, sent to a volume that
        // has no profile.
        string log = Logged(() => PPFXLerp.SetPPFXLerp(demo.profileA, ScriptableObject.CreateInstance<VolumeProfile>(), 0, other));
        Assert.Contains("VOLUMES NOT COMPATIBLE FOR LERP!", log);
        // With the earlier time of 0 the results are checked right after the call, with no frames
        // run.
        Engine.Invoke(PPFXLerp.DoPPFXLerp);
        Assert.Same(demo.profileB, demo.volume.profile);
        Assert.Equal(0.25f, demo.volume.weight);
        Assert.Null(other.profile);
    }

    [Fact]
    public void CallWhileRunningWarnsAndChangesNothing()
    {
        // A 0.3 s lerp, so the second call below comes while the first is still running.
        PPFXLerp.SetPPFXLerp(demo.profileA, demo.profileB, 0.3f, demo.volume, 1, 0.5f);
        Engine.Invoke(PPFXLerp.DoPPFXLerp);
        string log = Logged(() => Engine.Invoke(PPFXLerp.DoPPFXLerp));
        Assert.Contains("Already running a lerp!", log);
        Until(() => !PPFXLerp.Running);
        Assert.Same(demo.profileB, demo.volume.profile);
        Assert.Equal(0.5f, demo.volume.weight);
    }
}

public class TransitionTests : SceneTest
{
    /// <summary>
    /// The red colour tells the canvas apart: its r of 1 shows the given colour was used.
    /// </summary>
    private static void LoadScene(string name, float time) => Engine.Invoke(() => Transition.LoadScene(name, new Color(1, 0, 0, 1), time));

    [Fact]
    public void FadesInLoadsTheSceneAndFadesOut()
    {
        LoadScene("Next", 0.3f);
        Image canvas = UnityEngine.Object.FindObjectOfType<Image>();
        // The canvas exists as soon as LoadScene is called, with the given colour at alpha 0.
        Assert.Equal((1f, 0f), (canvas.color.r, canvas.color.a));
        List<float> rising = new List<float>(), falling = new List<float>();
        Until(() =>
        {
            rising.Add(canvas.color.a);
            return SceneManager.GetActiveScene().name == "Next";
        });
        Assert.Equal(1f, canvas.color.a);
        // The canvas survives the load while the demo's root is destroyed with the old scene.
        Assert.True(canvas);
        Assert.False(demo.root);
        Until(() =>
        {
            falling.Add(canvas.color.a);
            return !canvas;
        });
        // Alpha never falls while fading in and never rises while fading out, checked frame by
        // frame.
        Assert.Equal(rising.OrderBy(a => a), rising);
        Assert.Equal(falling.OrderByDescending(a => a), falling);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CallDuringATransitionIsRefusedAndALaterOneWorks()
    {
        LoadScene("Next", 0.3f);
        // A second call while the first is running only logs, and the first transition still ends
        // in Next.
        string log = Logged(() => LoadScene("Other", 0.3f));
        Assert.Contains("Already transitioning!", log);
        Until(() => !UnityEngine.Object.FindObjectOfType<Image>());
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        // Time 0 checks that a new transition is accepted once the canvas of the first is gone.
        LoadScene("Other", 0);
        Until(() => SceneManager.GetActiveScene().name == "Other");
    }
}
