using UnityEngine;
using Vectrosity;

using System;


/// <summary>
/// Special effects renderer for beam visualisation.
/// </summary>
public class BeamSpecialEffect : SpecialEffect
{
    #region Fields

    /// <summary>
    /// Line object for glowing beam.
    /// </summary>
    private VectorLine beamLine;

    /// <summary>
    /// Held texture.
    /// </summary>
    private Material material;

    /// <summary>
    /// Current beam lifetime.
    /// </summary>
    private float lifetime;

    /// <summary>
    /// The maximum intensity as a percentage of the total lifetime.
    /// </summary>
    private float maximumIntensityPercentage = 0.2f;

    /// <summary>
    /// Beam decay rate.
    /// </summary>
    private float beamDecayRate = 3f;

    /// <summary>
    /// Total lifetime of the beam to decay in.
    /// </summary>
    private float totalLifetime = 0.75f;

    /// <summary>
    /// Colour of the beam.
    /// </summary>
    public Color Colour = UserInterfaceManager.Colours.PaleOrange;

    /// <summary>
    /// Required before the first render; RenderEffect calls it with no null check.
    /// </summary>
    private Func<BeamSpecialEffect, bool> visCheck;

    #endregion

    #region Methods

    /// <summary>
    /// Shared by all beams. Each beam sets its values on the renderer right after filling the
    /// block, so sharing is fine on one thread.
    /// </summary>
    static private MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
    
    /// <summary>
    /// Initialises the renderer.
    /// </summary>
    protected override void Initialise()
    {
        if (this.material == null)
        {
            this.material = SpecialEffectsManager.GetMaterial("BeamWeaponMaterial", false);
        }
        
        if (this.beamLine == null)
        {
            // The line is built from Origin and Target as they are at init, with a width of 13.
            // Its points are refreshed every frame in RenderEffect.
            beamLine = new VectorLine("Beam", new Vector3[] { Origin, Target }, material, 13);
            beamLine.AttachToVectorLineHolder(); 
        }
    }

    /// <summary>
    /// Assigns an object to evaluate whether or not the beam line should be viewed.
    /// </summary>
    /// <param name="check">Object that contains check code.</param>
    public void AssignVisibilityCheck(Func<BeamSpecialEffect, bool> check)
    {
        visCheck = check;
    }

    /// <summary>
    /// Renders the special effect to the screen.
    /// </summary>
    /// <param name="deltaTime">Time step from last update.</param>
    protected override void RenderEffect(float deltaTime)
    {
        // lifetime is clamped to exactly totalLifetime by Mathf.Min below, so this exact equality
        // check does end the effect.
        if (this.lifetime == this.totalLifetime)
        {
            this.Destroy();
            return;
        }

        this.beamLine.points3[0] = Origin;
        this.beamLine.points3[1] = Target;

        propertyBlock.Clear();

        float alpha = 0;

        // The threshold is totalLifetime × 0.2, which is 0.15, but the fade-in divides by 0.2.
        // Alpha therefore reaches about 0.75 before the fade-out starts from 1.
        if (this.lifetime <= this.totalLifetime * this.maximumIntensityPercentage)
        {
            alpha = Mathf.Lerp(0, 1, this.lifetime / this.maximumIntensityPercentage);
        }
        else if (this.lifetime >= this.totalLifetime * this.maximumIntensityPercentage)
        {
            alpha = Mathf.Lerp(1, 0, (this.lifetime - this.maximumIntensityPercentage) / (1 - this.maximumIntensityPercentage));
        }

        propertyBlock.Clear();
        propertyBlock.AddFloat("_Alpha", alpha);
        propertyBlock.AddColor("_Color",  Colour);
        this.beamLine.vectorObject.renderer.SetPropertyBlock(propertyBlock);

        if (visCheck(this)) {
            this.beamLine.Draw3D(CameraManager.Camera, false);
        }
        
        // At a decay rate of 3, lifetime reaches 0.75 after about 0.25 seconds of real time.
        this.lifetime = Mathf.Min(this.totalLifetime, this.lifetime + (this.beamDecayRate * deltaTime));
    }

    /// <summary>
    /// Cleans up the special effect.
    /// </summary>
    protected override void CleanUp()
    {
        if (this.beamLine != null)
        {
            this.beamLine.active = false;
            VectorLine.Destroy(ref this.beamLine);
        }
    }
    #endregion
}
