using UnityEngine;
using System.Threading.Tasks;

/// <summary>
/// Needs children named UniverseA and UniverseB. Their colliders are collected once in Start, so
/// colliders added later are not switched.
/// </summary>
public class TWColliderLerper : MonoBehaviour
{
    private Collider[] collsA;
    private Collider[] collsB;
    private bool busy = false;
    private float duration;
    private KeyCode triggerCode;

    // Start is called before the first frame update
    void Start()
    {
        // controls
        triggerCode = GetComponent<SwitchKey>().triggerCode;
        duration = GetComponent<SwitchKey>().transitionTime;
        Transform trA = transform.Find("UniverseA");
        Transform trB = transform.Find("UniverseB");
        collsA = trA.GetComponentsInChildren<Collider>();
        collsB = trB.GetComponentsInChildren<Collider>();

        // A off, B on
        foreach (Collider c in collsA)
        {
            c.enabled = false;
        }
        foreach (Collider c in collsB)
        {
            c.enabled = true;
        }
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

            DoColliderLerp();
        }
    }

    /// <summary>
    /// Each collider is toggled rather than set, so the two sets stay opposite only because Start
    /// made them opposite.
    /// </summary>
    void FlipColliders()
    {
        foreach (Collider c in collsA)
        {
            c.enabled = !c.enabled;
        }
        foreach (Collider c in collsB)
        {
            c.enabled = !c.enabled;
        }
    }

    private async void DoColliderLerp() 
    {

        if (busy)
        {
            Debug.LogWarning("Already running a lerp! Please first ensure the previous lerp is completed.");
            return;
        }
        busy = true;

        float startTime = Time.time; //take note of the starting time
        bool pastMid = false;

        while (Time.time < startTime + duration) //while we haven't elapsed...
        {
            float dt = Time.time - startTime; //how much time has elapsed so far

            // Flips once, on the first tick past half. With a transitionTime of 0.3 that is after
            // 0.15 s.
            if (!pastMid && dt / duration > .5f)
            {
                pastMid = true;
                FlipColliders();
            }
            await Task.Delay(1); //delay a tick (:
        }
        if (!pastMid) //no tick fell past half: a duration of 0, or a frame longer than the second half
        {
            FlipColliders();
        }
        busy = false;
    }

}
