using UnityEngine;

/// <summary>
/// Special effects renderer for weapon and ballistic projectiles.
/// </summary>
public class BallisticSpecialEffect : SpecialEffect
{
    #region Fields


    /// <summary>
    /// Static, so every bullet shares one scaled mesh, one material and one property block, created
    /// on the first Initialise.
    /// </summary>
    static private Mesh mesh;
    static private Material material;
    static private MaterialPropertyBlock propertyBlock;
    /// <summary>
    /// Projectile direction.
    /// </summary>
    public Vector3 Direction;

    /// <summary>
    /// Projectile pyramid colour.
    /// </summary>
    public Color Colour = UserInterfaceManager.Colours.PaleOrange;
    #endregion

    #region Methods

    /// <summary>
    /// Initialises the renderer.
    /// </summary>
    protected override void Initialise()
    {
        if (mesh == null)
        {
            mesh = SpecialEffectsManager.GetCubeMesh();
            // Scales the cube into a thin box 0.01 by 0.01 by 0.25 along its local z axis, which
            // LookRotation points along Direction.
            MeshUtilities.ScaleMesh(ref mesh, null, new Vector3(0.01f, 0.01f, 0.25f));
        }

        if (material == null)
        {
            material = SpecialEffectsManager.GetMaterial("BulletPyramidMaterial", false);
        }

        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }
    }

    /// <summary>
    /// Renders the special effect to the screen.
    /// </summary>
    /// <param name="deltaTime">Time step from last update.</param>
    protected override void RenderEffect(float deltaTime)
    {
        // The effect removes itself once no location is loaded, since positions cannot be mapped
        // or checked for shroud.
        if (!LocationGameEntity.IsLocationLoaded)
        {
            this.Destroy();
            return;
        }

        var location = LocationGameEntity.CurrentLocation;
        var locationUI = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();

        var modelPosition = location.WorldToModelPosition(this.Position);

        // Bullets are drawn only outside shrouded areas; the effect stays alive either way.
        if (!locationUI.IsPointShrouded(modelPosition)) 
        {
            propertyBlock.Clear();
            propertyBlock.AddColor("_Color", this.Colour);

            // Direction must be non-zero; LookRotation of a zero vector gives no usable facing.
            Graphics.DrawMesh(mesh, this.Position, Quaternion.LookRotation(Direction), material, 0, CameraManager.Camera, 0, propertyBlock);
        }
    }

    /// <summary>
    /// Cleans up the special effect.
    /// </summary>
    protected override void CleanUp()
    {
    }
    #endregion
}
