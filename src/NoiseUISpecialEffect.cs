/*
 * Drives a flickering noise shader on a UI object. It writes either to one Material passed to the
 * constructor or, without one, to per-material properties on the target. Each update writes a
 * wandering "_Random" flicker value and a decaying "_NoiseStrength". Every 0.05 seconds it also
 * writes a fresh "_NoiseRandom" and may restart a noise burst. The target's writes sit inside a
 * begin/end queue pair, and the activity never returns true.
 */
using UnityEngine;

public class NoiseUISpecialEffect : Activity<UserInterfaceObject>
{
    private UserInterfaceObject ui;
    private Material noiseMaterial;
    /// <summary>
    /// True only when a material was passed in; writes then go to that material and reach
    /// everything that uses it.
    /// </summary>
    private bool toWholeMaterial;

    private float noiseStrength;

    private float flickerTarget = 1f;
    private float flickerCurrent = 1f;

    private float nextNoiseUpdateTime = 0f;

    private float flickerSpeed = 0.5f;
    private float noiseReduction = 0.75f;
    private float noiseUpdateTime = 0.05f;

    public NoiseUISpecialEffect() : base()
    {
    }

    /// <summary>
    /// A null material leaves the effect writing per-object properties on the target.
    /// </summary>
    public NoiseUISpecialEffect(Material toMaterial) : base()
    {
        this.noiseMaterial = toMaterial;
        this.toWholeMaterial = this.noiseMaterial != null;
    }
    
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = 0f;
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        this.ui = activityTarget;
        this.nextNoiseUpdateTime = time + this.noiseUpdateTime;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // The queue is opened before both shader updates so that all of their per-object writes
        // are applied together at EndMaterialPropertyQueue.
        this.ui.BeginMaterialPropertyQueue();
        this.UpdateShader(deltaTime);

        if (time >= this.nextNoiseUpdateTime)
        {
            this.UpdateNoiseShader();
            this.nextNoiseUpdateTime = time + this.noiseUpdateTime;
        }

        this.ui.EndMaterialPropertyQueue();
        return false;
    }

    private void UpdateShader(float deltaTime)
    {
        var speed = this.flickerSpeed;
        var maxRand = 0.75f;
        var minRand = 0.65f;

        // A new flicker target in the 0.65 to 0.75 band is picked once the current value has
        // reached the old target in its direction of travel. The sign of speed for this frame's
        // step then follows the new target.
        if (this.flickerCurrent >= this.flickerTarget && speed > 0f || this.flickerCurrent <= this.flickerTarget && speed < 0f)
        {
            this.flickerTarget = Random.Range(minRand, maxRand);

            if (this.flickerTarget > this.flickerCurrent)
            {
                speed = this.flickerSpeed;
            }
            else
            {
                speed = -this.flickerSpeed;
            }
        }

        // Clamped to the same 0.65 to 0.75 band as the targets, so the starting value of 1 is
        // pulled into the band on the first call.
        this.flickerCurrent = Mathf.Clamp(this.flickerCurrent + speed * deltaTime, minRand, maxRand);

        if (this.toWholeMaterial)
        {
            this.noiseMaterial.SetFloat("_Random", this.flickerCurrent);
            this.noiseMaterial.SetFloat("_NoiseStrength", this.noiseStrength);
        }
        else
        {
            this.ui.ApplyPerMaterialProperty("_Random", this.flickerCurrent);
            this.ui.ApplyPerMaterialProperty("_NoiseStrength", this.noiseStrength);
        }

        // Strength falls by noiseReduction per second but never below 0.05. The value written this
        // frame is the one from before the decay.
        this.noiseStrength = Mathf.Max(0.05f, this.noiseStrength - (this.noiseReduction * deltaTime));
    }

    private void UpdateNoiseShader()
    {
        var noiseRandom = Random.Range(0f, 1f);

        if (this.toWholeMaterial)
        {
            this.noiseMaterial.SetFloat("_NoiseRandom", noiseRandom);
        }
        else
        {
            this.ui.ApplyPerMaterialProperty("_NoiseRandom", noiseRandom);
        }

        // Once strength has decayed to 0.25 or less, a new burst of 0.25 to 0.5 starts, with a
        // decay rate of 0.5 to 0.75. This happens on nearly every noise tick, with a chance just
        // over 99.5%.
        if (this.noiseStrength <= 0.25f && Random.Range(0f, 1f) > 0.005f)
        {
            this.noiseStrength = Random.Range(0.25f, 0.5f);
            this.noiseReduction = Random.Range(0.5f, 0.75f);
        }
    }
}
