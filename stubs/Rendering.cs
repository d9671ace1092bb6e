// Stand-in for Unity's render pipeline volumes: the profiles and parameters hold and blend values, and
// nothing is drawn. ColorAdjustments is the one effect here, for the example and the tests.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class FloatParameter
    {
        public float value;

        public FloatParameter(float value) => this.value = value;

        public virtual void Interp(float from, float to, float t) => value = from + (to - from) * t;

        internal FloatParameter Copy() => (FloatParameter)MemberwiseClone();
    }

    public class ClampedFloatParameter : FloatParameter
    {
        // The stand-in does not clamp
        public ClampedFloatParameter(float value, float min, float max) : base(value) { }
    }

    public class VolumeComponent : ScriptableObject
    {
        // The copy gets new parameters with the same values, as Unity's does
        internal override Object Clone()
        {
            Object copy = base.Clone();
            foreach (var field in GetType().GetFields().Where(f => typeof(FloatParameter).IsAssignableFrom(f.FieldType)))
            {
                field.SetValue(copy, ((FloatParameter)field.GetValue(this))?.Copy());
            }
            return copy;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
        public float weight = 1;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ColorAdjustments : VolumeComponent
    {
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
        public FloatParameter postExposure = new FloatParameter(0f);
    }
}
