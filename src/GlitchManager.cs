/*
 * Keeps three signal strengths (Audio, Data, Video) as shared state that the dampen methods lower
 * and a regeneration coroutine raises back toward 1. Reads go through a priority chain: disabled
 * glitching, a global override, location state, inspector-set custom values, then the stored value
 * plus any boost on one chosen signal. Start must run before the rest works: it builds a
 * camera-attached static audio source and launches four endless coroutines. These push strengths
 * to registered objects and prune invalid ones, roll random glitch spikes, regenerate signals, and
 * fade static noise in as the average signal drops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GlitchManager : Singleton<GlitchManager> {
    /// <summary>
    /// The loops below cast 0..Count-1 to this enum, so the implicit values Audio=0, Data=1,
    /// Video=2 must stay contiguous and match the dictionary keys.
    /// </summary>
    public enum SignalTypes {
        Audio,
        Data,
        Video
    }


    private const float signalDampenDivider = 5f;
    public const float IgnoreOrdersSignalThreshold = 0.4f;
    private const float deadnautSignalRegenRate = 0.25f;

    /// <summary>
    /// Serialized so glitching can be toggled in the inspector; the static property below reads and
    /// writes it through the singleton instance.
    /// </summary>
    [SerializeField] private bool disableGlitching;
    public static bool DisableGlitching {
        get { return Instance.disableGlitching; }
        set { Instance.disableGlitching = value; }
    }

    [SerializeField] private bool useCustomSignalStrengths = false;
    [Range(0f, 1f)][SerializeField] private float customDataSignalStrength = 1f;
    [Range(0f, 1f)][SerializeField] private float customAudioSignalStrength = 1f;
    [Range(0f, 1f)][SerializeField] private float customVideoSignalStrength = 1f;

    [SerializeField] private AudioClip staticAudioClip;
    private AudioSource staticAudioSource = null;

    [SerializeField] private SignalTypes boostedSignal = SignalTypes.Data;
    private float currentBoostModifier = 0f;

    /// <summary>
    /// A negative value means no override; any value of 0 or more is returned for every signal,
    /// ahead of custom and stored values.
    /// </summary>
    private float signalOverride = -1f;

    private bool enableSpikes = true;



    /// <summary>
    /// The boost climbs from its reset value toward this cap in UpdateSignals, at
    /// boostModifierUpdateRate per unit of TimeManager.DeltaTime.
    /// </summary>
    private float maximumBoostModifier = 0.35f;
    private float boostModifierUpdateRate = 0.5f;


    public interface IGlitchableObject {
        void UpdatePassiveSignalStrengthTarget(SignalTypes signal, float strength);
        void DoGlitchSpike(SignalTypes signal);

        bool IsValid { get; }
        bool CanSpike { get; }
    }
    /// <summary>
    /// A HashSet, so registering the same object twice has no effect; invalid entries are dropped
    /// by UpdateSignals rather than by callers.
    /// </summary>
    private HashSet<IGlitchableObject> glitchableObjects = new HashSet<IGlitchableObject>();


    private Dictionary<SignalTypes, float> signalStrengths = new Dictionary<SignalTypes, float>(EnumComparer<SignalTypes>.Comparer) {
        { SignalTypes.Audio, 1f },
        { SignalTypes.Data, 1f },
        { SignalTypes.Video, 1f },
    };


    public static void SetSignalOverride(float value) { instance.signalOverride = value; }
    public static void SetSpikeGlitchingState(bool enabled) { instance.enableSpikes = enabled; }

    public static float GetBoostModifierForSignalType(SignalTypes signal) {
        if (signal == Instance.boostedSignal) return Instance.currentBoostModifier;
        else return 0f;
    }

    public static void ResetGlitchManagerForNewGame() {
        // Casting the loop index to SignalTypes relies on the enum values being 0..Count-1 and
        // matching the three dictionary keys; adding a key without a matching enum value breaks
        // this. This restores every strength to full.
        for (int i = 0; i < Instance.signalStrengths.Count; i++) {
            SignalTypes signal = (SignalTypes)i;
            Instance.signalStrengths[signal] = 1f;
        }
    }

    public static void SetBoostedSignal(SignalTypes signal) {
        // Switching the boosted signal restarts its boost at 10% of the cap: 0.35 × 0.1 = 0.035,
        // which then grows again toward 0.35.
        Instance.currentBoostModifier = Instance.maximumBoostModifier * .1f;
        Instance.boostedSignal = signal;
    }

    public static void RegisterGlitchableObject(IGlitchableObject glitchableObject) {
        Instance.glitchableObjects.Add(glitchableObject);
    }

    private void Start() {
        if (staticAudioSource == null) {
            // The source is hidden from the hierarchy and sits at the camera's origin, so the
            // static follows the view.
            GameObject staticAudioObject = new GameObject("Static audio source");
            staticAudioObject.hideFlags = HideFlags.HideInHierarchy;

            staticAudioObject.transform.parent = CameraManager.Camera.transform;
            staticAudioObject.transform.localPosition = Vector3.zero;

            staticAudioSource = staticAudioObject.AddComponent<AudioSource>();
            staticAudioSource.volume = 0f;
            staticAudioSource.clip = staticAudioClip;
        }

        // The audio source must exist before UpdateStaticAudio starts, because that coroutine
        // calls Play on it immediately.
        StartCoroutine(UpdateDeadnautSignals());
        StartCoroutine(UpdateSignals());
        StartCoroutine(UpdateSpikeSignals());
        StartCoroutine(UpdateStaticAudio());
    }

    private float SignalStrength(SignalTypes signal) {
        if (DisableGlitching) return 1f;
        if (signalOverride >= 0f) return signalOverride;
        // With no location loaded, every signal reads as full, so spikes and static stay off
        // between locations.
        if (!LocationGameEntity.IsLocationLoaded) return 1f;

        float result = 0f;
        if (useCustomSignalStrengths) {
            switch (signal) {
                case SignalTypes.Data:
                    result = customDataSignalStrength; break;
                case SignalTypes.Audio:
                    result = customAudioSignalStrength; break;
                case SignalTypes.Video:
                    result = customVideoSignalStrength; break;
            }
        } else {
            result = signalStrengths[signal];
        }

        // Custom strengths also get the boost here, capped at 1: a custom value of 0.9 with a
        // boost of 0.2 reads as 1, not 1.1.
        if (boostedSignal == signal) result = Mathf.Min(1f, result + currentBoostModifier);
        return result;
    }


    public static float GetSignalStrength(SignalTypes signal) {
        // Unlike GetSignalStrengthForDeadnaut, this path reports 1 when no location is loaded and
        // caps the boosted value at 1.
        if (Instance.signalOverride >= 0f) return Instance.signalOverride;
        else return Instance.SignalStrength(signal);
    }

    /// <summary>
    ///     Return true if a deadnaut's signal is high enough to communicate with.
    /// </summary>
    public static bool CanDeadnautReceiveOrders(DeadnautAgentGameEntity deadnaut) {
        if (deadnaut == null) return false;
        if (deadnaut.IsDead == true) return false;

        // If the Deadnaut is temporarily deaf, they cant't recieve orders
        if (deadnaut.Activities != null && deadnaut.Activities.IsPerformingActivity<FlawSelectiveDeafnessActivity>()) return false;

        // If the Deadnaut is being dragged also cant't receive orders
        if (deadnaut.Activities != null && deadnaut.Activities.IsPerformingActivity<TargetOfDragActivity>()) return false;

        // If glitching is disabled, then we don't care about signal strength
        if (DisableGlitching) return true;

        // The boost counts toward the threshold, so a stored Audio value of 0.38 with Audio
        // boosted by 0.035 reads as 0.415 and passes the 0.4 check.
        float audioSignalStrength = GetSignalStrengthForDeadnaut(deadnaut, SignalTypes.Audio, includeBoost: true);

        if (audioSignalStrength < IgnoreOrdersSignalThreshold) return false;

        return true;
    }


    public static void DampenSignalFromDeadnaut(DeadnautAgentGameEntity deadnaut, SignalTypes signal, float amount, float minSignalStrength = 0f) {
        if (DisableGlitching) return;

        float currentSignal = Instance.signalStrengths[signal];

        // A signal already at or below the floor is left unchanged, so this overload never pushes
        // a signal lower than its floor.
        if (currentSignal <= minSignalStrength) return;

        // The amount is divided by 5 before subtraction. From 0.4 with amount 1 and floor 0.3, 0.4
        // − 0.2 = 0.2 falls below the floor, so the stored value becomes 0.3.
        float newSignalStrength = Mathf.Clamp01(currentSignal - (amount / signalDampenDivider));
        if (currentSignal > minSignalStrength && newSignalStrength < minSignalStrength) {
            newSignalStrength = minSignalStrength;
        }

        Instance.signalStrengths[signal] = newSignalStrength;
    }

    public static void DampenSignalFromDeadnaut(DeadnautAgentGameEntity deadnaut, float amount) {
        if (DisableGlitching) return;

        for (int i = 0; i < Instance.signalStrengths.Count; i++) {
            SignalTypes signal = (SignalTypes)i;
            float currentSignal = Instance.signalStrengths[signal];
            // This overload has no floor and lowers all three signals by amount / 5, each clamped
            // to 0..1.
            Instance.signalStrengths[signal] = Mathf.Clamp01(currentSignal - (amount / signalDampenDivider));
        }
    }

    public static void DampenSignal(SignalTypes signal, float amount) {
        if (DisableGlitching) return;

        float currentSignal = Instance.signalStrengths[signal];
        // Negative amounts are treated as 0, so this method can only lower a signal. The amount is
        // not divided, unlike the deadnaut overloads.
        Instance.signalStrengths[signal] = Mathf.Clamp01(currentSignal - Mathf.Max(0f, amount));
    }

    public static float GetSignalStrengthForDeadnaut(DeadnautAgentGameEntity deadnaut, SignalTypes signal, bool includeBoost) {
        if (DisableGlitching) return 1f;
        if (Instance.signalOverride >= 0f) return Instance.signalOverride;

        // Custom values are returned here without any boost, while SignalStrength adds the boost
        // to them.
        if (Instance.useCustomSignalStrengths) {
            switch (signal) {
                case SignalTypes.Data:
                    return Instance.customDataSignalStrength;
                case SignalTypes.Audio:
                    return Instance.customAudioSignalStrength;
                case SignalTypes.Video:
                    return Instance.customVideoSignalStrength;
            }
        }

        float boost = 0f;
        if (includeBoost && Instance.boostedSignal == signal) {
            boost = instance.currentBoostModifier;
        }

        // No cap is applied here, so the stored value plus the boost can exceed 1.
        return Instance.signalStrengths[signal] + boost;
    }

    private bool CheckForSpikeGlitch(SignalTypes signal) {
        if (DisableGlitching) return false;

        // Spikes are only possible below this strength. Chance falls linearly from 0.5 at strength
        // 0 to 0 at 0.45; at 0.225 the ratio is 0.5, giving a 0.25 chance per roll.
        float startValue = 0.45f;

        float currentSignal = SignalStrength(signal);
        if (currentSignal >= startValue) return false;

        float chance = Mathf.Lerp(0.5f, 0f, currentSignal / startValue);
        if (UnityEngine.Random.Range(0f, 1f) <= chance) {
            // The major-glitch stat goes to whatever single deadnaut entity the entity manager
            // returns, and only when a current domain exists.
            DeadnautAgentGameEntity closestDeadnaut = EntityManager.GetSingleEntityOfType<DeadnautAgentGameEntity>();
            if (!closestDeadnaut.IsNullOrDestroyed() && DomainGameEntity.CurrentDomain != null) {
                DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(closestDeadnaut.GetGameModel<AgentGameModel>(), StatTracker.Stats.MAJOR_GLITCHES, 1f);
            }

            return true;
        }

        return false;
    }

    private IEnumerator UpdateStaticAudio() {
        float volume = 0f;
        float volumeTarget = 0f;
        float volumeVelocity = 0f;

        float staticThreshold = 0.9f;
        WaitForSeconds wfs = new WaitForSeconds(0.05f);

        staticAudioSource.volume = 0f;
        staticAudioSource.loop = true;
        staticAudioSource.Play();

        while (true) {
            // Calculate the average signal strength
            float averageSignalStrength = (SignalStrength(SignalTypes.Audio) + SignalStrength(SignalTypes.Data) + SignalStrength(SignalTypes.Video)) / 3f;

            // Above an average of 0.9 the static fades out. An average of 0.45 gives Lerp(1, 0,
            // 0.5) × 1.1 = 0.55, and an average of 0 gives 1.1.
            if (LocationGameEntity.IsLocationLoaded == false || averageSignalStrength > staticThreshold) {
                volumeTarget = 0f;
            } else {
                volumeTarget = Mathf.Lerp(1f, 0f, averageSignalStrength / staticThreshold) * 1.1f;
            }

            // SmoothDamp with a 0.5 s smoothing time eases the volume toward its target, avoiding
            // jumps between 0.05 s ticks. The result is then scaled by the sound-effect and master
            // volume settings.
            volume = Mathf.SmoothDamp(volume, volumeTarget, ref volumeVelocity, 0.5f);
            staticAudioSource.volume = volume * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
            yield return wfs;
        }
    }

    private IEnumerator UpdateDeadnautSignals() {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        while (true) {
            for (int i = 0; i < Instance.signalStrengths.Count; i++) {
                SignalTypes signal = (SignalTypes)i;
                float strength = Instance.signalStrengths[signal];

                // Each 0.1 s tick adds the regen rate times the current frame's deltaTime, capped
                // at 1, so stored signals drift back toward full unless they are dampened again.
                Instance.signalStrengths[signal] = Mathf.Min(1f, strength + (deadnautSignalRegenRate * Time.deltaTime));
            }

            yield return wfs;
        }
    }

    private IEnumerator UpdateSpikeSignals() {
        WaitForSeconds wfs = new WaitForSeconds(1f);

        while (true) {
            // While spikes are off, the loop still waits a second per pass, so it resumes on its
            // own once spikes are re-enabled.
            if (enableSpikes == false || DisableGlitching) {
                yield return wfs;
                continue;
            }

            // Each valid object rolls separately for each signal once per second, so three objects
            // get up to nine independent spike chances per pass.
            foreach (IGlitchableObject glitcher in glitchableObjects) {
                if (glitcher.IsValid == false) continue;
                if (glitcher.CanSpike == false) continue;

                if (CheckForSpikeGlitch(SignalTypes.Audio)) {
                    glitcher.DoGlitchSpike(SignalTypes.Audio);
                }

                if (CheckForSpikeGlitch(SignalTypes.Data)) {
                    glitcher.DoGlitchSpike(SignalTypes.Data);
                }

                if (CheckForSpikeGlitch(SignalTypes.Video)) {
                    glitcher.DoGlitchSpike(SignalTypes.Video);
                }
            }

            yield return wfs;
        }
    }

    private IEnumerator UpdateSignals() {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);
        List<IGlitchableObject> toRemove = new List<IGlitchableObject>(64);

        while (true) {
            // UPDATE SIGNAL VARIABLES
            #region Variables

            foreach (IGlitchableObject glitcher in glitchableObjects) {
                // Invalid objects are collected and removed after the loop, because removing from
                // a HashSet during foreach throws InvalidOperationException.
                if (glitcher.IsValid == false) {
                    toRemove.Add(glitcher);
                    continue;
                }

                glitcher.UpdatePassiveSignalStrengthTarget(SignalTypes.Audio, SignalStrength(SignalTypes.Audio));
                glitcher.UpdatePassiveSignalStrengthTarget(SignalTypes.Video, SignalStrength(SignalTypes.Video));
                glitcher.UpdatePassiveSignalStrengthTarget(SignalTypes.Data, SignalStrength(SignalTypes.Data));
            }

            if (toRemove.Count > 0) {
                for (int i = 0; i < toRemove.Count; i++) glitchableObjects.Remove(toRemove[i]);
                toRemove.Clear();
            }

            // The boost only rises here, and Mathf.Min stops it exactly at the cap. Once it equals
            // the cap, the comparison skips further updates until SetBoostedSignal lowers it.
            if (currentBoostModifier != maximumBoostModifier) {
                currentBoostModifier = Mathf.Min(maximumBoostModifier, currentBoostModifier + boostModifierUpdateRate * TimeManager.DeltaTime);
            }

            #endregion
            yield return wfs;
        }
    }
}
