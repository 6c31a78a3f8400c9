using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Enemy presentation layer: per-instance scaled material, ambient and alert sounds, a detection
/// meter while the enemy is scanning, and a faded ghost at the last known position once the enemy
/// drops out of view.
/// </summary>
public class EnemyAgentUserInterfaceObject : AgentUserInterfaceObject<EnemyAgentGameEntity>
{
    private bool showLastKnownPosition;

    // detection meter
    private static bool showDetectionMeters;
    [SerializeField] private Material detectionMeterMaterial;
    [SerializeField] private Mesh detectionMeterMesh;

    // interactive enemy types
    [SerializeField] private Texture2D[] enemyTypeTextures;
    [SerializeField] private Texture2D enemyBlip;
    private bool typeTextureSet;

    // the visibility serves to display the enemy texture and type (humanoid or not)
    private bool isVisible;

    // cached renderer related fields
    private Renderer cachedEnemyRenderer;

    // special effect for pulse
    private PulseUISpecialEffect pulseEffect;
    /// <summary>
    /// Tint applied each time the enemy becomes visible again.
    /// </summary>
    private static readonly Color enemyColor = new Color(1.0f, 0.258f, 0.258f);

    /// <summary>
    /// Game time before which alerts stay silent; zero means no alert has played yet.
    /// </summary>
    private float alertSoundCooldown;

    // shared property block for drawing calls
    private static MaterialPropertyBlock propertyBlock;

    /// <summary>
    /// Static and shared by all enemies, so only one ambient sound plays across the level per 25 to
    /// 45 seconds, whichever enemy's loop gets there first.
    /// </summary>
    private static float lastAmbientSoundPlayedTime = 0.0f;

    public static bool ShowDetectionMeters
    {
        get
        {
            return (showDetectionMeters);
        }

        set
        {
            showDetectionMeters = value;
        }
    }

    public Texture2D EnemyBlipTexture
    {
        get
        {
            return (enemyBlip);
        }
    }

    protected override void OnAgentUserInterfaceObjectStart()
    {
        // Instantiated so the per-enemy scale below does not change the shared material used by
        // other enemies.
        Material instancedMaterial = Instantiate(Renderer.sharedMaterial);

        // set the material scale parameter
        float scale = 1.0f;
        BodySize size = Entity.GetGameModel<EnemyAgentGameModel>().bodySize;
        // Sizes not listed keep the default scale of 1.0.
        switch (size.type)
        {
            case CharacteristicsManager.AgentSizes.TINY:
            case CharacteristicsManager.AgentSizes.SMALL:
                scale = 0.8f;
                break;

            case CharacteristicsManager.AgentSizes.MEDIUM:
                scale = 1.0f;
                break;

            case CharacteristicsManager.AgentSizes.LARGE:
                scale = 1.2f;
                break;

            case CharacteristicsManager.AgentSizes.HUGE:
                scale = 1.4f;
                break;
        }

        // Jitter of up to plus or minus 0.05, so a LARGE enemy ends up between 1.15 and 1.25.
        scale += Random.Range(-0.05f, 0.05f); // handle the mesh size versions not very accurate

        // set the scale property
        instancedMaterial.SetFloat("_Scale", scale);

        Renderer.material = instancedMaterial;

        // create a pulse special effect
        pulseEffect = new PulseUISpecialEffect(0.05f);
        PlayUISpecialEffect(pulseEffect, false);

        // create a health bar special effect
        AgentHealthUIEffect healthEffect = new AgentHealthUIEffect();
        PlayUISpecialEffect(healthEffect, true);

        // alpha behaviour for the enemies
        cachedEnemyRenderer = Renderer;
        // Hidden until UpdateGameEntityVisibility reports the entity as Visible.
        cachedEnemyRenderer.enabled = false;

        // create the cached property block
        if(propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        // start the ambient sounds
        StartSelfEnablingCoroutine(DoAmbientEnemySounds());
    }

    /// <summary>
    /// Picks the ambient key from the variant, for example "Horror" plus "Ambient" gives
    /// "HorrorAmbient". Unlisted variants give just "Ambient". Exits at once if the emitter has no
    /// such sound.
    /// </summary>
    private IEnumerator DoAmbientEnemySounds()
    {
        // retrieve the enemy type to determine the ambient sound
        SoundEmitter emitter = GetComponent<SoundEmitter>();
        string ambientKey = string.Empty;

        AgentTemplate.AgentVariants enemyType = Entity.GetGameModel<EnemyAgentGameModel>().template.baseVariantType;
        if (enemyType == AgentTemplate.AgentVariants.CRITTER)
        {
            ambientKey = "Critter";
        }
        else if ((enemyType == AgentTemplate.AgentVariants.HORROR) || (enemyType == AgentTemplate.AgentVariants.POSSESSED))
        {
            ambientKey = "Horror";
        }
        else if (enemyType == AgentTemplate.AgentVariants.DISEASED)
        {
            ambientKey = "Zombie";
        }
        else if (enemyType == AgentTemplate.AgentVariants.GHOST)
        {
            ambientKey = "Ghost";
        }
        else if (enemyType == AgentTemplate.AgentVariants.ENHANCED)
        {
            ambientKey = "Super";
        }

        // lets check whether we have the sound on the object otherwise exit
        ambientKey += "Ambient";
        if (emitter.CanPlaySound(ambientKey) == false)
        {
            yield break;
        }

        // add a random wait period for the first time
        yield return new WaitForSeconds(Random.Range(25.0f, 45.0f));

        // start the ambient sound loop
        while (true)
        {
            // bail if the object is null
            if ((this == null) || (!this) || (Entity.IsDead == true))
            {
                yield break;
            }

            // play the sound if the game time is right
            if (TimeManager.Time >= lastAmbientSoundPlayedTime)
            {
                lastAmbientSoundPlayedTime = TimeManager.Time + Random.Range(25.0f, 45.0f);
                emitter.PlaySound(ambientKey, 0.0f, 0.75f);
            }

            // Polls every 10 to 20 seconds. The shared timestamp decides whether this enemy
            // actually plays.
            yield return new WaitForSeconds(Random.Range(10.0f, 20.0f));
        }
    }

    /// <summary>
    /// Same variant-to-key mapping as the ambient loop, with the suffix "Alert". After a successful
    /// play, further alerts are ignored for 9.5 to 12.5 seconds of game time.
    /// </summary>
    public void PlayAlertSound()
    {
        // check the cooldown timer first
        if ((alertSoundCooldown > 0.0f) && (TimeManager.Time < alertSoundCooldown))
        {
            return;
        }

        // retrieve the enemy type to determine the ambient sound
        SoundEmitter emitter = GetComponent<SoundEmitter>();
        string ambientKey = string.Empty;

        AgentTemplate.AgentVariants enemyType = Entity.GetGameModel<EnemyAgentGameModel>().template.baseVariantType;
        if(enemyType == AgentTemplate.AgentVariants.CRITTER)
        {
            ambientKey = "Critter";
        }
        else if((enemyType == AgentTemplate.AgentVariants.HORROR) || (enemyType == AgentTemplate.AgentVariants.POSSESSED))
        {
            ambientKey = "Horror";
        }
        else if(enemyType == AgentTemplate.AgentVariants.DISEASED)
        {
            ambientKey = "Zombie";
        }
        else if(enemyType == AgentTemplate.AgentVariants.GHOST)
        {
            ambientKey = "Ghost";
        }
        else if(enemyType == AgentTemplate.AgentVariants.ENHANCED)
        {
            ambientKey = "Super";
        }

        // lets check whether we have the sound on the object otherwise exit
        ambientKey += "Alert";
        if(emitter.CanPlaySound(ambientKey) == false)
        {
            return;
        }

        // otherwise play the sound
        emitter.PlaySound(ambientKey, Random.Range(0.0f, 0.1f), 1.0f);
        alertSoundCooldown = TimeManager.Time + Random.Range(9.5f, 12.5f);
    }

    protected override void OnAgentUserInterfaceObjectLateUpdate()
    {
        // SCANNER
        // Retrieve the enemy's scanning proficiency
        float enemyScanningProficiency = 0.0f;

        // initialise the types for smart searching
        if (typeTextureSet == false)
        {
            EnemyAgentGameModel enemyModel = Entity.GetGameModel<EnemyAgentGameModel>();
            if(enemyModel != null)
            {
                // get the texture
                Texture2D texture = null;
                switch(enemyModel.template.Morphology)
                {
                    case AgentTemplate.Morphologies.TYPE_A:
                        texture = this.enemyTypeTextures[0];
                        break;

                    case AgentTemplate.Morphologies.TYPE_B:
                        texture = this.enemyTypeTextures[1];
                        break;

                    case AgentTemplate.Morphologies.TYPE_C:
                        texture = this.enemyTypeTextures[2];
                        break;

                    case AgentTemplate.Morphologies.TYPE_D:
                        texture = this.enemyTypeTextures[3];
                        break;
                }
                
                // now set the texture
                if(texture != null)
                {
                    // Writes to the instanced material assigned at start, so only this enemy is
                    // affected.
                    this.cachedEnemyRenderer.sharedMaterial.mainTexture = texture;
                }

                typeTextureSet = true;
            }
        }

        // check if the entity is not null
        if(Entity != null)
        {
            if(Entity.Activities != null)
            {
                // retrieve the scanning activity
                ScanForGameEntitiesActivity scanActivity = Entity.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
                if(scanActivity != null)
                {
                    enemyScanningProficiency = scanActivity.GetHighestAwarenessScoreForType<DeadnautAgentGameEntity>();
                }
            }
        }

        // START SCANNER
        // Lets find out if we need to show our detection meters
        if ((showDetectionMeters == true) || (enemyScanningProficiency > 0.0f))
        {
            // check the enemy scanning proficiency
            if (enemyScanningProficiency < 1.0f)
            {
                // check if we are visible
                if (cachedEnemyRenderer.enabled == true && cachedEnemyRenderer.isVisible == true)
                {
                    Camera camera = CameraManager.Camera;
                    Vector3 modelPosition = this.transform.position;

                    propertyBlock.Clear();

                    // set the property
                    propertyBlock.AddFloat("_Value", enemyScanningProficiency);

                    // calculate the point on the enemy
                    Vector3 screenPosition = CameraManager.Camera.WorldToScreenPoint(modelPosition);
                    // Shifts the centre 32 pixels left on screen and projects back into the world,
                    // giving a direction toward the left edge of the model as seen by the camera.
                    screenPosition.x -= 32.0f;
                    screenPosition = CameraManager.Camera.ScreenToWorldPoint(screenPosition);

                    Vector3 heading = (screenPosition - modelPosition).normalized; // using center and point on edge to calc the heading
                    screenPosition = this.transform.position + (heading * 0.025f); // push out slightly to the edge of the mesh

                    // calculate the look rotation
                    Vector3 cameraVector = screenPosition - camera.transform.position;
                    // Faces the meter toward the camera so it reads as a billboard.
                    Quaternion rotation = Quaternion.LookRotation(cameraVector, camera.transform.up);

                    // draw the mesh
                    Graphics.DrawMesh(detectionMeterMesh, screenPosition, rotation, detectionMeterMaterial, 0, camera, 0, propertyBlock);
                }
            }
        }
        // END SCANNER
        
        bool foundObject = IsUISpecialEffectPlaying<FadeOutUISpecialEffect>();

        // While fading out, the current position is recorded as the last known one, so the ghost
        // appears where the enemy vanished.
        if (foundObject == true)
        {
            Entity.SetLastKnownPosition(this.transform.position);
        }

        if (showLastKnownPosition == true && foundObject == false)
        {
            Vector3 lastKnownPosition = Vector3.zero;

            // No stored position yet, so the current one is used and stored.
            if (Entity.GetLastKnownPosition(out lastKnownPosition) == false)
            {
                lastKnownPosition = transform.position;
                Entity.SetLastKnownPosition(lastKnownPosition);
            }


            Point lastKnownScreenPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(lastKnownPosition);
            bool isShrouded = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>().IsPointShrouded(lastKnownScreenPosition);
            // A shrouded point also drops the entity from the ping's scanned set.
            if (isShrouded == true)
            {
                PingSpecialEffect.RemoveScannedEntity(Entity);
            }

            // The ghost is dismissed once its point is unshrouded and the entity is no longer
            // scanned; in every other case it is drawn.
            if (isShrouded == false && PingSpecialEffect.IsScannedEntity(Entity) == false)
            {
                showLastKnownPosition = false;
            }
            else
            {
                propertyBlock.Clear();
                Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
                Material material = Renderer.sharedMaterial;
                // A reddish grey at 35% alpha, drawn with the enemy's own mesh and material.
                Color colour = Color.Lerp(UserInterfaceManager.Colours.Red, UserInterfaceManager.Colours.Grey, 0.4f);
                colour.a = 0.35f;
                propertyBlock.AddColor("_Color", colour);
                Graphics.DrawMesh(mesh, lastKnownPosition, Quaternion.identity, material, 0, CameraManager.Camera, 0, propertyBlock);
            }
        }
    }

    protected override void OnUserInterfaceDrawGizmos()
    {
        Gizmos.color = new Color(1, 0, 0, 0.5f);
        Gizmos.DrawCube(transform.position, new Vector3(0.02f, 0.02f, 0.02f));
    }

    protected override void OnAgentUserInterfaceObjectMouseDown(MouseInputState inputState)
    {
    }

    /// <summary>
    /// Acts only on changes of state: becoming Visible restores colour and alpha and shows the
    /// renderer; becoming None starts a fade and turns on the ghost. Any other visibility state is
    /// ignored.
    /// </summary>
    public override void UpdateGameEntityVisibility()
    {
        EnemyAgentGameEntity entity = Entity;

        if (entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible)
        {
            if (isVisible == false)
            {
                isVisible = true;

                showLastKnownPosition = false;

                StopUISpecialEffect<FadeOutUISpecialEffect>();
                BeginMaterialPropertyQueue();
                ApplyPerMaterialProperty("_Color", enemyColor);
                ApplyPerMaterialProperty("_Alpha", 1.0f);
                EndMaterialPropertyQueue();

                cachedEnemyRenderer.enabled = true;
            }
        }
        else if (entity.Visibility == GameEntity.GameEntityVisibilityStates.NotVisible)
        {
            if (isVisible == true)
            {
                isVisible = false;

                showLastKnownPosition = true;

                // Effects are only started on an active object.
                if (gameObject.activeSelf == true)
                {
                    PlayUISpecialEffect(new FadeOutUISpecialEffect(), false);
                }
            }
        }
    }

    public void GetPulseValues(out float alpha, out Vector2 random)
    {
        alpha = 1.0f;
        random = Vector2.zero;

        // check to see if we have already gotten a hold on the pulse effect
        if (this.pulseEffect != null)
        {
            this.pulseEffect.GetPulseValues(out alpha, out random);
        }
    }
}
