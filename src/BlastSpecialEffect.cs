using UnityEngine;


/// <summary>
/// Special effects renderer for blast projectiles.
/// </summary>
public class BlastSpecialEffect : SpecialEffect
{
    #region Fields


    /// <summary>
    /// One small projectile quad shared by all blasts, at scale 0.025. The pulse mesh is per
    /// instance because its scale changes every frame.
    /// </summary>
    static private ScalableMesh projectileMesh;
    /// <summary>
    /// Pulsing mesh.
    /// </summary>
    private ScalableMesh pulseMesh;

    /// <summary>
    /// Blast material.
    /// </summary>
    private Material projectileMaterial;

    /// <summary>
    /// Blast pulse material.
    /// </summary>
    private Material pulseMaterial;

    /// <summary>
    /// Is the blast pulsing?
    /// </summary>
    private bool pulsing = true;

    /// <summary>
    /// The pulse rate.
    /// </summary>
    private float pulseRate = 1f;

    /// <summary>
    /// The pulse scale.
    /// </summary>
    private float pulseScale = 0;

    /// <summary>
    /// Gets or sets a value indicating whether or not to hide the projectile stream as it is used elsewhere to represent something else (i.e. missile blast).
    /// </summary>
    public bool HideProjectile = false;
    #endregion

    #region Methods

    /// <summary>
    /// Initialises the renderer.
    /// </summary>
    protected override void Initialise()
    {
        if (projectileMesh == null)
        {
            projectileMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh());
            projectileMesh.Scale(0.025f);
        }

        this.pulseMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh());
        // Materials are requested per instance with the flag set to true. Pulse alpha is set
        // directly on pulseMaterial, so this depends on what that flag returns.
        this.projectileMaterial = SpecialEffectsManager.GetMaterial("BlastMaterial", true);
        this.pulseMaterial = SpecialEffectsManager.GetMaterial("BlastPulseMaterial", true);
    }

    /// <summary>
    /// Renders the special effect to the screen.
    /// </summary>
    /// <param name="deltaTime">Time step from last update.</param>
    protected override void RenderEffect(float deltaTime)
    {
        if (!LocationGameEntity.IsLocationLoaded)
        {
            this.Destroy();
            return;
        }

        var location = LocationGameEntity.CurrentLocation;
        var locationUI = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();

        var modelPosition = location.WorldToModelPosition(this.Position);

        // Pulse -----
        if (this.pulsing)
        {
            // Grows fast and shrinks slowly. At a rate of 1, growing from 0 to 1 takes 0.08
            // seconds, while shrinking back takes 0.5 seconds.
            this.pulseScale = Mathf.Min(1f, this.pulseScale + (deltaTime * this.pulseRate * 12.5f));

            // Min and Max clamp to exactly 1 and 0, so these exact comparisons do flip the
            // direction.
            if (this.pulseScale == 1f)
            {
                this.pulsing = false;
            }
        }
        else
        {
            this.pulseScale = Mathf.Max(0f, this.pulseScale - (deltaTime * this.pulseRate * 2f));

            if (this.pulseScale == 0f)
            {
                this.pulsing = true;
            }
        }

        // Pulse size ranges from 0.1 to 0.275 world units, following pulseScale.
        this.pulseMesh.Scale(Mathf.Lerp(0.1f, 0.275f, this.pulseScale));

        // Pulse state keeps advancing while hidden or shrouded, so the pulse phase stays
        // continuous.
        if (!HideProjectile && !locationUI.IsPointShrouded(modelPosition))
        {
            this.pulseMaterial.SetFloat("_Alpha", this.pulseScale);
            Graphics.DrawMesh(this.pulseMesh.Mesh, this.Position, Quaternion.identity, this.pulseMaterial, 0, CameraManager.Camera);
            Graphics.DrawMesh(projectileMesh.Mesh, this.Position, Quaternion.identity, this.projectileMaterial, 0, CameraManager.Camera);
        }
    }

    /// <summary>
    /// Cleans up the special effect.
    /// </summary>
    protected override void CleanUp()
    {
        // Only the per-instance pulse mesh is released. The static projectile mesh is kept for
        // other blasts.
        SpecialEffectsManager.ReleaseQuadMesh(this.pulseMesh.Mesh);
    }
    #endregion
}
