// Stand-in for UnityEngine.AudioSource, AudioClip and AudioSettings (Unity engine): nothing is heard, playback state and time are kept.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip() { }

        // Every clip has the same placeholder length.
        public float length { get { return 1f; } }
    }

    public sealed class AudioSource : Behaviour
    {
        bool _playing, _paused;
        float _delay, _one_shot_left;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public float spread { get; set; }
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

        public bool isPlaying { get { return (_playing || _one_shot_left > 0f) && !_paused; } }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            _playing = clip != null;
            _paused = false;
            _delay = delay;
            time = 0f;
        }

        public void PlayScheduled(double time) { PlayDelayed((float)(time - AudioSettings.dspTime)); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null && clip.length > _one_shot_left) _one_shot_left = clip.length;
        }

        public void Stop() { _playing = _paused = false; _one_shot_left = 0f; time = 0f; }
        public void Pause() { _paused = true; }
        public void UnPause() { _paused = false; }

        // Audio runs on unscaled time, at the source's pitch.
        internal override void EngineUpdate()
        {
            if (_paused) return;
            float dt = Time.unscaledDeltaTime * Mathf.Abs(pitch);
            _one_shot_left -= dt;
            if (!_playing) return;
            if (_delay > 0f) { _delay -= dt; if (_delay > 0f) return; dt = -_delay; _delay = 0f; }
            if (clip == null) { _playing = false; return; }
            time += dt;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }

    public sealed class AudioSettings
    {
        /// <summary>
        /// Unity's dspTime is the audio system's own clock, which Time.timeScale does not slow, but
        /// this returns scaled game time instead.
        /// </summary>
        public static double dspTime { get { return Time.time; } }
    }
}
