/*
 * Draws the map-hacking network: a preview line along the node path from the hack source to the
 * hovered or selected target, pooled lines with timer tags for hacks in progress, short lines from
 * each node to hackable entities in its room, and rotating firewall meshes. Static fields hold
 * state shared by every node, such as the line pool, active hacks and the current source, target
 * and path. Hover or selection sets the target and clears the path, a coroutine rebuilds and draws
 * it, and InitiateCurrentHack copies it into a pooled line.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Vectrosity;

public class NetworkNodeUserInterfaceObject : GameEntityUserInterfaceObject<NetworkNodeGameEntity> {
    /// <summary>
    /// Pool of prebuilt hack lines, filled with 32 on the first start and never grown, so
    /// InitiateCurrentHack refuses new hacks once it is empty.
    /// </summary>
    private static Stack<VectorLine> availableHackLines;
    /// <summary>
    /// Lines for hacks in progress, keyed by the hacked entity; the coroutine returns an entry to
    /// the pool once that entity's hack progress goes negative.
    /// </summary>
    private static Dictionary<GameEntity, VectorLine> activeHackLines;
    /// <summary>
    /// Tag IDs returned by TagViewControl for each hacked entity, kept so the same tag is redrawn
    /// every frame instead of a new one being made.
    /// </summary>
    private static Dictionary<GameEntity, int> hackLineTagIDs;

    /// <summary>
    /// Preview line shared by all nodes; its 64-point array also sets the starting size of every
    /// pooled line.
    /// </summary>
    private static VectorLine currentHackLine = null;
    /// <summary>
    /// Guards the single launch of UpdateHackLines; ClearAllNetworkNodeUIData resets it so the next
    /// start launches the coroutine again.
    /// </summary>
    private static bool isDrawingInitialised = false;
    private static NetworkNodeUserInterfaceObject currentNode = null;
    /// <summary>
    /// Target and source of the preview path; sourceNode is taken from the hack source's partition
    /// while MapHackingGameState is active and dropped when it is not.
    /// </summary>
    private static NodeGameEntity.Node<Point> targetNode = null;
    private static NodeGameEntity.Node<Point> sourceNode = null;
    private static GameEntity currentHackableEntity = null;
    /// <summary>
    /// Cached preview path; setting it to null makes the coroutine recompute it from sourceNode and
    /// targetNode on its next frame.
    /// </summary>
    private static NodeGameEntity.Node<Point>[] currentNodePath = null;
    /// <summary>
    /// Per-instance goal that a hackable's HackResistance eases toward in UpdateSubHackLines, at
    /// 0.45 per second.
    /// </summary>
    private Dictionary<IGameEntityHackable, float> resistanceTarget = new Dictionary<IGameEntityHackable, float>();
    /// <summary>
    /// Position from 0 to 1 of each running reset pulse along its sub line, started by
    /// StartResetPulse and shared by all nodes.
    /// </summary>
    private static Dictionary<IGameEntityHackable, float> resetHackPulses;

    private float startingCollisionSize;
    private SphereCollider cachedCollider;
    /// <summary>
    /// Lines from this node to each hackable in the same room, built once on the first update;
    /// hackablesToNodes maps each of those entities back to this node's entity.
    /// </summary>
    private Dictionary<GameEntity, VectorLine> subHackLines;
    private Dictionary<GameEntity, NetworkNodeGameEntity> hackablesToNodes;

    /// <summary>
    /// Shared assets are taken from the serialized fields of the first instance that starts; later
    /// instances' own values are ignored.
    /// </summary>
    private static Material sharedHackLineMaterial = null;
    private static Material sharedSubHackLineMaterial = null;
    private static Material sharedFirewallMaterial = null;
    private static Mesh sharedFirewallMesh = null;
    private static Mesh antiBodyMesh = null;
    private static Material antiBodyMaterial = null;
    private static Mesh scrambleMesh = null;
    private static Material scrambleMaterial = null;
    [SerializeField] private Material firewallMaterial = null;
    [SerializeField] private Mesh firewallMesh = null;
    [SerializeField] private Material hackLineMaterial = null;
    [SerializeField] private ParticleSystem hitParticleSystem = null;

    private bool isTagged = false;
    private bool nodeTypeChecked = false;
    private bool isVisible = false;
    private static bool reattachHackLines = false;
    /// <summary>
    /// Angle in degrees shared by every firewall mesh, advanced 64 degrees per second by the
    /// coroutine and wrapped to 0 past 360.
    /// </summary>
    private static float firewallRotation = 0;
    /// <summary>
    /// Single block reused by the sub-line and firewall drawing; each use clears it first.
    /// </summary>
    private static MaterialPropertyBlock propertyBlock = null;

	/// <summary>
	/// Connection nodes keep their renderer off; isVisible still turns on because the tag's
	/// visibility predicate reads it.
	/// </summary>
	public void MarkAsVisible () {
		if ( Entity.LinkedNode.NodeType != NodeGameEntity.Node<Point>.NodeTypes.Connection ) {
			Renderer.enabled = true;
		}
		isVisible = true;
	}

    /// <summary>
    /// The next update while MapHackingGameState is active looks the source node up again.
    /// </summary>
    public static void ClearSourceNode() {
        sourceNode = null;
    }

    /// <summary>
    /// Returns every active hack line to the pool, drops their tags and clears the selection;
    /// reattachHackLines and isDrawingInitialised make the next start reparent the pool and
    /// relaunch the coroutine.
    /// </summary>
    public static void ClearAllNetworkNodeUIData() {
        ClearCurrentHackableEntity();
        reattachHackLines = true;
        isDrawingInitialised = false;
        if (resetHackPulses != null) {
            resetHackPulses.Clear();
        }
        if (activeHackLines != null) {
            foreach (var keyVal in activeHackLines) {
                var entity = keyVal.Key;
                var line = keyVal.Value;
                line.active = false;
                availableHackLines.Push(line);
                hackLineTagIDs.Remove(entity);
            }
            activeHackLines.Clear();
            // Pooled lines are detached from the node anchor here and reparented to it by the next
            // start.
            foreach (var line in availableHackLines) {
                line.vectorObject.transform.parent = null;
            }
        }
    }

    protected override void OnGameEntityUserInterfaceObjectStart() {
        if ( sharedHackLineMaterial == null ) {
            sharedHackLineMaterial = hackLineMaterial;
        }
        if ( sharedFirewallMaterial == null ) {
            sharedFirewallMaterial = firewallMaterial;
        }
        if ( sharedFirewallMesh == null ) {
            sharedFirewallMesh = firewallMesh;
        }
        if ( resetHackPulses == null ) {
            resetHackPulses = new Dictionary<IGameEntityHackable, float>(32);
        }
        // The antibody marker is a copy of the watcher prefab's skinned mesh and material, scaled
        // to 0.2.
        if ( antiBodyMaterial == null || antiBodyMesh == null ) {
            var avatarPrefab = Resources.Load<GameObject>( "Prefabs/WatcherPrefab" );
            antiBodyMaterial = Instantiate( avatarPrefab.GetComponent<SkinnedMeshRenderer>().sharedMaterial );
            antiBodyMesh = Instantiate( avatarPrefab.GetComponent<SkinnedMeshRenderer>().sharedMesh );
            MeshUtilities.ScaleMesh( ref antiBodyMesh, null, 0.2f );
        }
        // The scramble marker is a cyan copy of the antibody material with a render queue one
        // lower, so it is queued before the antibody, drawn on a cube mesh scaled to 0.075.
        if ( scrambleMaterial == null || scrambleMesh == null ) {
            scrambleMaterial = Instantiate(antiBodyMaterial);
            scrambleMaterial.renderQueue = scrambleMaterial.renderQueue - 1;
            scrambleMaterial.color = UserInterfaceManager.Colours.Cyan;
            scrambleMesh = SpecialEffectsManager.GetCubeMesh();
            MeshUtilities.ScaleMesh( ref scrambleMesh, null, 0.075f );
        }
        // Sub lines use a copy of the hack line material set to white at 0.65 alpha;
        // UpdateSubHackLines reuses that alpha for every sub line colour.
        if ( sharedSubHackLineMaterial == null) {
            sharedSubHackLineMaterial = Instantiate( sharedHackLineMaterial );
            Color hackColor = Color.white;
            hackColor.a = 0.65f;
            sharedSubHackLineMaterial.color = hackColor;
        }
        // With the shared copies taken, the instance fields are cleared so only the statics are
        // used afterwards.
        hackLineMaterial = null;
        firewallMaterial = null;
        firewallMesh = null;


        // Created once for all nodes: 64 points, width 32, welded joins, drawn by the UI camera.
        if ( currentHackLine == null ) {
            currentHackLine = new VectorLine( "Current hack line", new Vector3[64], sharedHackLineMaterial, 32.0f, LineType.Continuous, Joins.Weld );
            currentHackLine.renderCamera = CameraManager.Camera;
            currentHackLine.continuousTexture = true;
            currentHackLine.AttachToVectorLineHolder();
        }
        if ( availableHackLines == null ) {
            int INITIALISATION_SIZE = 32;
            availableHackLines = new Stack<VectorLine>( INITIALISATION_SIZE );
            activeHackLines = new Dictionary<GameEntity, VectorLine>( INITIALISATION_SIZE );
            hackLineTagIDs = new Dictionary<GameEntity, int>( INITIALISATION_SIZE );
            var nodeAnchor = NodeGameEntity.GetNodeAnchor<NetworkNodeGameEntity>();
            for ( int i = 0; i < INITIALISATION_SIZE; ++i ) {
                // Each pooled line starts with as many points as the preview line and is inactive
                // and parented to the node anchor until a hack takes it.
                var line = new VectorLine( "Active hack line", new Vector3[currentHackLine.points3.Length], sharedHackLineMaterial, 32.0f, LineType.Continuous, Joins.Weld );
                line.renderCamera = CameraManager.Camera;
                line.continuousTexture = true;
                line.vectorObject.transform.parent = nodeAnchor.transform;
                line.active = false;
                availableHackLines.Push( line );
            }
        }
        if ( reattachHackLines ) {
            reattachHackLines = false;
            var nodeAnchor = NodeGameEntity.GetNodeAnchor<NetworkNodeGameEntity>();
            foreach ( var line in availableHackLines ) {
                line.vectorObject.transform.parent = nodeAnchor.transform;
            }
        }

        // The location's UI object hosts both the coroutine and the late-update callback, so they
        // outlive this node object.
        var locationUserInterfaceObject = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
        if ( !isDrawingInitialised ) {
            isDrawingInitialised = true;

            //Run on the location's MonoBehaviour instead of 'this', since this object gets deleted when quitting this state.
            locationUserInterfaceObject.StartCoroutine( UpdateHackLines() );
        }

        //Disable our collision so that we don't intefere with input for other objects that can overlap.
        cachedCollider = base.collider as SphereCollider;
        // The collider is turned back on by OnUserInterfaceObjectUpdate only while
        // MapHackingGameState is active.
        if ( cachedCollider != null ) {
            cachedCollider.enabled = false;
        }

        // A GUID plus a random number makes each instance's key distinct, so every node registers
        // its own UpdateSubHackLines.
        locationUserInterfaceObject.RegisterMethodForLateUpdate( "updateHackLines-" + Guid.NewGuid().ToString() + "-" + UnityEngine.Random.Range( 10000, 99999 ).ToString(), UpdateSubHackLines );
    }

    /// <summary>
    /// Late-update pass for this node's sub lines: colours and fills each line by hack state and
    /// resistance, draws scramble and antibody markers, and moves reset pulses that lower
    /// HackResistance and can reset the hack.
    /// </summary>
    private void UpdateSubHackLines() {
        // Nothing to do until the first update has built the sub lines.
        if ( subHackLines != null && subHackLines.Count > 0 ) {
            if ( propertyBlock == null ) {
                propertyBlock = new MaterialPropertyBlock();
            }

            Color lineColor = UserInterfaceManager.Colours.White;
            // Entities that no longer exist are collected here and their lines destroyed after the
            // loop, since the dictionary cannot change while it is enumerated.
            var deadHackProcesses = new PooledList<GameEntity>( 8 );
            bool graphVisibility = NodeGameEntity.GetNodeGraphVisibility<NetworkNodeGameEntity>();
            WatcherGameEntity watcher = EntityManager.GetSingleEntityOfType<WatcherGameEntity>();
            // Watcher power sets how much resistance a pulse removes when it reaches the hack
            // front.
            float watcherPower = watcher.WatcherPower;
            foreach ( var entity in subHackLines ) {
                var hackableEntity = entity.Key as IGameEntityHackable;
                if ( !EntityManager.DoesEntityExist( entity.Key ) || entity.Key.IsNullOrDestroyed() ) {
                    deadHackProcesses.Add( entity.Key );
                    if ( hackableEntity != null ) {
                        resetHackPulses.Remove( hackableEntity );
                    }
                } else {
                    var nodeEntity = hackablesToNodes[entity.Key];
                    var userInterface = nodeEntity.GetUserInterfaceObject();
                    // Lines of hidden nodes are skipped entirely, including their pulses.
                    if ( !userInterface.Renderer.enabled ) {
                        continue;
                    }
                    // Cyan while the entity is being hacked, white otherwise, both at the sub-line
                    // material's alpha.
                    if ( !NetworkNodeGameEntity.IsGameEntityBeingHacked( entity.Key ) ) {
                        lineColor = UserInterfaceManager.Colours.White;
                    } else {
                        lineColor = UserInterfaceManager.Colours.Cyan;
                    }
                    lineColor.a = sharedSubHackLineMaterial.color.a;

                    // The shader fill is 1 minus resistance; resistance 0.3 fills 0.7 of the line,
                    // and zero resistance fills it all.
                    float linePercentage = 1.0f;
                    if ( !hackableEntity.IsNullOrDestroyed() && hackableEntity.HackResistance > 0.0f ) {
                        linePercentage = 1.0f - hackableEntity.HackResistance;
                    }
					
					propertyBlock.Clear ();
					propertyBlock.AddColor( "_Color", lineColor );
					propertyBlock.AddFloat( "_Value", linePercentage );
                    entity.Value.vectorObject.renderer.SetPropertyBlock( propertyBlock );
                    entity.Value.Draw3D();

                    float currentPulse = 0.0f;
                    if ( !hackableEntity.IsNullOrDestroyed() && hackableEntity.HackResistance > 0.0f ) {
						float resistance = 0.0f;
						// Resistance eases toward its target at 0.45 per second: from 0.8 toward
						// 0.5 takes about 0.67 seconds. Reaching the target removes it, and
						// reaching 0 resets the hack.
						if (resistanceTarget.TryGetValue(hackableEntity, out resistance)) {
							hackableEntity.HackResistance = Mathf.MoveTowards( hackableEntity.HackResistance, resistance, 0.45f * TimeManager.DeltaTime );
							if (hackableEntity.HackResistance == resistance) {
								resistanceTarget.Remove(hackableEntity);
							}
							if (hackableEntity.HackResistance == 0.0f) {
								NetworkNodeGameEntity.DoHackResetOnEntity( hackableEntity );
							}
						}

                        // The scramble cube marks the hack front at 1 minus resistance along the
                        // line, drawn only while the node graph is visible.
                        var position = entity.Value.GetPoint3D01( 1.0f - hackableEntity.HackResistance );
                        if ( graphVisibility ) {
                            Graphics.DrawMesh(scrambleMesh, position, Quaternion.identity, scrambleMaterial, 0, CameraManager.Camera);
                        }
                    } 
                    // A pulse moves from 0 toward 1 at 0.4 per second but is capped at the hack
                    // front, so the antibody never passes the scramble cube.
                    if ( !hackableEntity.IsNullOrDestroyed() && resetHackPulses.TryGetValue( hackableEntity, out currentPulse) ) {
                        //Work out our limits for the pulse.
                        float maxHackPercentage = 1.0f - hackableEntity.HackResistance;
                        float targetPercentage = Mathf.Min( maxHackPercentage, currentPulse );

                        var position = entity.Value.GetPoint3D01( targetPercentage );
                        if ( graphVisibility ) {
                            Graphics.DrawMesh(antiBodyMesh, position, Quaternion.identity, antiBodyMaterial, 0, CameraManager.Camera);
                        }
                        if ( hackableEntity.HackResistance > 0.0f ) {
                            // Once the pulse is within 0.01 of the front, it ends and sets a new
                            // resistance target lowered by half the watcher power and floored at
                            // 0: resistance 0.6 with power 0.4 gives 0.4.
                            if ( targetPercentage >= maxHackPercentage || Mathf.Abs(targetPercentage - maxHackPercentage) <= 0.01f ) {
                                resetHackPulses.Remove(hackableEntity);
								resistanceTarget.Remove(hackableEntity);
								resistanceTarget.Add(hackableEntity, Mathf.Max( 0.0f, hackableEntity.HackResistance - (watcherPower*0.5f)));
                                continue;
                            }
                        }
                        // With no resistance the front is 1, so the pulse crosses the whole line
                        // and resets the hack when it arrives.
                        if ( targetPercentage == 1.0f ) {
                            resetHackPulses.Remove(hackableEntity);
                            hackableEntity.HackResistance = 0.0f;
                            NetworkNodeGameEntity.DoHackResetOnEntity( hackableEntity );
                        } else {
                            currentPulse = Mathf.MoveTowards( currentPulse, 1.0f, 0.4f * TimeManager.DeltaTime );
                            resetHackPulses[hackableEntity] = currentPulse;
                        }
                    }
                }
            }
            if ( deadHackProcesses.Count > 0 ) {
                foreach ( var entity in deadHackProcesses ) {
                    var hackLine = subHackLines[entity];
                    VectorLine.Destroy( ref hackLine );
                    subHackLines.Remove( entity );
                }
            }
            deadHackProcesses.Dispose();
        }
    }

    /// <summary>
    /// Runs every frame for as long as its host object lives: advances the firewall angle, updates
    /// fill and tags of active hack lines, and rebuilds and draws the preview path when selection
    /// state asks for it.
    /// </summary>
    private IEnumerator UpdateHackLines() { //This used to be in Update, but we've moved it into a coroutine and launced it on the location UI script. There was no need to have it in update.
        var propertyBlock = new MaterialPropertyBlock();
        while ( true ) {
            yield return null;
            // Nothing is drawn until the location has loaded.
            if ( !LocationGameEntity.IsLocationLoaded ) {
                continue;
            }
            NetworkNodeGameEntity network = EntityManager.GetSingleEntityOfType<NetworkNodeGameEntity>();
            firewallRotation += 64.0f * TimeManager.DeltaTime;
            if ( firewallRotation > 360.0f ) {
                firewallRotation = 0.0f;
            }
            if ( activeHackLines.Count > 0 ) {
                int hackLineCount = 0;
                var deathHackLines = new PooledList<GameEntity>(32);

                Color hackLineColour = UserInterfaceManager.Colours.Cyan;
                hackLineColour.a = 0.95f;
                Color hackBackgroundColour = Color.black;
                hackBackgroundColour.a = 0.95f;
                foreach ( var entity in activeHackLines.Keys ) {
                    var hackLine = activeHackLines[entity];
                    // A negative value means the hack has ended; its line is deactivated and
                    // returned to the pool after the loop.
                    float hackPercentage = NetworkNodeGameEntity.GetHackProgressForGameEntity(entity, true);
                    if ( hackPercentage < 0.0f ) {
                        deathHackLines.Add( entity );
                        hackLine.active = false;
                        continue;
                    }
                    // The clamped progress drives the shader fill of the line.
                    hackPercentage = Mathf.Clamp01( hackPercentage );

                    propertyBlock.Clear();
                    propertyBlock.AddFloat( "_Value", hackPercentage );
                    hackLine.vectorObject.GetComponent<MeshRenderer>().SetPropertyBlock( propertyBlock );

                    // -1 asks TagViewControl for a new tag; the returned ID is stored the first
                    // time, so later frames reuse it.
                    int tagID = -1;
                    bool hasTag = hackLineTagIDs.TryGetValue( entity, out tagID );
                    if ( !hasTag ) {
                        tagID = -1;
                    }
                    if ( hackLine.vectorObject.activeInHierarchy ) {
                        float hackTimeRemaining = Mathf.Max( 0.0f, NetworkNodeGameEntity.GetHackTimeRemaining(entity) );
                        float hackCounterCount = NetworkNodeGameEntity.GetHackChallengeTimeRemaining( entity );
                        string timeString = "0.0s / 0.0s";
                        // Shows remaining time and challenge time, or only remaining time when the
                        // challenge value is negative; 3.4 and 1.5 give "3.4s / 1.5s", and zero
                        // for both leaves "0.0s / 0.0s".
                        if ( hackTimeRemaining > 0.0f || hackCounterCount > 0.0f ) {
                            if ( hackCounterCount >= 0.0f ) {
                                timeString = string.Format( "{0:0.0}s / {1:0.0}s", hackTimeRemaining, hackCounterCount );
                            } else {
                                timeString = string.Format( "{0:0.0}s", hackTimeRemaining );
                            }
                        }
                        // The tag rides along the drawn part of the line at the hack fraction.
                        Vector3 hackPoint = hackLine.points3.Lerp( hackLine.maxDrawIndex + 1, hackPercentage );
                        if ( hackPercentage < 0.0f || hackPercentage == 1.0f || float.IsNaN( hackPercentage ) ) {
                            // At full progress with no time left, the tag sits on the end node,
                            // lifted to the network height plus 0.05.
                            if ( hackTimeRemaining == 0.0f ) {
                                //Move our Tag to the top of our node.  It gets weird if we don't.
                                hackPoint = NetworkNodeGameEntity.GetEndHackNodeForGameEntity( entity ).Position;
                                hackPoint.y = network.transform.position.y + 0.05f;
                            }
                        }
                        tagID = TagViewControl.DrawTagAtPositionThisFrame( hackPoint, timeString, tagID );
                        // The tag's position is also passed to NetworkNodeGameEntity as the hack's
                        // world position.
                        NetworkNodeGameEntity.UpdateWorldPositionForHackOnGameEntity( entity, hackPoint );

                        TagViewControl.SetPerFrameTagColour( tagID, hackBackgroundColour, hackLineColour );

                        if ( !hasTag ) {
                            hackLineTagIDs.Add( entity, tagID );
                        }
                    }
                    ++hackLineCount;
                }
                // Finished hacks are removed after enumeration; their lines are already inactive
                // when pushed back to the pool.
                hackLineCount = 0;
                while ( hackLineCount < deathHackLines.Count ) {
                    var entity = deathHackLines[hackLineCount];
                    var hackLine = activeHackLines[entity];
                    activeHackLines.Remove( entity );
                    availableHackLines.Push( hackLine );
                    hackLineTagIDs.Remove( entity );

                    ++hackLineCount;
                }
                deathHackLines.Dispose();
            }

            if ( !GameStateManager.IsGameStateActive<MapHackingGameState>() ) {
                // Outside the hacking state the preview collapses to zero length once and the
                // selection is cleared; drawEnd at 0 stops a redraw every frame.
                if ( currentHackLine.drawEnd != 0 ) {
                    currentHackLine.drawEnd = 0;
                    currentHackLine.DrawFixed3D( Vector3.up, UserInterfaceManager.GetUserInterfacePixelSize() );
                    ClearCurrentHackableEntity();
                }
                continue;
            } else if ( currentNode == null && currentHackableEntity == null ) {
                if ( currentHackLine.drawEnd != 0 ) {
                    currentHackLine.drawEnd = 0;
                    currentHackLine.DrawFixed3D( Vector3.up, UserInterfaceManager.GetUserInterfacePixelSize() );
                }
                continue;
            }

            if ( currentNodePath == null ) { //Only work out our path if we don't already have one.
                if ( sourceNode != null && targetNode != null ) {
                    // Source and target are the same node, so there is no path to draw.
                    if ( sourceNode == targetNode ) {
                        continue;
                    }
                    var nodes = new PooledList<NodeGameEntity.Node<Point>>( 64 );
                    // The source node is put first, followed by the nodes returned for the path to
                    // the target.
                    nodes.Add( sourceNode );
                    nodes.AddRange( NodeGameEntity.GetPathBetweenNodes<NetworkNodeGameEntity>( sourceNode, targetNode, null ) );
                
                    //Convert our nodes into a vector array that we can pass to Vectrosity.
                    currentNodePath = nodes.ToArray();

                    //Scoped vars for later.
                    bool isCustomHackLocation = false;
                    Vector3 customHackLocation = Vector3.zero;
                    var overriddenHackableEntity = currentHackableEntity as IGameEntityHackable;
                    // A hackable may override where the line ends; that position then replaces the
                    // last path point.
                    if ( overriddenHackableEntity != null && overriddenHackableEntity.UseHackPositionOverride ) {
                        customHackLocation = overriddenHackableEntity.HackPositionOverride;
                        isCustomHackLocation = true;
                    }

                    if ( currentNodePath.Length > 0 ) {
                        int LINE_POINT_COUNT = currentNodePath.Length;
                        // Every point is lifted to this node's height plus 0.05, so the line lies
                        // flat just above the nodes.
                        float YAxisOffset = transform.position.y + 0.05f;
                        for ( int i = 0; i < currentNodePath.Length; ++i ) {
                            //This makes the lines render always on top.
                            currentHackLine.points3[i] = currentNodePath[i].Position;
                            currentHackLine.points3[i].y = YAxisOffset; 
                        }

                        if ( isCustomHackLocation ) {
                            customHackLocation.y = YAxisOffset;
                            currentHackLine.points3[LINE_POINT_COUNT-1] = customHackLocation;
                        }

                        //Vectrosity: Our min and max indcies define what part of the vector is drawn (or bounding box, depending on what you set).
                        currentHackLine.minDrawIndex = 0;
                        currentHackLine.maxDrawIndex = LINE_POINT_COUNT - 1;
                        currentHackLine.drawStart = 0;
                        currentHackLine.drawEnd = LINE_POINT_COUNT - 1;
                    }
                    nodes.Dispose();
                }
            }

            if ( currentNodePath != null && currentNodePath.Length > 0 ) {
                //Vectrosity: This is what actually draws our line.
                currentHackLine.DrawFixed3D( Vector3.up, UserInterfaceManager.GetUserInterfacePixelSize() );
            }
        }
    }

    private string TagText() {
        if ( NetworkNodeGameEntity.IsGameEntityBeingHacked( Entity ) ) {
            return "In Progress...";
        }
        return "Firewall";
    }

    public void DoWeakenVisualEffect( int amount ) { //Function for triggering our particle.
        if ( hitParticleSystem != null ) {
            hitParticleSystem.Emit( amount );
        }
    }

    /// <summary>
    /// Selects a hackable as the preview target; hackEntity must be a GameEntity for the cast.
    /// Entities already being hacked are ignored, and the path is recomputed only when the entity
    /// changes.
    /// </summary>
    public static void SetCurrentHackableEntity( IGameEntityHackable hackEntity ) { //Called by other classes.
        GameEntity entity = (GameEntity)hackEntity;
        if ( NetworkNodeGameEntity.IsGameEntityBeingHacked( entity ) ) {
            return;
        }
        if ( currentHackableEntity != entity ) {
            currentNodePath = null;
        }
        currentHackableEntity = entity;
        targetNode = NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>( hackEntity.OccupiedPartition );
    }

    /// <summary>
    /// Starts a pulse at 0 for the entity; a pulse that is already running is left alone, and the
    /// call does nothing before the first start has made the dictionary.
    /// </summary>
    public static void StartResetPulse( IGameEntityHackable hackEntity) {
        if ( !hackEntity.IsNullOrDestroyed() &&  resetHackPulses != null && !resetHackPulses.ContainsKey( hackEntity) ) {
            resetHackPulses.Add( hackEntity, 0.0f );
        }
    }

    /// <summary>
    /// sourceNode is kept, so the next selection paths from the same source.
    /// </summary>
    public static void ClearCurrentHackableEntity() {
        currentHackableEntity = null;
        targetNode = null;
        currentNode = null;
        currentNodePath = null;
    }

    /// <summary>
    /// Commits the previewed hack: a null targetEntity commits whatever is selected, otherwise it
    /// must match the selection. Checks run before the deadnaut's power is spent, and the preview
    /// is copied into a pooled line only after the hack is registered.
    /// </summary>
    public static void InitiateCurrentHack( GameEntity targetEntity ) {

        if ( targetEntity != null && targetEntity != currentHackableEntity ) {
            return;
        }

        if ( currentHackableEntity != null && sourceNode != null && targetNode != null ) {

            if ( NetworkNodeGameEntity.IsGameEntityBeingHacked( currentHackableEntity ) ) {
                return;
            }

            //Extra safety check since we're doing Vectrosity Pushes.
            if ( availableHackLines.Count == 0 ) {
                Debug.LogError( "Ran out of vector lines for hacks!" );
                return;
            }
            
            //We need to use our deadnaut's hack power before we finalize hacking.
            DeadnautAgentGameEntity hackingDeadnaut = MapHackingGameState.HackingDeadnaut;
            if ( hackingDeadnaut.IsNullOrDestroyed() ) {
                return;
            }
            // A hack needs an active item for the HACK action and enough power; without power, the
            // no-power sound plays and nothing is committed.
            var item = hackingDeadnaut.GetActiveItemUsedForAction( ActionManager.ACTIONS.HACK ); 
            if ( item == null ) {
                return;
            }
            if ( !hackingDeadnaut.TryAndUseActivePower() ) {
                //Sound: Play our no power sound.
                SoundEmitter soundEmitter = hackingDeadnaut.GetComponent<SoundEmitter>();
                if ( soundEmitter.CanPlaySound( "NoPower" ) ) {
                    soundEmitter.PlaySound( "NoPower", 0f, 0.5f, CameraManager.Camera.transform, false );
                }
                return;
            }


            // The hack is registered with a distance computed from the first drawEnd + 1 preview
            // points.
            NetworkNodeGameEntity.AddHack( targetNode, currentHackableEntity, currentHackLine.points3.Distance( currentHackLine.drawEnd + 1 ) );

            var line = availableHackLines.Pop();
            // The pooled line is resized to the preview's point count and gets copies of its
            // points and draw limits.
            line.Resize( currentHackLine.maxDrawIndex + 1 );
            for ( int i = 0; i < currentHackLine.maxDrawIndex + 1; ++i ) {
                line.points3[i] = currentHackLine.points3[i];
            }
            line.drawEnd = currentHackLine.drawEnd;
            line.maxDrawIndex = currentHackLine.maxDrawIndex;
            
            //Re-enable for our broken vectors.
            line.active = true;

            MaterialPropertyBlock propertyBlockVsLine = new MaterialPropertyBlock();
            // The fill starts at 0; the coroutine raises it with hack progress from the next
            // frame.
            propertyBlockVsLine.AddFloat( "_Value", 0 );
            line.vectorObject.GetComponent<MeshRenderer>().SetPropertyBlock( propertyBlockVsLine );

            activeHackLines.Add( currentHackableEntity, line );

            line.DrawFixed3D( Vector3.up, UserInterfaceManager.GetUserInterfacePixelSize() );

            //Clear Data
            ClearCurrentHackableEntity();
        }
    }

    protected override void OnUserInterfaceObjectUpdate() {
        // Tagged once; the tag is offered only in MapHackingGameState and only after
        // MarkAsVisible.
        if ( !isTagged ) {
            isTagged = true;
            TagViewControl.TagGameObject( gameObject, 
                                          TagText,
                                          Vector3.zero,
                                          OnTagClick, 
                                          OnTagMouseOver,
                                          OnTagMouseExit, 
                                          new Type[] { typeof( MapHackingGameState ) }, 
                                          () => { return isVisible; } );
        }
        if ( !nodeTypeChecked ) {
            nodeTypeChecked = true;
            if ( Entity.LinkedNode != null && Entity.LinkedNode.NodeType == NodeGameEntity.Node<Point>.NodeTypes.Connection ) {
                renderer.enabled = false;
            }
        }

        // Built once per node: one line for each non-network entity that is hackable, or is an
        // artifact named Console, and is interactable if it can be, provided it is in this node's
        // accessible partition.
        if (subHackLines == null) {
            subHackLines = new Dictionary<GameEntity, VectorLine>();
            hackablesToNodes = new Dictionary<GameEntity, NetworkNodeGameEntity>();
            var hackables = EntityManager.GetEntitiesOfType<GameEntity>();
            foreach ( var gameEntity in hackables ) {
                if ( gameEntity is NetworkNodeGameEntity ) continue;
                var interact = gameEntity as IGameEntityInteractable;
                if ( interact != null && !interact.IsInteractable ) continue;
                var hackable = gameEntity as IGameEntityHackable;
                var artifact = gameEntity.GetGameModel<ArtifactGameModel>();
                if ( hackable != null || artifact != null && artifact.name == "Console" ) {
                    PartitionGameEntity hackLocationPartition = null;
                    if ( hackable != null ) {
                        hackLocationPartition = hackable.OccupiedPartition;
                    } else {
                        hackLocationPartition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition( gameEntity.transform.position );
                    }
                    // The node's partition comes from its linked node's key; when there is none
                    // and the entity is not in a corridor, the entity's partition is used as the
                    // node's.
                    PartitionGameEntity networkNodePartition = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition( Entity.LinkedNode.Key );
                    if ( networkNodePartition == null && !hackLocationPartition.IsCorridor ) {
                        networkNodePartition = hackLocationPartition;
                    }
                    //Are we in the same room?
                    if ( hackLocationPartition == networkNodePartition && hackLocationPartition.IsAccessible) {
                        //Generate our start and end points for our vector line.
                        Vector3 vStart = transform.position; //This is just our node itself.
                        Vector3 vEnd = gameEntity.transform.position; //This is the position of the gameEntity in worldspace
                        if ( interact != null ) {
                            vEnd += interact.InteractorWorldOrigin; //This gives us interaction origin position in worldspace.
                        }
                        // Five points: the node, a point 0.15 below it, then a horizontal L-turn
                        // to the entity. From (0,0) to (3,1) in x and z, the longer x run comes
                        // first, to (3,0), then z to (3,1). If the ends share an x or z, the route
                        // is straight and the last two points match.
                        var points = new Vector3[5];
                        points[0] = vStart;
                        points[1] = vStart + (Vector3.down * 0.15f); //Move our line below the node so it looks like it comes from the node.
                        points[2] = new Vector3( vEnd.x, points[1].y, vEnd.z );
                        if ( vStart.x != vEnd.x && vStart.z != vEnd.z ) {
                            points[3] = points[2];
                            Vector3 temp = new Vector3(Mathf.Abs(vStart.x - vEnd.x), 0, Mathf.Abs( vStart.z - vEnd.z));
                            if ( temp.x < temp.z ) {
                                points[2].x = vStart.x;
                            } else {
                                points[2].z = vStart.z;
                            }
                        } else {
                            points[3] = vEnd;
                        }
                        points[4] = vEnd;
                        var line = new VectorLine( "Sub hack line: " + gameEntity.name, points, sharedSubHackLineMaterial, 5.0f, LineType.Continuous, Joins.Fill );
                        line.renderCamera = CameraManager.Camera;
                        line.continuousTexture = true;
                        line.vectorObject.transform.parent = NodeGameEntity.GetNodeAnchor<NetworkNodeGameEntity>().transform;
                        subHackLines.Add( gameEntity, line );
                        hackablesToNodes.Add( gameEntity, Entity );
                    }
                }
            } 
        }

        // sourceNode is static, so the first node to update in the hacking state sets it for all,
        // and it is cleared once the state ends.
        if ( sourceNode == null && GameStateManager.IsGameStateActive<MapHackingGameState>() ) {
            var hackSourceLocation = MapHackingGameState.HackSource.OccupiedPartition;
            sourceNode = NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>( hackSourceLocation );
        } else if ( sourceNode != null && !GameStateManager.IsGameStateActive<MapHackingGameState>() ) {
            sourceNode = null;
        }

        if ( Entity.LinkedNode == sourceNode ) { 
            TagViewControl.SetTagOnGameObjectVisibility( gameObject, true );
        } else {
            TagViewControl.SetTagOnGameObjectVisibility( gameObject, false );
        }
        // Firewalled nodes draw the shared mesh just above themselves at the shared angle, with
        // alpha lerped from 0.1 to 1 by FirewallDuration: 0.5 gives 0.55.
        if ( Entity.IsFirewalled ) {
            TagViewControl.SetTagOnGameObjectVisibility( gameObject, true );
            Quaternion rotation = Quaternion.Euler( 0.0f, firewallRotation, 0.0f );
            Vector3 position = transform.position + (Vector3.up * 0.05f);

            if ( propertyBlock == null ) {
                propertyBlock = new MaterialPropertyBlock();
            }
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", Mathf.Lerp(0.1f, 1.0f, Entity.FirewallDuration));
            Graphics.DrawMesh( sharedFirewallMesh, position, rotation, sharedFirewallMaterial, 0, CameraManager.Camera, 0, propertyBlock );
        } else {
            TagViewControl.SetTagOnGameObjectVisibility( gameObject, false );
        }
        // The collider follows the hacking state, on while it is active and off otherwise.
        if ( cachedCollider != null ) {
            //Since we probably only have one other thing this should be possibly interactive...
            if ( !cachedCollider.enabled && GameStateManager.IsGameStateActive<MapHackingGameState>() ) {
                cachedCollider.enabled = true;
            } else if ( cachedCollider.enabled && !GameStateManager.IsGameStateActive<MapHackingGameState>() ) {
                cachedCollider.enabled = false;
            }
        }
    }

    /// <summary>
    /// Clicking a node's tag commits the hack on that node while hacking; returning null offers no
    /// options.
    /// </summary>
    string[] OnTagClick( TagViewControl tag, GameObject go, string option ) {
        if ( GameStateManager.IsGameStateActive<MapHackingGameState>() ) {
            InitiateCurrentHack( Entity );
        }
        return null;
    }

    /// <summary>
    /// Hovering a node that is not already being hacked makes it the target and marks this object
    /// as the current node.
    /// </summary>
    private void OnTagMouseOver() {
        var gameEntity = Entity;
        if ( NetworkNodeGameEntity.IsGameEntityBeingHacked( gameEntity ) ) {
            return;
        }

        if ( currentHackableEntity != gameEntity ) {
            currentNodePath = null;
        }
        currentNode = this;
        targetNode = gameEntity.LinkedNode;
        currentHackableEntity = gameEntity;
    }

    /// <summary>
    /// Leaving the tag clears the selection, so the coroutine collapses the preview.
    /// </summary>
    private void OnTagMouseExit() {
        targetNode = null;
        currentNode = null;
        currentNodePath = null;
        currentHackableEntity = null;
    }
}
