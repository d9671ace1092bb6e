using UnityEngine;
using System.Threading.Tasks;
using UnityEngine.Rendering;

public class TWPPFXLerper : MonoBehaviour 
{
    private float duration;

    [SerializeField] private float intensityA = 1;
    [SerializeField] private float intensityB = 1;

    [SerializeField] private Volume volume;

    [SerializeField] private VolumeProfile PPFXA;

    [SerializeField] private VolumeProfile PPFXB;
    private bool flip = false; //flip between the states of self

    private KeyCode triggerCode;
    private bool warmed = false;

    // Start is called before the first frame update
    void Start()
    {
        //we must do the warmup automatically, or else it will lag and the music can be off...
        Prewarm();
        // Set as soon as Prewarm reaches its first await, not after it finishes.
        warmed = true;
    }

    /// <summary>
    /// Runs a zero-length B to A blend so the volume starts on profile A at intensityA. The copying
    /// and reflection work also happen before the first keypress.
    /// </summary>
    async void Prewarm()
    {
        triggerCode = GetComponent<SwitchKey>().triggerCode;
        duration = 0;
        PPFXLerp.SetPPFXLerp(PPFXB, PPFXA, duration, volume, intensityB, intensityA);
        PPFXLerp.DoPPFXLerp();
        await Task.Delay(1);
        // SetPPFXLerp already stored the 0 duration, so this only affects later blends.
        duration = GetComponent<SwitchKey>().transitionTime;
    }

    // Update is called once per frame
    void Update()
    {
        if (!warmed) //we wait for the prewarm to start before being able to trigger scene changes
        {
            return;
        }

        // Test key to trigger post-fx lerp
        if (Input.GetKeyDown(triggerCode))
        {
            // Keypresses during a blend are ignored, so flip stays in step with the volume.
            if (PPFXLerp.Running)
            {
                return;
            }
            flip = !flip;
            // true blends A to B; false blends back from B to A.
            if (flip)
            {
                PPFXLerp.SetPPFXLerp(PPFXA, PPFXB, duration, volume, intensityA, intensityB);
            }
            else //not flip
            {
                PPFXLerp.SetPPFXLerp(PPFXB, PPFXA, duration, volume, intensityB, intensityA);
            }
            PPFXLerp.DoPPFXLerp();
        }
    }

}
