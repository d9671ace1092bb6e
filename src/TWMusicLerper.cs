using UnityEngine;
using System.Threading.Tasks;

public class TWMusicLerper : MonoBehaviour
{
    private float duration;

    [Range(0,1)]
    [SerializeField] private float songAVolume = 1f;
    [Range(0,1)]
    [SerializeField] private float songBVolume = 1f;


    [SerializeField] private AudioClip songA;
    [SerializeField] private AudioClip songB;

    private AudioSource sourceA;

    private AudioSource sourceB;
    /// <summary>
    /// When false, track A is the audible one. Each accepted keypress toggles this before fading,
    /// so true fades toward B.
    /// </summary>
    private bool flip = false; //flip between states of self

    private bool busy = false;
    private KeyCode triggerCode;

    // Start is called before the first frame update
    void Start()
    {
        triggerCode = GetComponent<SwitchKey>().triggerCode;
        duration = GetComponent<SwitchKey>().transitionTime;

        sourceA = gameObject.AddComponent<AudioSource>();
        sourceB = gameObject.AddComponent<AudioSource>();

        sourceA.clip = songA;
        sourceB.clip = songB;

        sourceA.volume = songAVolume;
        // Both tracks play from Start so they stay aligned, and only their volumes change. B
        // begins silent.
        sourceB.volume = 0;

        sourceA.Play();
        sourceB.Play();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(triggerCode))
        {
            if (busy)
            {
                return;
            }
            flip = !flip;
            DoMusicLerp();
        }
    }

    async void DoMusicLerp()
    {
        if (busy) //don't call this fn while it's already running...
        {
            Debug.LogWarning("Already running a lerp! Please first ensure the previous lerp is completed.");
            return;
        }
        busy = true;
        
        // Both are unmuted so the incoming track is heard during the fade.
        sourceA.mute = false;
        sourceB.mute = false;

        float startTime = Time.time; //take note of the starting time
        while (Time.time < startTime + duration) //while we haven't elapsed...
        {
            float dt = Time.time - startTime; //how much time has elapsed so far
            
            if (flip)
            {
                sourceB.volume = Mathf.Lerp(0, songBVolume, dt / duration); //lerp the weight
                sourceA.volume = Mathf.Lerp(songAVolume, 0, dt / duration); //lerp the weight
            }
            else //not flip
            {
                sourceA.volume = Mathf.Lerp(0, songAVolume, dt / duration); //lerp the weight
                sourceB.volume = Mathf.Lerp(songBVolume, 0, dt / duration); //lerp the weight
            }


            await Task.Delay(1); //delay a tick (:
        }

        // The outgoing track is muted, not stopped, so it keeps its playback position. The incoming
        // one is set to its full volume, which the last step's fraction stays below.
        if (flip)
        {
            sourceA.mute = true;
            sourceB.volume = songBVolume;
        }
        else
        {
            sourceB.mute = true;
            sourceA.volume = songAVolume;
        }
        busy = false; //set our flag!
    }

}
