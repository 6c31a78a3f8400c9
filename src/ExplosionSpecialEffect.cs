using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;

using Combat;

/// <summary>
/// Expanding shockwave with a ring and a wave. While it fades it also damages targets in range from
/// a coroutine. SetExplosionParameters must be called before the first render, or the material name
/// and attack are null.
/// </summary>
public class ExplosionSpecialEffect : SpecialEffect
{
    /// <summary>
    /// Maximum alpha value.
    /// </summary>
    private const float startingAlpha = 3.50f;

    /// <summary>
    /// Wave mesh scaler.
    /// </summary>
    private ScalableMesh waveMesh;

    /// <summary>
    /// Ring mesh scaler.
    /// </summary>
    private ScalableMesh ringMesh;

    /// <summary>
    /// Wave material.
    /// </summary>
    private Material waveMaterial;

    /// <summary>
    /// Ring material.
    /// </summary>
    private Material ringMaterial;

    /// <summary>
    /// Active ring explosion size.
    /// </summary>
    private float ringExplosionSize = 0;

    /// <summary>
    /// Active wave explosion size.
    /// </summary>
    private float waveExplosionSize = 0;

    /// <summary>
    /// Alpha value for ring drawing.
    /// </summary>
    private float ringAlpha = startingAlpha;

    /// <summary>
    /// Alpha value for wave drawing.
    /// </summary>
    private float waveAlpha = startingAlpha;

    /// <summary>
    /// Indicates whether or not the damage radius has been setup.
    /// </summary>
    private bool damageStarted = false;

    /// <summary>
    /// Indicates whether or not this is an active (damage-dealing) effect.
    /// </summary>
    private bool exploding = false;

    /// <summary>
    /// Maximum range for the explosion.
    /// </summary>
    private float range;

    /// <summary>
    /// Fall-off distance between explosion and target.
    /// </summary>
    private float fallOff = 1f;

    /// <summary>
    /// Explosion attacker.
    /// </summary>
    private ICombatAttacker explosionAttacker;

    /// <summary>
    /// Explosion target.
    /// </summary>
    private ICombatTarget explosionTarget;

    /// <summary>
    /// Projectile associated with the explosion.
    /// </summary>
    private Projectile explosionProjectile;

    /// <summary>
    /// The explosion attack information.
    /// </summary>
    private BlastAttack explosionAttack;

    /// <summary>
    /// Name of the ring material to use, i.e. for horror.
    /// </summary>
    private string ringMaterialName;

    /// <summary>
    /// Sets common parameters required for explobion damage.
    /// </summary>
    /// <param name="attacker">Attacker.</param>
    /// <param name="target">Target.</param>
    /// <param name="projectile">Projectile information.</param>
    /// <param name="attack">Explosion attack.</param>
    public void SetExplosionParameters(ICombatAttacker attacker, ICombatTarget target, Projectile projectile, BlastAttack attack)
    {
        this.explosionAttacker = attacker;
        this.explosionTarget = target;
        this.explosionProjectile = projectile;
        this.explosionAttack = attack;
        // Horror blasts use a different ring material and slower expansion speeds, chosen below.
        if (!attack.IsHorrorBlastAttack)
        {
            this.ringMaterialName = "ShockwaveRingMaterial";
        }
        else 
        {
            this.ringMaterialName = "ShockwaveHorrorRingMaterial";
        }
    }

    static private MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
    /// <summary>
    /// Initialises the renderer.
    /// </summary>
    protected override void Initialise()
    {
        this.waveMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh());
        this.ringMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh());
    }

    /// <summary>
    /// Renders the special effect to the screen.
    /// </summary>
    /// <param name="deltaTime">Time step from last update.</param>
    protected override void RenderEffect(float deltaTime)
    {
        // Materials are loaded on the first render rather than in Initialise, because
        // ringMaterialName is only known after SetExplosionParameters.
        if (this.waveMaterial == null)
        {
            this.waveMaterial = SpecialEffectsManager.GetMaterial("ShockwaveMaterial", false);
        }

        if (this.ringMaterial == null)
        {
            this.ringMaterial = SpecialEffectsManager.GetMaterial(this.ringMaterialName, false);
        }

        // Start the damage calculations
        if (!this.damageStarted)
        {
            this.damageStarted = true;
            this.exploding = true;

            // The coroutine runs on the current location rather than on this effect, and ends once
            // exploding is set to false.
            LocationGameEntity.CurrentLocation.StartCoroutine(this.DoExplosionDamage());
        }

        if (explosionAttack.IsHorrorBlastAttack)
        {
            this.ringExplosionSize += (0.7f) * deltaTime;
        }
        else
        {
            this.ringExplosionSize += (1.35f) * deltaTime;
        }

        if (explosionAttack.IsHorrorBlastAttack)
        {
            this.waveExplosionSize += (0.65f) * deltaTime;
        }
        else 
        {
            this.waveExplosionSize += (1.1f) * deltaTime;
        }

        // The damage range is half the ring size. For a normal blast, ring size after 1 second is
        // 1.35, so the range is 0.675.
        this.range = ringExplosionSize  * 0.5f;
        // fallOff goes from 1 down to 0 as the ring fades, and damage is scaled by Lerp(0.5, 2,
        // fallOff). Early hits get up to ×2 and late hits get ×0.5.
        this.fallOff = this.ringAlpha / ExplosionSpecialEffect.startingAlpha;

        this.waveMesh.Scale(this.waveExplosionSize);
        this.ringMesh.Scale(this.ringExplosionSize);

        Quaternion rotation = Quaternion.Euler(90, 0, 0);
        
        if (waveAlpha > 0) 
        {
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", waveAlpha);
            if(explosionAttack.IsHorrorBlastAttack)
            {
                propertyBlock.AddColor("_Color", Color.Lerp(ringMaterial.color, Color.white,0.65f));
            }
            Graphics.DrawMesh(waveMesh.Mesh, this.Position, rotation, waveMaterial, 0, CameraManager.Camera, 0, propertyBlock);
        }

        if (ringAlpha > 0)
        {
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", ringAlpha);
            Graphics.DrawMesh(ringMesh.Mesh, this.Position, rotation, ringMaterial, 0, CameraManager.Camera, 0, propertyBlock);
        }

        // end
        if (this.ringAlpha == 0 && this.waveAlpha == 0)
        {
            this.exploding = false;
            this.Destroy();
        }

        this.ringAlpha = Mathf.Max(0, this.ringAlpha - (2.5f * deltaTime));
        this.waveAlpha = Mathf.Max(0, this.waveAlpha - (2.0f * deltaTime));
    }

    /// <summary>
    /// Cleans up the special effect.
    /// </summary>
    protected override void CleanUp()
    {
        SpecialEffectsManager.ReleaseQuadMesh(this.waveMesh.Mesh);
        SpecialEffectsManager.ReleaseQuadMesh(this.ringMesh.Mesh);
    }

    /// <summary>
    /// Calculates the blast/explosion damange and does damage to things in range.
    /// </summary>
    /// <returns>Enumerator coroutine.</returns>
    private IEnumerator DoExplosionDamage()
    {
        var wfs = new WaitForSeconds(0.025f);

        HashSet<ICombatTarget> hitEntities = new HashSet<ICombatTarget>();
        // The direct target is excluded, and every entity is hit at most once per explosion.
        hitEntities.Add(this.explosionTarget);

        // Targets are taken once when the explosion starts. Entities created later are never hit.
        var entities = EntityManager.GetEntitiesOfType(typeof(GameEntity)).OfType<ICombatTarget>().ToArray();

        while (this.exploding)
        {
            var effectList = new List<ArtifactTemplateManager.DamageCriticals>(8);

            for (int i = entities.Length - 1; i >= 0; i--)
            {
                var entity = entities[i];

                if (hitEntities.Contains(entity))
                {
                    continue;
                }

                if (!entity.IsValidTarget)
                {
                    continue;
                }

                var distance = Vector3.Distance(this.Position, entity.Position);

                if (distance <= this.range)
                {
                    // Damage is based on the target's model and scaled by the fall-off at the
                    // moment of the check.
                    var damage = Attack.GetDamageUsingModel(this.explosionAttack.ModelPenetrations, this.explosionAttack.ModelDamageTypes, entity) * Mathf.Lerp(0.5f, 2f, this.fallOff);

                    entity.TakeDamage(damage);

                    // Critical effects are applied only when a projectile is set; otherwise only
                    // plain damage is dealt.
                    if (this.explosionProjectile != null)
                    {
                        effectList.Clear();
                        Attack.GetCriticalHitEffects(effectList, this.explosionAttacker, entity, this.explosionAttack.ModelPenetrations, this.explosionAttack.ModelDamageTypes);
                        entity.ApplyAttackEffects(this.explosionAttack, effectList, this.explosionProjectile);
                    }

                    hitEntities.Add(entity);
                }
            }

            yield return wfs;
        }
    }
}
