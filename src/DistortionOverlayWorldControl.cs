/*
 * Drives a scanline and noise distortion shader on a screen overlay. Two looping coroutines
 * started at world-control start share state with the glitch callbacks. GlitchManager sets the
 * noise strength and raises spikeSignalValue to 1, DecaySignalSpike lowers it again, and
 * UpdateDistortion pushes noise, random offsets and spike-scaled distortion to the material every
 * 0.07 seconds. Power up and down, for one screen or for all of them via the static
 * SetDistortionOverlayState, fade _PowerLevel in a coroutine and register a transition effect that
 * counts as running until the fade ends.
 */
using UnityEngine;
using System.Collections;

public class DistortionOverlayWorldControl : WorldControl, GlitchManager.IGlitchableObject
{
    [SerializeField]
    private Mesh baseMesh;

    [SerializeField]
    private Vector2 overlaySize = Vector2.one;

    [Range(0, 1)]
    [SerializeField]
    private float noiseStrength = 0.25f;

    [Range(0, 4096)]
    [SerializeField]
    private int scanlineCount = 2048;

    /// <summary>
    /// Signal whose spikes affect this overlay, and whose passive strength sets the noise unless an
    /// alternate source is set.
    /// </summary>
    [SerializeField]
    private GlitchManager.SignalTypes attachedToSignl = GlitchManager.SignalTypes.Data;

    [SerializeField]
    private bool enableBeam;

    [SerializeField]
    private bool usePerObjectMaterialVariables;

    [SerializeField]
    private bool alternateScanlineMode;

    /// <summary>
    /// When set, start-up marks the screen unpowered and sets _PowerLevel to 0, so it stays dark
    /// until PowerUpDisplay is called.
    /// </summary>
    [SerializeField]
    private bool startOff;

    /// <summary>
    /// Besides start-up, this changes only when a power fade completes or when a power call arrives
    /// while the object is inactive; during a fade it still holds the old state.
    /// </summary>
    private bool isPoweredOn = true;

    /// <summary>
    /// When set, this replaces the GlitchManager strength as the noise input on every passive
    /// update, whichever signal is reported.
    /// </summary>
    System.Func<float> signalSource;

    /// <summary>
    /// Filled from the scene on the first call that finds it null or empty, and reused on later
    /// calls.
    /// </summary>
    private static DistortionOverlayWorldControl[] allDistortionControls;

    #region GlitchManager.IGlitchable implementation

    void GlitchManager.IGlitchableObject.UpdatePassiveSignalStrengthTarget(GlitchManager.SignalTypes signal, float strength)
    {
        if (!isPoweredOn)
        {
            noiseStrength = 0.1f;
        }

        if (signalSource != null)
        {
            // Noise runs inverse to signal strength and is kept within 0.1 to 0.75, e.g. strength
            // 0.6 gives 0.4 and strength 0 gives 0.75.
            noiseStrength = Mathf.Clamp(1 - signalSource(), 0.1f, 0.75f);
        }
        else if (signal == attachedToSignl)
        {
            noiseStrength = Mathf.Clamp(1 - strength, 0.1f, 0.75f);
        }
    }

    bool GlitchManager.IGlitchableObject.IsValid
    {
        get
        {
            return true;
        }
    }

    void GlitchManager.IGlitchableObject.DoGlitchSpike(GlitchManager.SignalTypes signal)
    {
        if (!isPoweredOn)
        {
            return;
        }

        if (DisableSignalSpiking)
        {
            return;
        }

        if (signal == attachedToSignl)
        {
            // A spike starts at full strength; DecaySignalSpike then lowers it by 0.25 per second
            // of TimeManager.DeltaTime, about four seconds to reach 0.
            spikeSignalValue = 1;
        }
    }

    bool GlitchManager.IGlitchableObject.CanSpike
    {
        get
        {
            // A new spike is allowed once the previous one has decayed to 0.1 or below.
            return spikeSignalValue <= 0.1f;
        }
    }

    public bool DisableSignalSpiking
    {
        get;
        set;
    }
    #endregion

    public void SetAlternateSignalSource(System.Func<float> signal)
    {
        signalSource = signal;
    }

    /// <summary>
    /// A true state powers every cached overlay up and false powers every one down, all at the same
    /// speed.
    /// </summary>
    public static void SetDistortionOverlayState(bool state, float speed)
    {
        if (allDistortionControls == null || allDistortionControls.Length == 0)
        {
            allDistortionControls = GameObject.FindObjectsOfType<DistortionOverlayWorldControl>();
        }

        for (int c = 0; c < allDistortionControls.Length; c++)
        {
            if (state)
            {
                allDistortionControls[c].PowerUpDisplay(speed);
            }
            else
            {
                allDistortionControls[c].PowerDownDisplay(speed);
            }
        }
    }

    public float NoiseStrength
    {
        get
        {
            return noiseStrength;
        }
        set
        {
            noiseStrength = Mathf.Clamp01(value);
        }
    }

    protected override void OnWorldControlStart()
    {
        StartSelfEnablingCoroutine(UpdateDistortion());
        StartSelfEnablingCoroutine(DecaySignalSpike());

        if (startOff)
        {
            isPoweredOn = false;
            ApplyPerMaterialProperty("_PowerLevel", 0);
        }
    }

    protected override void OnUserInterfaceDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        // The gizmo matrix makes the wire box follow the overlay's position, rotation and scale;
        // the box is drawn at overlaySize with a thin depth.
        Gizmos.matrix = this.transform.localToWorldMatrix;
        Vector3 size = new Vector3(overlaySize.x, overlaySize.y, 0.01f);
        Gizmos.DrawWireCube(Vector3.zero, size);
    }

    public void PowerUpDisplay(float speed)
    {
        // Returns early only if the screen is already on and not mid-fade; during a fade, setting
        // the direction flags below reverses the running coroutine.
        if (isPoweredOn && !changingPowerState)
        {
            return;
        }

        poweringUp = true;
        poweringDown = false;

        if (!changingPowerState)
        {
            // An inactive object cannot run coroutines, so the final level and collider state are
            // applied at once; the collider is disabled when powered on and enabled when powered
            // off.
            if (!this.gameObject.activeInHierarchy)
            {
                ApplyPerMaterialProperty("_PowerLevel", 1);
                GetComponent<BoxCollider>().enabled = false;

                poweringUp = false;
                poweringDown = false;
                isPoweredOn = true;
            }
            else
            {
                changingPowerState = true;

                // The transition effect counts as running until this predicate sees
                // changingPowerState cleared at the end of the fade.
                TransitionManager.AddRunningTransitionEffect("powerScreen", delegate ()
                {
                    return !changingPowerState;
                });

                StartCoroutine(TogglePowerState(speed));
            }
        }
    }

    public void PowerDownDisplay(float speed)
    {
        if (!isPoweredOn && !changingPowerState)
        {
            return;
        }

        poweringUp = false;
        poweringDown = true;

        if (!changingPowerState)
        {
            if (!this.gameObject.activeInHierarchy)
            {
                ApplyPerMaterialProperty("_PowerLevel", 0);
                GetComponent<BoxCollider>().enabled = true;

                poweringUp = false;
                poweringDown = false;
                isPoweredOn = false;
            }
            else
            {
                changingPowerState = true;

                TransitionManager.AddRunningTransitionEffect("powerScreen", delegate ()
                {
                    return !changingPowerState;
                });

                StartCoroutine(TogglePowerState(speed));
            }
        }
    }

    bool poweringUp = false;
    bool poweringDown = false;
    bool changingPowerState = false;
    /// <summary>
    /// Waits a random 0.05 to 0.15 seconds, then starts from 1 if on or 0 if off and moves by 0.5 ×
    /// speed × Time.deltaTime each step; with speed 2, each step moves by Time.deltaTime. The
    /// direction flags are read every step, so a call in the other direction mid-fade turns it
    /// around from the current level.
    /// </summary>
    IEnumerator TogglePowerState(float speed)
    {
        WaitForSeconds wfs = new WaitForSeconds(0.01f);

        float powerLevel = 1;

        if (!isPoweredOn)
        {
            powerLevel = 0;
        }

        yield return new WaitForSeconds(Random.Range(0.05f, 0.15f));

        float rate = 0.5f * speed;

        while (true)
        {
            bool finished = false;

            if (poweringUp)
            {
                powerLevel += rate * Time.deltaTime;
                finished = powerLevel >= 1 ? true : false;
            }
            else if (poweringDown)
            {
                powerLevel -= rate * Time.deltaTime;
                finished = powerLevel <= 0 ? true : false;
            }

            powerLevel = Mathf.Clamp01(powerLevel);

            ApplyPerMaterialProperty("_PowerLevel", powerLevel);

            if (finished)
            {
                break;
            }

            yield return wfs;
        }

        // The collider and isPoweredOn follow whichever direction finished, then all flags are
        // cleared so the next call starts a fresh fade.
        if (poweringUp)
        {
            GetComponent<BoxCollider>().enabled = false;
            isPoweredOn = true;
        }
        else if (poweringDown)
        {
            GetComponent<BoxCollider>().enabled = true;
            isPoweredOn = false;
        }

        poweringUp = false;
        poweringDown = false;
        changingPowerState = false;
    }

    /// <summary>
    /// Skipped while a glitch spike is still decaying.
    /// </summary>
    public void DoQuickSpike()
    {
        if (spikeSignalValue == 0)
        {
            StartCoroutine(QuickSpike());
        }
    }

    /// <summary>
    /// Holds fixed low, high and horizontal distortion while the vertical speed eases from 4 to 0,
    /// with spiking falling by 8 × TimeManager.DeltaTime per step; at 0 it zeroes all four
    /// properties and stops.
    /// </summary>
    IEnumerator QuickSpike()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.01f);

        float spiking = 1;

        while (true)
        {
            ApplyPerMaterialProperty("_DistortionLow", 2f);
            ApplyPerMaterialProperty("_DistortionHigh", 3f);
            ApplyPerMaterialProperty("_DistortionHorizontalSpeed", 3f);
            ApplyPerMaterialProperty("_DistortionVerticalSpeed", Mathf.Lerp(0, 4f, spiking));

            if (spiking == 0)
            {
                ApplyPerMaterialProperty("_DistortionLow", 0);
                ApplyPerMaterialProperty("_DistortionHigh", 0);
                ApplyPerMaterialProperty("_DistortionHorizontalSpeed", 0);
                ApplyPerMaterialProperty("_DistortionVerticalSpeed", 0);
                break;
            }

            spiking = Mathf.Max(0, spiking - 8f * TimeManager.DeltaTime);

            yield return wfs;
        }
    }

    /// <summary>
    /// Rebuilds the overlay mesh as a scaled copy of baseMesh, destroying the previous shared mesh
    /// first, and pushes the size and scanline settings to the material. ALT_SCANLINES is toggled
    /// on the shared material, so it affects every renderer using that material.
    /// </summary>
    protected override void OnUserInterfaceObjectValidate()
    {
        MeshFilter filter = GetComponent<MeshFilter>();

        Mesh mesh = filter.sharedMesh;

        if (mesh != null)
        {
            DestroyImmediate(mesh);
        }

        mesh = Instantiate(baseMesh);
        MeshUtilities.ScaleMesh(ref mesh, null, new Vector3(overlaySize.x, overlaySize.y, 1));
        filter.sharedMesh = mesh;

        if (alternateScanlineMode)
        {
            Renderer.sharedMaterial.EnableKeyword("ALT_SCANLINES");
        }
        else
        {
            Renderer.sharedMaterial.DisableKeyword("ALT_SCANLINES");
        }

        // The full size is packed in x and y and the half size in z and w, e.g. a 2 by 1 overlay
        // gives (2, 1, 1, 0.5).
        ApplyPerMaterialProperty("_OverlaySize", new Vector4(overlaySize.x, overlaySize.y, overlaySize.x / 2f, overlaySize.y / 2f));

        if (usePerObjectMaterialVariables)
        {
            ApplyPerMaterialProperty("_ScanlineCount", (float)scanlineCount);
        }
    }

    float spikeSignalValue = 0;
    IEnumerator DecaySignalSpike()
    {
        while (true)
        {
            if (spikeSignalValue > 0)
            {
                spikeSignalValue = Mathf.Max(0, spikeSignalValue - 0.25f * TimeManager.DeltaTime);
            }

            yield return null;
        }
    }

    IEnumerator UpdateDistortion()
    {
        while (true)
        {
            Vector4 random = new Vector4(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0, 0);

            BeginMaterialPropertyQueue();

            ApplyPerMaterialProperty("_Random", random);
            ApplyPerMaterialProperty("_Noise", noiseStrength);

            if (spikeSignalValue > 0)
            {
                // Distortion scales with the remaining spike, e.g. spikeSignalValue 0.5 gives low
                // 1.5, high 2, horizontal 2.5 and vertical 1.75.
                ApplyPerMaterialProperty("_DistortionLow", Mathf.Lerp(0, 3f, spikeSignalValue));
                ApplyPerMaterialProperty("_DistortionHigh", Mathf.Lerp(0, 4f, spikeSignalValue));
                ApplyPerMaterialProperty("_DistortionHorizontalSpeed", Mathf.Lerp(0, 5f, spikeSignalValue));
                ApplyPerMaterialProperty("_DistortionVerticalSpeed", Mathf.Lerp(0, 3.5f, spikeSignalValue));
            }
            else
            {
                ApplyPerMaterialProperty("_DistortionLow", 0);
                ApplyPerMaterialProperty("_DistortionHigh", 0);
                ApplyPerMaterialProperty("_DistortionHorizontalSpeed", 0);
                ApplyPerMaterialProperty("_DistortionVerticalSpeed", 0);
            }

            if (usePerObjectMaterialVariables)
            {
                ApplyPerMaterialProperty("_ScanlineCount", (float)scanlineCount);
            }

            // _BeamIntensity is only forced to 0 when the beam is disabled; otherwise its value is
            // left as it is.
            if (!enableBeam)
            {
                ApplyPerMaterialProperty("_BeamIntensity", 0);
            }

            ApplyPerMaterialProperty("_OverlaySize", new Vector4(overlaySize.x, overlaySize.y, overlaySize.x / 2f, overlaySize.y / 2f));
            EndMaterialPropertyQueue();

            yield return new WaitForSeconds(0.07f);
        }
    }
}
