// Stand-in for Unity's UnityEngine.Audio (AudioMixer, AudioMixerSnapshot), written for this project.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public partial class AudioMixer : UnityEngine.Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public AudioMixer() { }

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public partial class AudioMixerSnapshot : UnityEngine.Object
    {
        // Stand-in only: the snapshot most recently transitioned to.
        public static AudioMixerSnapshot current;

        public AudioMixerSnapshot() { }

        public void TransitionTo(float timeToReach) => current = this;
    }
}
