/*
 * Drives how a mysterious artifact looks in the world. On start it may swap in a ghost totem mesh
 * for one campaign category and greys out artifacts that sit in inaccessible partitions. It then
 * runs a loop every 0.02 seconds that finds the nearest deadnaut. Within 0.75 units, the loop
 * pulses the artifact's colour between white and red and shakes it through shader properties.
 * While a deadnaut is that close, each update also draws an extra copy of the mesh with its own
 * material. Renderer visibility follows the entity's visibility state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Class to control the scripts attached to a mysterious artifact
/// </summary>
public class MysteriousArtifactUserInterfaceObject : GameEntityUserInterfaceObject<MysteriousArtifactGameEntity>
{
    [SerializeField] private Mesh ghostTotemMesh;
    private float pulseTarget = 1f;
    private Color startColour;
    private Mesh mesh;
    private Material material;
    private float pulseLerp = 0f;
    /// <summary>
    /// All artifacts share this static block. It is cleared and refilled before each draw, so no
    /// values carry over between instances.
    /// </summary>
    private static MaterialPropertyBlock propertyBlock;
    /// <summary>
    /// DoArtifactEffects sets this when a deadnaut is in range, and OnUserInterfaceObjectUpdate
    /// reads it to decide whether to draw the extra mesh.
    /// </summary>
    private bool renderStatue = false;

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        if (DomainGameEntity.CurrentDomain.CurrentCampaign.template.category == CampaignTemplateManager.CampaignCategories.KILLEDTHECAT)
        {
            GetComponent<MeshFilter>().sharedMesh = ghostTotemMesh;
        }

        var colour = Renderer.sharedMaterial.color;

        if(LocationGameEntity.IsLocationLoaded)
        {
            var partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);

            if(!partition.IsAccessible)
            {
                // Semi-transparent grey marks an artifact in an inaccessible partition, and this
                // colour also becomes startColour.
                colour = new Color(0.4f, 0.4f, 0.4f, 0.5f);
            }
        }

        if(propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        ApplyPerMaterialProperty("_Color", colour);
        // This is read after the possible swap above, so the ghost totem mesh is the one drawn in
        // that campaign category.
        mesh = GetComponent<MeshFilter>().sharedMesh;
        // A copy is made so the extra DrawMesh pass uses its own material instance.
        material = Instantiate(Renderer.sharedMaterial);
        startColour = colour;

        StartSelfEnablingCoroutine(DoArtifactEffects());
    }

    private IEnumerator DoArtifactEffects()
    {
        var wfs = new WaitForSeconds(0.02f);

        while (true)
        {
           
            var distance = 0.75f;
            var deadnauts = EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>();
            // 1000 means no deadnaut was found and lies far beyond the 0.75 range, so with none
            // present the pulse resets and no rumble is applied.
            var closestDistance = 1000f;
            foreach (var deadnaut in deadnauts)
            {
                var dnDistance = Vector3.Distance(this.transform.position, deadnaut.transform.position);
                closestDistance = Mathf.Min(dnDistance, closestDistance);
            }

            if (closestDistance <= distance)
            {
                // The step rate goes from 0.5 per second at zero distance to 1.25 at the edge of
                // range. For example, at 0.375 units the ratio is 0.5, which gives 0.875.
                this.pulseLerp = Mathf.MoveTowards(this.pulseLerp, pulseTarget, Mathf.Lerp(0.5f, 1.25f, closestDistance / distance) * Time.deltaTime);
            }
            else
            {
                this.pulseLerp = 0f;
            }

            var lerpColor = Color.Lerp(UserInterfaceManager.Colours.White, UserInterfaceManager.Colours.Red, this.pulseLerp);

            ApplyPerMaterialProperty("_Color", lerpColor);
            ApplyPerMaterialProperty("_Alpha", 0.75f);

            // Exact comparisons work because MoveTowards lands exactly on its target. Reaching 1
            // flips the target to 0, and reaching 0 flips it back to 1, so the colour swings back
            // and forth.
            if(pulseLerp == 1)
            {
                pulseTarget = 0;
            }
            else if(pulseLerp == 0)
            {
                pulseTarget = 1;
            }    

            var rumbleVector = new Vector4(0, 0, 0, 0);
            renderStatue = false;
            if (closestDistance <= distance)
            {
                // The shake shrinks with distance, from 0.025 when touching down to 0 at 0.75
                // units.
                var intensity = Mathf.Lerp(0.025f, 0f, closestDistance / distance);
                rumbleVector.x = Random.Range(-intensity, intensity);
                rumbleVector.y = Random.Range(-intensity, intensity);
                renderStatue = true;
            }

            ApplyPerMaterialProperty("_RumbleRandom", rumbleVector);

            yield return wfs;
        }
    }

    /// <summary>
    /// Override the update to prevent artifacts disabling themselves when they are occluded
    /// </summary>
    protected override void OnUserInterfaceObjectUpdate()
    {
        if(renderStatue)
        {
            // DrawMesh queues the mesh for one frame only, so this must run on every update while
            // renderStatue holds. The block is rebuilt with zero rumble so the extra copy stays
            // still.
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", 0.75f);
            propertyBlock.AddFloat("_Random", 0.7f);
            propertyBlock.AddVector("_RumbleRandom", Vector4.zero);

            Graphics.DrawMesh(this.mesh, transform.position, Quaternion.identity, material, 0, CameraManager.Camera, 0, propertyBlock);

        }
    }

    /// <inheritdoc/>
    public override void UpdateGameEntityVisibility()
    {
        if (Entity != null)
        {
            bool isVisible = Entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible;
            Renderer.enabled = isVisible;
        }
    }

    /// <summary>
    /// Playa special effect to reveal the artifact
    /// </summary>
    public void RevealArtifact()
    {
        this.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(this), false);
    }

}
