// The example: does the engine's part for the scripts in src/ on the stand-in in stubs/. It builds one scene,
// then reads commands from standard input: a KeyCode name presses that key, "wait S" runs frames for S
// seconds and prints the state every 0.1 s, "load NAME" starts a transition to scene NAME.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds one scene for the scripts: a root named TwoWorlds with SwitchKey, TWColliderLerper,
/// TWMusicLerper, a Volume and TWPPFXLerper, and two child universes of colliders. It keeps
/// references to what it built so State can report them after the scripts have run.
/// </summary>
public class Demo
{
    /// <summary>
    /// Copied into TWPPFXLerper's intensityA and intensityB fields, and the tests compare the
    /// volume's weight with them.
    /// </summary>
    public const float intensityA = 1f, intensityB = 0.5f;

    public readonly GameObject root = new GameObject("TwoWorlds");
    public readonly Collider[] collidersA, collidersB;
    public readonly Volume volume;
    /// <summary>
    /// A has saturation 0 and postExposure 0, B has -100 and 1.5; State tells these assets apart by
    /// reference.
    /// </summary>
    public readonly VolumeProfile profileA = Profile(0f, 0f), profileB = Profile(-100f, 1.5f);

    public Demo()
    {
        root.AddComponent<SwitchKey>();
        root.AddComponent<TWColliderLerper>();
        collidersA = Universe("UniverseA");
        collidersB = Universe("UniverseB");
        Serialize(root.AddComponent<TWMusicLerper>(), ("songA", new AudioClip { name = "songA" }), ("songB", new AudioClip { name = "songB" }));
        // The Volume must exist before the next line, which hands it to TWPPFXLerper.
        volume = root.AddComponent<Volume>();
        Serialize(root.AddComponent<TWPPFXLerper>(), ("volume", volume), ("PPFXA", profileA), ("PPFXB", profileB), ("intensityA", intensityA), ("intensityB", intensityB));
    }

    // Songs A and B, once TWMusicLerper's Start has added their sources
    public AudioSource[] songs => root.GetComponentsInChildren<AudioSource>();

    public static VolumeProfile Profile(float saturation, float postExposure)
    {
        VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
        ColorAdjustments effect = ScriptableObject.CreateInstance<ColorAdjustments>();
        effect.saturation.value = saturation;
        effect.postExposure.value = postExposure;
        profile.components.Add(effect);
        return profile;
    }

    // The profile's one effect
    public static ColorAdjustments Effect(VolumeProfile profile) => (ColorAdjustments)profile.components[0];

    // A child holding two colliders, one of them on a child of its own
    private Collider[] Universe(string name)
    {
        GameObject universe = new GameObject(name);
        // Parenting under root means that destroying root on a scene load destroys the universes
        // as well.
        universe.transform.parent = root.transform;
        universe.AddComponent<Collider>();
        GameObject ground = new GameObject(name + "Ground");
        ground.transform.parent = universe.transform;
        ground.AddComponent<Collider>();
        // The universe's own collider comes first and its ground's second, so index 0 is the
        // universe itself.
        return universe.GetComponentsInChildren<Collider>();
    }

    // Sets serialized fields as Unity's scene loading does, before Start
    private static void Serialize(Component component, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
        {
            // Only non-public instance fields declared on the component's own type are found; a
            // misspelt name gives null here and SetValue then throws a NullReferenceException.
            component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(component, value);
        }
    }

    public string State()
    {
        // Invariant formatting keeps a '.' decimal point whatever the machine's culture.
        string line = FormattableString.Invariant($"{Time.time:F2}s scene {SceneManager.GetActiveScene().name}");
        Image canvas = UnityEngine.Object.FindObjectOfType<Image>();
        // The Image exists only while a transition canvas is in the scene; with none,
        // FindObjectOfType gives null, which converts to false.
        if (canvas)
        {
            line += FormattableString.Invariant($" | canvas alpha {canvas.color.a:F2}");
        }
        // After a scene load root is destroyed and converts to false, so the rest, which reads its
        // components, is skipped.
        if (!root)
        {
            return line;
        }
        line += $" | colliders A {On(collidersA)} B {On(collidersB)}";
        // Empty until TWMusicLerper's Start has run in the first frame.
        foreach (AudioSource song in songs)
        {
            line += FormattableString.Invariant($" | {song.clip.name} {song.volume:F2}{(song.mute ? " muted" : "")}");
        }
        if (volume.profile)
        {
            ColorAdjustments effect = Effect(volume.profile);
            // Any profile other than the two assets, such as the one on the volume mid-blend, is
            // reported as blend.
            string asset = volume.profile == profileA ? "A" : volume.profile == profileB ? "B" : "blend";
            line += FormattableString.Invariant($" | profile {asset} weight {volume.weight:F2} saturation {effect.saturation.value:F1} postExposure {effect.postExposure.value:F2}");
        }
        return line;
    }

    /// <summary>
    /// One collider enabled and one disabled gives mixed; an empty array counts as on, because All
    /// is true for no elements.
    /// </summary>
    private static string On(Collider[] colliders) => colliders.All(c => c.enabled) ? "on" : colliders.Any(c => c.enabled) ? "mixed" : "off";

    public static void Main()
    {
        Demo demo = new Demo();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            if (words[0] == "wait" && words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            {
                // Ticks are seconds times 10, rounded to even: wait 1 runs 10 ticks, wait 0.25
                // runs 2 (2.5 rounds down), and wait 0.04 or a negative value prints nothing.
                for (int tick = 0; tick < Math.Round(seconds * 10); tick++)
                {
                    Engine.RunFor(0.1f);
                    Console.WriteLine(demo.State());
                }
            }
            else if (words[0] == "load" && words.Length == 2)
            {
                // Invoke installs the loop's context, so the transition's awaits resume in a later
                // frame's pump rather than on a pool thread.
                Engine.Invoke(() => Transition.LoadScene(words[1], Color.black, 0.3f));
            }
            else if (words.Length == 1 && Enum.TryParse(words[0], out KeyCode key) && Enum.IsDefined(key))
            {
                // The key only registers as down during the next frame, which runs at the next
                // wait.
                Engine.Press(key);
            }
            else
            {
                Console.WriteLine($"unknown command: {line} (a KeyCode name such as Alpha1, wait S or load NAME)");
            }
        }
    }
}
