// Stand-in for the Post Processing package (UnityEngine.Rendering.PostProcessing), written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public partial class PostProcessVolume : UnityEngine.Behaviour
    {
        public PostProcessProfile profile;
    }

    public partial class PostProcessProfile
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>
        /// A plain class made with new in this stub, unlike the package, where the profile is a
        /// ScriptableObject asset.
        /// </summary>
        public PostProcessProfile() { }

        public T AddSettings<T>() where T : PostProcessEffectSettings, new()
        {
            foreach (var s in settings)
                if (s is T) throw new InvalidOperationException("An effect of type " + typeof(T).Name + " already exists in the profile");
            var setting = new T();
            settings.Add(setting);
            return setting;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (var s in settings)
                if (s is T t) { outSetting = t; return true; }
            outSetting = null;
            return false;
        }
    }

    public partial class PostProcessEffectSettings
    {
        public BoolParameter enabled = new BoolParameter();
    }

    public partial class Vignette : PostProcessEffectSettings { }
    public partial class Bloom : PostProcessEffectSettings { }
    public partial class ColorGrading : PostProcessEffectSettings { }

    public partial class ParameterOverride<T>
    {
        public T value;
        public bool overrideState;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public partial class BoolParameter : ParameterOverride<bool> { }
}
