using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

/// <summary>
/// Static state, so only one profile blend can exist at a time across the scene; Running reports
/// whether it is in progress.
/// </summary>
public static class PPFXLerp //Lerp between volume profiles
{
    private static VolumeProfile fProfile;
    private static VolumeProfile tProfile;
    private static Volume volume;
    private static float lerpDuration;
    private static IEnumerable <Type> VCTypes; //volume component types to check for compatibility

    private struct PPFXLerpData //holds relevant data
    {
        public FloatParameter parameter;
        public float from;
        public float to;

        public PPFXLerpData(FloatParameter parameter, float from, float to)
        {
            this.parameter = parameter;
            this.from = from;
            this.to = to;
        }
    }

    private static float fWeight = 1; //the weight of the profile we're going FROM
    private static float tWeight = 1; //the weight of the profile we're going TO

    private static List<PPFXLerpData> mapping = new List<PPFXLerpData>(); //holds the corresponding float parameters with their from and to values

    private static bool running = false;
    public static bool Running
    {
        get
        {
            return running;
        }
    }

    /// <summary>
    /// Components are paired by index, so both profiles must list the same component types in the
    /// same order. On a mismatch it logs an error and keeps the previous blend settings.
    /// </summary>
    public static void SetPPFXLerp (VolumeProfile from, VolumeProfile to, float duration, Volume vol, float fromAm = 1, float toAm = 1) //set the parameters for the lerp 
    {
        //empty profiles will always be truthy among each other
        var fromTypes = from.components.Select(x => x.GetType()); //all types from profile to lerp FROM
        var toTypes = to.components.Select(x => x.GetType()); //all types from profile to lerp TO

        //if they don't match, then we can't lerp, log an error
        if (!fromTypes.SequenceEqual(toTypes))
        {
            Debug.LogError("VOLUMES NOT COMPATIBLE FOR LERP!");
            return;
        }

        //setting our global variables to the arg passed ones
        volume = vol;
        fProfile = from;
        tProfile = to;
        lerpDuration = duration;
        fWeight = fromAm;
        tWeight = toAm;

        // The volume gets a fresh profile filled with copies of the FROM components, so the blend
        // writes into the copies and not into the profile assets.
        volume.profile = ScriptableObject.CreateInstance<VolumeProfile>(); //create a new volume profile for the volume component
        volume.weight = fWeight; //set the volume weight to the profile fromam

        //make sure our components are there in our new profile
        for (int i = 0; i < from.components.Count; i++)
        {
            volume.profile.components.Add(UnityEngine.Object.Instantiate(from.components[i])); //create a copy because we shouldn't be modifying the scriptable object...
        }

        mapping = new List<PPFXLerpData>(); //reset to zero

        //find the RELEVANT parameters 
        for (int i = 0; i < volume.profile.components.Count; i++) //loop over all components
        {
            var fromComp = from.components[i];
            var toComp = to.components[i];
            var currentComp = volume.profile.components[i];

            var fields = currentComp.GetType().GetFields(); //all public fields of the component
            foreach (var field in fields)
            {
                // Only FloatParameter and ClampedFloatParameter fields are blended. Other
                // parameters keep their FROM values until the final swap to the TO profile.
                if (field.FieldType != typeof(FloatParameter) && field.FieldType != typeof(ClampedFloatParameter))
                {
                    continue;
                }
                //add parameter to mapping
                mapping.Add(new PPFXLerpData((FloatParameter)field.GetValue(currentComp), ((FloatParameter)field.GetValue(fromComp)).value, ((FloatParameter)field.GetValue(toComp)).value));
            }
        }
    }

    public static async void DoPPFXLerp() //actually do the lerp according to the params
    {
        // Call SetPPFXLerp only while Running is false. It does not check the flag and would
        // replace the mapping and the volume's profile during a blend.
        if (running) //don't call this fn while it's already running...
        {
            Debug.LogWarning("Already running a lerp! Please first ensure the previous lerp is completed by checking PPFX.Running");
            return;
        }
        running = true;

        float startTime = Time.time; //take note of the starting time

        // With a duration of 0 the loop never runs, and the volume jumps straight to the TO
        // profile and weight. With 0.3 s, a tick at dt = 0.15 blends halfway.
        while (Time.time < startTime + lerpDuration) //while we haven't elapsed...
        {
            float dt = Time.time - startTime; //how much time has elapsed so far

            //lerp the float parameters
            for (int i = 0; i < mapping.Count; i++)
            {
                FloatParameter p = mapping[i].parameter;
                float from = mapping[i].from;
                float to = mapping[i].to;
                if (from != to) //if they're the same, it's irrelevant...
                {
                    p.Interp(from, to, dt / lerpDuration);
                }
            }
            volume.weight = Mathf.Lerp(fWeight, tWeight, dt / lerpDuration); //lerp the weight

            await Task.Delay(1); //delay a tick (:
        }

        // The volume ends on the TO asset itself, not the copy, so the exact target values replace
        // the last partial step, and the copies made by SetPPFXLerp are destroyed.
        if (volume.profile != tProfile)
        {
            volume.profile.components.ForEach(UnityEngine.Object.Destroy);
            UnityEngine.Object.Destroy(volume.profile);
        }
        volume.profile = tProfile; //make sure our new profile is the one accurately set...
        volume.weight = tWeight; //set the weight to final...

        running = false; //set our flag!
    }
}
