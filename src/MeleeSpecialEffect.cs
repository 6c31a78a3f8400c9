using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using Combat;

/// <summary>
/// Special effects renderer for melee attacks.
/// </summary>
public class MeleeSpecialEffect : SpecialEffect
{
    /// <summary>
    /// Melee attacker.
    /// </summary>
    private ICombatAttacker meleeAttacker;

    /// <summary>
    /// Melee target.
    /// </summary>
    private ICombatTarget meleeTarget;

    /// <summary>
    /// The quad mesh for the effect.
    /// </summary>
    private Mesh quadMesh;

    /// <summary>
    /// Attacker owner's material.
    /// </summary>
    private Material attackMaterial;

    /// <summary>
    /// Colour for the melee attack effect.
    /// </summary>
    private Color attackColour;

    /// <summary>
    /// The special effect position.
    /// </summary>
    private Vector3 specialEffectPosition;

    /// <summary>
    /// The starting position of the attacker.
    /// </summary>
    private Vector3 startingPosition;

    /// <summary>
    /// The end position of the target.
    /// </summary>
    private Vector3 endPosition;

    /// <summary>
    /// Is the attack invalid?
    /// </summary>
    private bool attackInvalid = false;

    /// <summary>
    /// Has the system been initialised?
    /// </summary>
    private bool initialised = false;

    /// <summary>
    /// Total distance value.
    /// </summary>
    private float totalDistance = 0f;

    /// <summary>
    /// Caches materials by attacking combat attacker.
    /// </summary>
    private static Dictionary<Type, Material> attackerMaterials = new Dictionary<Type, Material>();

    /// <summary>
    /// Initializes a new instance of the <see cref="MeleeSpecialEffect" /> class.
    /// </summary>
    /// <param name="attacker">Attacker to start visual effect at.</param>
    /// <param name="target">Target to finish visual effect at.</param>
    public MeleeSpecialEffect(ICombatAttacker attacker, ICombatTarget target)
    {
        this.meleeAttacker = attacker;
        this.meleeTarget = target;

        // Marks the effect invalid unless both attacker and target are GameEntity instances, so
        // RenderEffect destroys it on the first frame.
        this.CheckEffectParameters();
    }

    /// <summary>
    /// Initialises the renderer.
    /// </summary>
    protected override void Initialise()
    {
    }

    /// <summary>
    /// Checks the attacker and target objects for melee effect.
    /// </summary>
    private void CheckEffectParameters()
    {
        if (this.meleeAttacker == null || this.meleeTarget == null)
        {
            attackInvalid = true;
            return;
        }

        var attackerEntity = this.meleeAttacker as GameEntity;

        if (attackerEntity == null)
        {
            attackInvalid = true;
            return;
        }

        var targetEntity = this.meleeTarget as GameEntity;

        if (targetEntity == null)
        {
            attackInvalid = true;
            return;
        }
    }

    /// <summary>
    /// Renders the special effect to the screen.
    /// </summary>
    /// <param name="deltaTime">Time step from last update.</param>
    protected override void RenderEffect(float deltaTime)
    {
        if (attackInvalid)
        {
            this.Destroy();
            return;
        }

        if (!initialised)
        {
            this.quadMesh = SpecialEffectsManager.GetQuadMesh();

            MeshUtilities.ScaleMesh(ref this.quadMesh, null, 0.35f);

            var type = this.meleeAttacker.GetType();

            // The material is cloned once per attacker type, not per attacker, so every later
            // attacker of that type uses the first one's material.
            if (!attackerMaterials.TryGetValue(type, out attackMaterial))
            {
                attackMaterial = UnityEngine.Object.Instantiate((this.meleeAttacker as GameEntity).GetUserInterfaceObject<UserInterfaceObject>().Renderer.sharedMaterial);

                // Rendered one step later in the queue than the attacker's own material.
                attackMaterial.renderQueue += 1;
                attackerMaterials.Add(type, attackMaterial);
            }

            this.attackColour = Color.Lerp(attackMaterial.color, Color.white, 0.75f);

            this.startingPosition = this.meleeAttacker.Position;
            this.endPosition = this.meleeTarget.Position;

            this.specialEffectPosition = this.startingPosition;

            this.totalDistance = Vector3.Distance(startingPosition, endPosition);
            
            initialised = true;
        }

        float distance = Vector3.Distance(this.specialEffectPosition, this.endPosition);
        // Fraction of the path still left: 1 at the start and 0 at the target. A zero total
        // distance gives NaN or infinity here.
        float currentDistance = distance / this.totalDistance;
        
        // The effect ends on arrival, and also once fewer than 0.25 units remain.
        if (currentDistance == 0f || this.specialEffectPosition == this.endPosition || distance < 0.25f)
        {
            this.Destroy();
            return;
        }

        MaterialPropertyBlock propertyBlock = SpecialEffectsManager.SharedMaterialBlock;

        propertyBlock.Clear();
        propertyBlock.AddFloat("_Alpha", Mathf.Lerp(0.1f, 1, currentDistance));
        propertyBlock.AddColor("_Color", this.attackColour);

        // Moves 1.5 units per second toward the position the target had when the effect started.
        specialEffectPosition = Vector3.MoveTowards(specialEffectPosition, this.endPosition, 1.5f * deltaTime);

        Graphics.DrawMesh(this.quadMesh, specialEffectPosition, Quaternion.identity, this.attackMaterial, 0, CameraManager.Camera, 0, propertyBlock);
    }
    
    /// <summary>
    /// Cleans up the special effect.
    /// </summary>
    protected override void CleanUp()
    {
        if (this.quadMesh != null)
        {
            SpecialEffectsManager.ReleaseQuadMesh(this.quadMesh);
        }
    }
}
