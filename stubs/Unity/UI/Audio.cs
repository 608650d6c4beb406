// Stand-in for the Unity engine: AudioSource and AudioClip (not the engine; no sound is made).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        float volumeValue = 1f;
        [NonSerialized] bool playing;
        [NonSerialized] float playStartTime;

        public AudioClip clip { get; set; }
        public float volume { get { return volumeValue; } set { volumeValue = Math.Clamp(value, 0f, 1f); } }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }

        // Playing from Play until Stop, or until the clip's length (unscaled time, by pitch) has passed.
        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null)
                    return false;
                if (loop || pitch == 0f)
                    return true;
                return Time.unscaledTime - playStartTime <= clip.length / Math.Abs(pitch);
            }
        }

        public void Play()
        {
            if (clip == null)
                return;
            playing = true;
            playStartTime = Time.unscaledTime;
        }

        public void Stop() { playing = false; }
    }
}
