using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;

/// <summary>
/// Source file for the SoundEmitter class.
/// </summary>
public class SoundEmitter : MonoBehaviourBase
{
    #region Fields

    /// <summary>
    /// Upper bound on pooled AudioSource objects shared by every emitter; a finished source beyond
    /// this count is destroyed instead of pooled.
    /// </summary>
    private const int maxSoundObjects = 32;

    /// <summary>
    /// Whether or not to use Unity's time scale as sounds can be effected by the pause mechanic.
    /// </summary>
    [SerializeField]
    private bool useUnityTime;

    /// <summary>
    /// The attached sound effects on this emitter.
    /// </summary>
    [SerializeField]
    private SoundEffect[] attachedSoundEffects;

    /// <summary>
    /// Collection of sound effects on the emitter, available by name.
    /// </summary>
    private Dictionary<string, SoundEffect> soundEffects;

    /// <summary>
    /// Collection of sound materials randomised by shuffle bag.
    /// </summary>
    private Dictionary<string, List<AudioClip>> soundEffectShuffleBag;

    /// <summary>
    /// Names of sounds started and not yet finished or stopped. Ordinal comparison means names must
    /// match exactly, case included.
    /// </summary>
    private HashSet<string> playingSounds = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// Names whose playback was asked to stop; the player coroutine reads this while running and
    /// clears the entry when it exits.
    /// </summary>
    private HashSet<string> stopSounds = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>
    /// Number of player coroutines started and not yet finished for each name.
    /// </summary>
    private Dictionary<string, int> runningPlays = new Dictionary<string, int>(StringComparer.Ordinal);

    /// <summary>
    /// One shared 0.1 second wait, reused by every player coroutine, so the play loop polls stop
    /// and pause state about ten times a second.
    /// </summary>
    static private WaitForSeconds waiter;

    /// <summary>
    /// Static, so pooled sources outlive any single emitter and are reused across all of them.
    /// </summary>
    static private Stack<AudioSource> soundObjectPool = new Stack<AudioSource>(maxSoundObjects);

    /// <summary>
    /// One modifier instance per type, shared by every emitter, so settings written through
    /// GetSoundEffectModifier apply to every later play of that type.
    /// </summary>
    static private Dictionary<Type, SoundEffectModifier> cachedModifiers = new Dictionary<Type, SoundEffectModifier>(maxSoundObjects);
    /// <summary>
    /// Flat copy of the cache values, rebuilt whenever a type is added, so every known modifier can
    /// be cleaned off a reused source without allocating.
    /// </summary>
    static private List<SoundEffectModifier> cachedModifiersList = new List<SoundEffectModifier>(maxSoundObjects);
    /// <summary>
    /// Scratch list filled by the PlaySound overloads just before Play. It is shared and cleared on
    /// every call, so Play hands each coroutine a copy of it.
    /// </summary>
    static private List<SoundEffectModifier> modifierParameters = new List<SoundEffectModifier>(8);

    static private ITimeProvider timeProvider;
    #endregion
    #region Methods

    /// <summary>
    /// Sets the time provider for sound effects, used for timing pausing
    /// and fading.
    /// </summary>
    /// <param name="provider">Time provider to use.</param>
    public static void SetTimeProvider(ITimeProvider provider)
    {
        timeProvider = provider;
    }

    /// <summary>
    /// Gets a value indicating whether the sound emitter is currently playing a sound.
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            return playingSounds.Count > 0;
        }
    }

    /// <summary>
    /// Gets a value indicating whether a specific sound is playing.
    /// </summary>
    /// <param name="name">Name of the sound to check.</param>
    /// <returns>The specified sound is playing.</returns>
    public bool IsSpecificSoundPlaying(string name)
    {
        return playingSounds.Contains(name);
    }

    /// <summary>
    /// Notifies the sound emitter to stop playing a sound from a looping sample.
    /// </summary>
    /// <param name="name">Name of the sound to stop playing.</param>
    public void StopPlayingSound(string name)
    {
        if (!playingSounds.Contains(name))
        {
            return;
        }

        playingSounds.Remove(name);
        stopSounds.Add(name);
    }


    /// <summary>
    /// Initialises the <see cref="SoundEmitter"/> class.
    /// </summary>
    private void Awake()
    {
        // ToDictionary throws on duplicate or null names, so every attached effect needs a unique,
        // non-null name.
        soundEffects = attachedSoundEffects.ToDictionary(x => x.Name, x => x);
        // Every effect gets an empty bag up front, so the first play of a multi-clip effect fills
        // it.
        soundEffectShuffleBag = attachedSoundEffects.ToDictionary(x => x.Name, x => new List<AudioClip>(8));

        if (waiter == null)
        {
            waiter = new WaitForSeconds(0.1f);
        }

        // Falls back to the TimeManager singleton only if no provider was set before the first
        // emitter woke.
        if (timeProvider == null)
        {
            SoundEmitter.SetTimeProvider(Singleton<TimeManager>.Instance);
        }
    }

    /// <summary>
    /// Appends the cached instance for T to the shared parameter list, creating and caching it on
    /// first use.
    /// </summary>
    private void AddSoundModifierOfType<T>() where T : SoundEffectModifier, new()
    {
        var soundModifierType = typeof(T);

        SoundEffectModifier modifier;

        if (!cachedModifiers.TryGetValue(soundModifierType, out modifier))
        {
            modifier = new T();

            cachedModifiers.Add(soundModifierType, modifier);
            cachedModifiersList.Clear();
            cachedModifiersList.AddRange(cachedModifiers.Values);
        }

        modifierParameters.Add(modifier);

    }
    /// <summary>
    /// Picks a clip and starts a player coroutine. Quietly does nothing if Awake has not run, the
    /// object is gone or inactive, or the effect has no clips; logs an error for an unknown name.
    /// </summary>
    private void Play(string name, float delay, float volume, Transform parentTransform = null, bool loop = false)
    {
        if (soundEffects == null)
        {
            return;
        }

        if (IsNullOrDestroyed(gameObject))
        {
            return;
        }

        if (!gameObject.activeInHierarchy || !gameObject.activeSelf)
        {
            return; // since coroutines can play the same sound
        }

        SoundEffect sfx;

        if (!soundEffects.TryGetValue(name, out sfx))
        {
            Debug.LogError("Sound effect \"" + name + "\" does not exist on this emitter!");
            return;
        }

        if (sfx.Sounds == null || sfx.Sounds.Length == 0)
        {
            return;
        }

        AudioClip sound;

        // With several clips, a shuffled bag is drawn from the end until empty and then refilled,
        // so each clip plays once per cycle before any repeats. For three clips A, B, C, three
        // plays use all three.
        if (sfx.Sounds.Length > 1)
        {
            List<AudioClip> shuffleBag;

            if (!soundEffectShuffleBag.TryGetValue(name, out shuffleBag))
            {
                sound = sfx.Sounds[0];
            }
            else
            {
                if (shuffleBag.Count == 0)
                {
                    shuffleBag.AddRange(sfx.Sounds.Shuffle());
                }

                var index = shuffleBag.Count - 1;

                sound = shuffleBag[index];
                shuffleBag.RemoveAt(index);
            }
        }
        else
        {
            sound = sfx.Sounds[0];
        }

        // Clearing a pending stop first keeps an earlier stop request from ending this new
        // playback at once.
        stopSounds.Remove(name);
        playingSounds.Add(name);

        int running;
        runningPlays.TryGetValue(name, out running);
        runningPlays[name] = running + 1;

        // The coroutine gets its own copy of the shared modifier list, so a PlaySound call made
        // during this sound's delay does not change the modifiers it applies.
        StartCoroutine(SoundEffectPlayer(name, sound, delay, volume, new List<SoundEffectModifier>(modifierParameters), parentTransform, loop));
    }


    /// <summary>
    /// Gets an instance of the specified sound effect modifier type.
    /// </summary>
    /// <typeparam name="T">Sound effect modifier to return.</typeparam>
    /// <returns>Instance of the sound effect modifier type.</returns>
    public T GetSoundEffectModifier<T>() where T : SoundEffectModifier, new()
    {
        // Returns the shared cached instance, so changes made to it affect every emitter and every
        // later play that uses type T.
        var soundModifierType = typeof(T);

        SoundEffectModifier modifier;

        if (!cachedModifiers.TryGetValue(soundModifierType, out modifier))
        {
            modifier = new T();

            cachedModifiers.Add(soundModifierType, modifier);
            cachedModifiersList.Clear();
            cachedModifiersList.AddRange(cachedModifiers.Values);
        }

        return (T)modifier;
    }

    /// <summary>
    /// Gets a value indicating whether the emitter can play the specified sound effect.
    /// </summary>
    /// <param name="name">Name of the sound to check.</param>
    /// <returns>True if the emitter can play the specified sound effect.</returns>
    public bool CanPlaySound(string name)
    {
        if (soundEffects == null)
        {
            return false;
        }

        return soundEffects.ContainsKey(name);
    }

    /// <summary>
    /// Plays the specified sound name.
    /// </summary>
    /// <param name="name">Sound effect name.</param>
    public void PlaySound(string name)
    {
        modifierParameters.Clear();
        this.Play(name, 0, 1);
    }

    /// <summary>
    /// Plays the specified sound with an offset volume.
    /// </summary>
    /// <param name="name">Name of the sound.</param>
    /// <param name="delay">The delay time before starting the sound.</param>
    /// <param name="volume">The volume to play the track.</param>
    public void PlaySound(string name, float delay, float volume)
    {
        modifierParameters.Clear();
        Play(name, delay, volume);
    }

    /// <summary>
    /// Plays the specified sound with an offset volume and effects.
    /// </summary>
    /// <param name="name">Name of the sound.</param>
    /// <param name="delay">The delay time before starting the sound.</param>
    /// <param name="volume">The volume to play the track.</param>
    /// <param name="parentTransform">Parent transform to play the sound from.</param>
    public void PlaySound(string name, float delay, float volume, Transform parentTransform, bool loop)
    {
        modifierParameters.Clear();
        Play(name, delay, volume, parentTransform, loop);
    }

    /// <summary>
    /// Plays a sound with a modifier effect.
    /// </summary>
    /// <typeparam name="M1">Effect type.</typeparam>
    /// <param name="name">Name of the sound to play.</param>
    /// <param name="delay">Time delay before playing the sound.</param>
    /// <param name="volume">Volume of the sound.</param>
    public void PlaySound<M1>(string name, float delay = 0f, float volume = 1f, bool loop = false) where M1: SoundEffectModifier, new()
    {
        modifierParameters.Clear();
        AddSoundModifierOfType<M1>();
        Play(name, delay, volume, null, loop);
    }

    /// <summary>
    /// Plays a sound with two modifier effects.
    /// </summary>
    /// <typeparam name="M1">First effect type.</typeparam>
    /// <typeparam name="M2">Second effect type</typeparam>
    /// <param name="name">Name of the sound to play.</param>
    /// <param name="delay">Time delay before playing the sound.</param>
    /// <param name="volume">Volume of the sound.</param>
    public void PlaySound<M1, M2>(string name, float delay, float volume) where M1: SoundEffectModifier, new() where M2: SoundEffectModifier, new()
    {
        modifierParameters.Clear();
        AddSoundModifierOfType<M1>();
        AddSoundModifierOfType<M2>();
        Play(name, delay, volume);
    }

    /// <summary>
    /// Plays a sound with three modifier effects.
    /// </summary>
    /// <typeparam name="M1">First effect type.</typeparam>
    /// <typeparam name="M2">Second effect type</typeparam>
    /// <typeparam name="M3">Third effect type</typeparam>
    /// <param name="name">Name of the sound to play.</param>
    /// <param name="delay">Time delay before playing the sound.</param>
    /// <param name="volume">Volume of the sound.</param>
    public void PlaySound<M1, M2, M3>(string name, float delay, float volume) where M1: SoundEffectModifier, new() where M2: SoundEffectModifier, new() where M3: SoundEffectModifier, new()
    {
        modifierParameters.Clear();
        AddSoundModifierOfType<M1>();
        AddSoundModifierOfType<M2>();
        AddSoundModifierOfType<M3>();
        Play(name, delay, volume);
    }

    /// <summary>
    /// Plays a sound effect with an optional delay.
    /// </summary>
    /// <param name="sound">Sound to play.</param>
    /// <param name="delay">Sound delay in seconds.</param>
    /// <param name="modifiers">Collection of sound effect modifiers.</param>
    /// <returns>Player IEnumerator.</returns>
    private IEnumerator SoundEffectPlayer(string name, AudioClip sound, float delay, float volume, List<SoundEffectModifier> modifiers, Transform parentTransform, bool loop = false)
    {
        
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        AudioSource soundSource;

        // A source taken from the pool may keep its old parent, filters and pitch from a previous
        // play, so it is reset below before use.
        while (soundObjectPool.Count > 0 && soundObjectPool.Peek() == null)
        {
            soundObjectPool.Pop();
        }

        if (soundObjectPool.Count > 0)
        {
            soundSource = soundObjectPool.Pop();
            soundSource.Stop();
            soundSource.time = 0;
        }
        else
        {
            var soundObj = new GameObject();
            soundObj.hideFlags = HideFlags.HideInHierarchy;
            soundSource = soundObj.AddComponent<AudioSource>();
        }

        if (parentTransform != null)
        {
            soundSource.transform.parent = parentTransform;
        }
        else
        {
            soundSource.transform.parent = transform;
        }

        soundSource.transform.localPosition = Vector3.zero;

        soundSource.clip = sound;
        soundSource.gameObject.SetActive(true);

        // Every known modifier is reset before the requested ones are applied, so a filter or
        // pitch left from earlier use does not carry over.
        for (int i = 0; i < cachedModifiersList.Count; i++)
        {
            cachedModifiersList[i].CleanUpEffectOnSoundSource(soundSource);
        }

        if (modifiers != null)
        {
            for (int i = 0; i < modifiers.Count; i++)
            {
                // add in new effects
                modifiers[i].AddSoundModifierToAudioSource(soundSource);
            }
        }

        soundSource.loop = loop;
        // The requested volume is scaled by the effects and master option volumes and clamped to
        // 0..1. For example, 1 × 0.8 × 0.5 gives 0.4.
        soundSource.volume = Mathf.Clamp01(volume * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);

        soundSource.Play();

        bool soundPaused = false;

        // The loop keeps running while paused, because a paused source reports isPlaying as false.
        while (soundSource.isPlaying || soundPaused)
        {
            // A stop request is ignored while the sound is paused, so it takes effect after the
            // game resumes.
            if (stopSounds.Contains(name) && !soundPaused)
            {
                break; // requested sound stop.
            }

            // Pausing follows the time provider only when useUnityTime is off.
            if (!useUnityTime && timeProvider != null)
            {
                if (timeProvider.Paused && !soundPaused)
                {
                    soundSource.Pause();
                    soundPaused = true;
                }
                else if (!timeProvider.Paused && soundPaused)
                {
                    soundSource.Play();
                    soundPaused = false;
                }
            }

            yield return waiter;
        }

        // The name is cleared only when no other play of the same name is still running.
        int remaining;
        runningPlays.TryGetValue(name, out remaining);
        if (remaining > 1)
        {
            runningPlays[name] = remaining - 1;
        }
        else
        {
            runningPlays.Remove(name);
            playingSounds.Remove(name);
            stopSounds.Remove(name);
        }

        if (soundObjectPool.Count < maxSoundObjects)
        {
            soundSource.Stop();
            // Detached from its parent, so destroying the emitter or parent does not destroy a
            // pooled source.
            soundSource.transform.parent = null;
            soundSource.clip = null;
            soundSource.gameObject.SetActive(false);
            soundObjectPool.Push(soundSource);
        }
        else
        {
            Destroy(soundSource.gameObject);
        }
    }

    #endregion

    #region Classes

    /// <summary>
    /// Represents a sound effect on a SoundEmitter.
    /// </summary>
    [Serializable]
    public class SoundEffect
    {
        /// <summary>
        /// Name of the sound effect.
        /// </summary>
        [SerializeField]
        private string name;

        /// <summary>
        /// The sound clips, allows for shuffling.
        /// </summary>
        [SerializeField]
        private AudioClip[] sounds;

        /// <summary>
        /// Gets Name of the sound effect.  Allows access for linq extension.s
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets The sound clips, allows for shuffling. Allows access for linq extensions.
        /// </summary>
        public AudioClip[] Sounds
        {
            get
            {
                return this.sounds;
            }
        }
    }

    /// <summary>
    /// Base class of a sound effect on a SoundEmitter.
    /// </summary>
    public abstract class SoundEffectModifier
    {
        /// <summary>
        /// Add the sound modifier to an audio source.
        /// </summary>
        /// <param name="source">The sound modifier to replace.</param>
        public abstract void AddSoundModifierToAudioSource(AudioSource source);

        /// <summary>
        /// Clean up the sound modifier on an audio source (but keep a pooled object).
        /// </summary>
        /// <param name="source">The source to clean up.</param>
        public abstract void CleanUpEffectOnSoundSource(AudioSource source);
    }

    /// <summary>
    /// Typed base class of a sound effect on a SoundEmitter.
    /// </summary>
    /// <typeparam name="T">Filter component type for cleanup.</typeparam>
    public abstract class SoundEffectModifier<T> : SoundEffectModifier where T: Behaviour
    {
        /// <summary>
        /// Adds the sound modifier from an audio source.
        /// </summary>
        /// <param name="source">The source to add.</param>
        /// <returns>The added modifier as a behaviour type.</returns>
        protected abstract Behaviour AddEffectToSoundSource(AudioSource source);

        /// <summary>
        /// Add the sound modifier to an audio source.
        /// </summary>
        /// <param name="source">The sound modifier to replace.</param>
        public override void AddSoundModifierToAudioSource(AudioSource source)
        {
            var behaviour = this.AddEffectToSoundSource(source);
            behaviour.enabled = true;
        }

        /// <summary>
        /// Clean up the sound modifier on an audio source (but keep a pooled object).
        /// </summary>
        /// <param name="source">The source to clean up.</param>
        public sealed override void CleanUpEffectOnSoundSource(AudioSource source)
        {
            var behaviour = source.GetComponent<T>();

            if (behaviour != null)
            {
                behaviour.enabled = false;
            }
        }
    }

    /// <summary>
    /// Effect to play a sound through a low pass filter.
    /// </summary>
    public class LowPassSoundEffectModifier : SoundEffectModifier<AudioLowPassFilter>
    {
        /// <summary>
        /// The cut-off ceiling for the low pass filter on the track.
        /// </summary>
        public float CutOff = 5000;

        /// <summary>
        /// The "resonance" discussed in Butterworth's original paper.
        /// </summary>
        public float Resonance = 1;

        /// <summary>
        /// Adds the sound modifier from an audio source.
        /// </summary>
        /// <param name="source">The source to add.</param>
        /// <returns>The added modifier as a low pass filter.</returns>
        protected override Behaviour AddEffectToSoundSource(AudioSource source)
        {
            var filter = source.GetComponent<AudioLowPassFilter>();

            if (filter == null)
            {
                filter = source.gameObject.AddComponent<AudioLowPassFilter>();
            }

            filter.cutoffFrequency = this.CutOff;
            filter.lowpassResonaceQ = this.Resonance;

            return filter;
        }
    }

    /// <summary>
    /// Effect to play a sound with a modifier speed.
    /// </summary>
    public class PitchSoundEffectModifier : SoundEffectModifier
    {
        /// <summary>
        /// The pitch to modify the sound clip.
        /// </summary>
        public float Pitch = 1;

        /// <summary>
        /// Adds the sound modifier to an audio source.
        /// </summary>
        /// <param name="source">The source to add.</param>
        public override void AddSoundModifierToAudioSource(AudioSource source)
        {
            source.pitch = this.Pitch;
        }

        /// <summary>
        /// Clean up the sound modifier on an audio source (but keep a pooled object).
        /// </summary>
        /// <param name="source">The source to clean up.</param>
        public override void CleanUpEffectOnSoundSource(AudioSource source)
        {
            source.pitch = 1;
        }
    }

    #endregion
}
