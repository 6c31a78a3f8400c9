// Stand-in for the Unity engine: not the engine. An audio source plays nothing; it keeps its settings and
// follows the play position on the game clock, so isPlaying turns false once a clip that does not loop has run out.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private float startPosition;
        private float startTime;
        private float pitchValue = 1f;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pan { get; set; }

        public bool loop { get; set; }

        public float pitch
        {
            get { return pitchValue; }
            set
            {
                // The position so far is kept, so a change of pitch only speeds up what follows.
                startPosition = time;
                startTime = Time.time;
                pitchValue = value;
            }
        }

        /// <summary>Play position in seconds.</summary>
        public float time
        {
            get
            {
                if (!playing)
                {
                    return startPosition;
                }
                float position = startPosition + (Time.time - startTime) * pitchValue;
                float length = clip != null ? clip.length : 0f;
                if (loop && length > 0f)
                {
                    position %= length;
                }
                return position;
            }
            set
            {
                startPosition = value;
                startTime = Time.time;
            }
        }

        /// <summary>True from Play until Stop or Pause, or until a clip that does not loop has reached its end.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null)
                {
                    return false;
                }
                return loop || time < clip.length;
            }
        }

        public void Play()
        {
            // A source that was already playing starts again from the beginning; after Pause it
            // resumes, and after Stop or a set time it starts from that position.
            if (playing)
            {
                startPosition = 0f;
            }
            startTime = Time.time;
            playing = true;
        }

        public void Pause()
        {
            if (!playing)
            {
                return;
            }
            startPosition = time;
            playing = false;
        }

        public void Stop()
        {
            playing = false;
            startPosition = 0f;
        }

        /// <summary>Plays a clip once over whatever this source plays; nothing is heard and nothing is kept.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}
