using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Ping effect, expanding from a point until its alpha reaches zero, at which point it destroys
/// itself. While it plays, a coroutine reveals unexplored rooms and not-yet-visible entities as the
/// expanding range reaches them.
/// </summary>
public class PingSpecialEffect : SpecialEffect
{
	private Mesh quadMesh;
	private Vector3[] quadMeshVerts;
	private Material pingMaterial;
	private DeadnautAgentGameEntity deadnaut;
	private LocationGameEntity location;
	private bool passivePing;
    private float pingRotation;
    private bool detectStarted;
    private static MaterialPropertyBlock propertyBlock;

    /// <summary>
    /// Default for seconds a revealed entity stays seen. The launcher's duration overrides it.
    /// </summary>
    private float persistTime = 5.0f;
    private float pingSize = 0.05f;
    private float pingMaxSize;
    private float pingAlpha = 1.0f;

    private float pingDuration;

	/// <summary>
	/// The base constructor has already called Initialise before these fields are set, so
	/// Initialise runs a second time at the end of this constructor, once passivePing is known.
	/// </summary>
	public PingSpecialEffect(Vector3 origin, DeadnautAgentGameEntity sourceDeadnaut, LocationGameEntity sourceLocation, bool isPassive = false)
	{
		this.passivePing = isPassive;
		this.deadnaut = sourceDeadnaut;
		this.location = sourceLocation;
		this.Origin = origin;

		ArtifactGameModel pingArtifactLauncher = sourceDeadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
		if(pingArtifactLauncher != null)
		{
            // AOE is scaled by 0.1, so an AOE of 20 gives a maximum size of 2.0. Without a
            // launcher this stays 0, and the active fade then divides by zero.
            pingMaxSize = (float)pingArtifactLauncher.GetAOE() * 0.1f;
            // For example, a duration of 10 gives 3.5 + 1.0 * 2.5 = 6 seconds.
            persistTime = 3.5f + ((float)pingArtifactLauncher.GetDuration() * 0.1f) * 2.5f;
		}

        Initialise();
	}

    /// <summary>
    /// Shared across all pings. Entities stay in the set until RemoveScannedEntity is called.
    /// </summary>
    private static HashSet<GameEntity> scannedEntities = new HashSet<GameEntity>();
    public static bool IsScannedEntity(GameEntity entity)
    {
        return scannedEntities.Contains(entity);
    }
    public static void RemoveScannedEntity(GameEntity entity)
    {
        scannedEntities.Remove(entity);
    }

    public float CurrentPingSize
    {
        get 
        {
            return pingSize;
        }
    }

    /// <summary>
    /// Runs twice per ping, once from the base constructor and once from this constructor. The quad
    /// mesh and its vertices are fetched on the first run only.
    /// </summary>
    protected override void Initialise()
    {
	    if(passivePing)
	    {
		    pingMaterial = SpecialEffectsManager.GetMaterial("PingPassiveMaterial");
	    }
	    else
	    {
		    pingMaterial = SpecialEffectsManager.GetMaterial("PingMaterial");
	    }

	    // One static block is shared by all pings. It is cleared and refilled before every draw.
	    if(propertyBlock == null)
	    {
		    propertyBlock = new MaterialPropertyBlock();
	    }

	    // Store a reference to the mesh, so we don't need to call GetComponent<MeshFilter>().mesh
	    // every time we render.
	    if(quadMesh == null)
	    {
		    quadMesh = SpecialEffectsManager.GetQuadMesh();

		    // Also store the mesh's vertices, so we can scale it when moving it (below in the Update function)
		    // and we don't need to access an array set by the mesh filter.
		    quadMeshVerts = quadMesh.vertices;
	    }

	    // Reset the scale to default, in case another ping has already be this way.
	    MeshUtilities.ScaleMesh(ref quadMesh, quadMeshVerts, pingSize);
    }

    /// <summary>
    /// Frozen while time is paused, so neither growth nor fade advances then.
    /// </summary>
    protected override void RenderEffect(float deltaTime)
    {
        if(TimeManager.IsTimePaused)
        {
            return;
        }

	    // The exact zero test works because the active fade lerps to exactly 0 and the passive
	    // fade clamps at 0.
	    if(pingAlpha == 0.0f || !LocationGameEntity.IsLocationLoaded || MonoBehaviourBase.IsNullOrDestroyed(deadnaut))
	    {
		    Destroy();
		    return;
	    }

	    // The detection coroutine is started on the first unpaused render rather than in the
	    // constructor. It runs on the location, so it stops when the location does.
	    if(!detectStarted)
	    {
            detectStarted = true;
		    location.StartCoroutine(DoPingLogic());
	    }

        // Update scale of ping.

	    if(!passivePing)
	    {
		    // Fade alpha of ping.
		    pingAlpha = Mathf.Lerp(1.0f, 0.0f, pingSize / pingMaxSize);

		    pingSize += 1.0f * deltaTime;

		    // Update rotation of ping.
		    pingRotation += 512.0f * deltaTime;

	    }
	    else
	    {
		    // A passive ping follows the deadnaut. It fades in one second regardless of size.
		    this.Origin = deadnaut.transform.position;

		    pingSize += 1.0f * deltaTime;

		    // Fade alpha of passive ping.
		    pingAlpha = Math.Max(0.0f, pingAlpha - 1.0f * deltaTime);

            pingRotation = 0.0f;
	    }

	    // Set up our property block. This allows us to set material properties, such as the ping's alpha,
	    // without having to create (potentially hundreds of) new materials - and without changing the base object.
	    propertyBlock.Clear();
	    propertyBlock.AddFloat("_Alpha", pingAlpha);

	    Vector3 pingPosition = Origin;
	    // Drawn flat on the floor plane, whatever the origin's height.
	    pingPosition.y = 0.0f;

	    Graphics.DrawMesh(quadMesh, pingPosition, Quaternion.Euler(90.0f, pingRotation, 0.0f), pingMaterial, 0, CameraManager.Camera, 0, propertyBlock);
	
	    // Finally, scale all the vertices in the quad mesh - this time, in relation to the particle's life.
	    MeshUtilities.ScaleMesh(ref quadMesh, quadMeshVerts, pingSize);
    }

    protected override void CleanUp()
    {
	    // Release the quad mesh, so it can be used again.
	    SpecialEffectsManager.ReleaseQuadMesh(quadMesh);
    }

    /// <summary>
    /// Every 0.025 s, tests all entities against the current radius. Each entity that gets in range
    /// is handled once per ping.
    /// </summary>
    private IEnumerator DoPingLogic()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.025f);
        IEnumerable<GameEntity> entities = EntityManager.GetEntitiesOfType(typeof(GameEntity));
        HashSet<GameEntity> checkedEntities = new HashSet<GameEntity>();

        Point modelOrigin = location.WorldToModelPosition(this.Origin);
        LocationUserInterfaceObject locationUI = location.GetUserInterfaceObject<LocationUserInterfaceObject>();
        Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionProfile = deadnaut.GetDetectionThreshold();

        while(IsPlaying)
        {
            if(!LocationGameEntity.IsLocationLoaded)
            {
                yield break;
            }

            // The radius is half of pingSize, presumably because pingSize scales the full quad
            // width.
            float currentRange = CurrentPingSize * 0.5f;
            locationUI.AddTemporaryVisibilityPoint(modelOrigin, CurrentPingSize * 0.5f, 4.0f, true);

            foreach(GameEntity entity in entities)
            {
                if(MonoBehaviourBase.IsNullOrDestroyed(entity))
                {
                    continue;
                }

                // Entities already handled this ping are skipped so they are not revealed or
                // pulsed again.
                if(checkedEntities.Contains(entity))
                {
                    continue;
                }

                Vector3 entityPosition = entity.transform.position;
                PartitionGameEntity partition = entity as PartitionGameEntity;
                if(partition == null)
                {
                    // Non-room entities that are always visible, have visibility disabled, or are
                    // already visible need no reveal.
                    if(entity.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.AlwaysVisible ||
                        entity.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.Disabled)
                    {
                        continue;
                    }
                    if(entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible)
                    {
                        continue;
                    }
                }
                else if(partition.ExplorationState != PartitionGameEntity.ExplorationStates.Unexplored)
                {
                    continue;
                }

                bool inRange = false;
                if(partition == null)
                {
                    inRange = (Vector3.Distance(this.Origin, entityPosition) <= currentRange);
                }
                else
                {
                    // A room counts as in range when the ray from the origin toward its centre
                    // enters its bounds within the radius. When the origin is inside the bounds
                    // the distance is 0, so the room is revealed at once.
                    Bounds checkBounds = partition.renderer.bounds;
                    Ray ray = new Ray(this.Origin, (entityPosition - this.Origin).normalized);
                    float distance = 0.0f;
                    checkBounds.IntersectRay(ray, out distance);
                    inRange = (distance <= currentRange);
                }
                if(inRange)
                {
                    if(partition != null)
                    {
                        partition.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored, null, true, deadnaut);
                    }
                    else
                    {
                        bool canSee = true;
                        EnemyAgentGameEntity enemyAgent = entity as EnemyAgentGameEntity;
                        if(enemyAgent != null)
                        {
                            ScanForGameEntitiesActivity scanActivity = deadnaut.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
                            // The detection rate is divided by 0.002, so a rate of 0.001 gives a
                            // visibility of 0.5.
                            float visibility = (AgentGameEntity.GetDetectionRate(detectionProfile, enemyAgent) / 0.002f);
                            // An enemy the scan activity does not become aware of only gets a
                            // brief pulse. It is still marked scanned and checked, so this ping
                            // won't retry it.
                            if(!scanActivity.MakeAwareOfEntity(enemyAgent, visibility))
                            {
                                locationUI.PlayAgentBriefPulse(deadnaut, enemyAgent, visibility, 0.1f);
                                canSee = false;
                            }
                        }

                        if(canSee)
                        {
                            deadnaut.SeeGameEntity(entity, persistTime, GameEntity.SeenStates.Partial);
                        }
                        scannedEntities.Add(entity);
                    }
                    checkedEntities.Add(entity);
                }
            }

            yield return wfs;
        }
    }
}
