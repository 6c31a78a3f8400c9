using UnityEngine;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Vectrosity;

public class LocationUserInterfaceObject : GameEntityUserInterfaceObject<LocationGameEntity> {

    #region Testing
    /// <summary>
    /// Holds the meshes generated for the location hull before they are combined.
    /// </summary>
    List<Mesh> meshDebug = new List<Mesh>();
    /// <summary>
    /// Keeps track of ship points that have been seen by Deadnauts.
    /// </summary>
    private List<Point> discoveredShipPoints = new List<Point>();
    [UnityEngine.SerializeField]
    private int lineOfSightRays = 128;
    /// <summary>
    /// Points drawn as gizmos to inspect a Deadnaut's line of sight.
    /// </summary>
    private List<Point> selectedDeadnautLOS = new List<Point>();
    /// <summary>
    /// Used to store all locations that deadnauts can view.
    /// </summary>
    private HashSet<Point> deadnautVisibilityPoints = new HashSet<Point>();
    /// <summary>
    /// Keeps track of temporary line of sights in a dictionary coupled with a duration. Useful for simulating short-lived visibility properties by entities.
    /// </summary>
    private Dictionary<Point, float> temporaryVisibilityPoints = new Dictionary<Point, float>(8);
    private Dictionary<Point, float> temporaryVisibilityPointsRange = new Dictionary<Point, float>(8);
    /// <summary>
    /// Used to store temporary visibility points and determine whether to ignore collision checking during line of sight calculations.
    /// </summary>
    private Dictionary<Point, bool> temporaryVisibilityPointIgnoreCollision = new Dictionary<Point, bool>(8);
    #endregion

    #region Exterior hull
    [SerializeField]
    private Material locationOutlineMaterial;
    /// <summary>
    /// A simple two-triangle quad.
    /// </summary>
    [SerializeField]
    private Mesh baseExteriorMesh;
    /// <summary>
    /// A reference to the outside of the location mesh exterior.
    /// </summary>
    [SerializeField]
    private Material exteriorMaterial;
    /// <summary>
    /// The final mesh of the whole location exterior.
    /// </summary>
    [SerializeField]
    private Mesh finalExteriorMesh;
    /// <summary>
    /// Z-axis occlusion material.
    /// </summary>
    [SerializeField]
    private Material partitionMaterial;
    private const float minXrayRadius = 0.33f;
    private const float maxXrayRadius = 0.38f;
    /// <summary>
    /// Radius runs from widest at zoom level 0 to narrowest at level 2: 0.38, 0.355, 0.33.
    /// </summary>
    private float[] zoomXrayRadius = {
        minXrayRadius + (maxXrayRadius - minXrayRadius),
        minXrayRadius + (maxXrayRadius - minXrayRadius) / 2f,
        minXrayRadius
    };

    private const float minXrayRadiusFalloff = 0.25f;
    private const float maxXrayRadiusFalloff = 0.35f;
    /// <summary>
    /// Falloff also narrows with zoom: 0.35, 0.30, 0.25.
    /// </summary>
    private float[] zoomXrayRadiusFalloff = {
        maxXrayRadiusFalloff,
        maxXrayRadiusFalloff - ((maxXrayRadiusFalloff - minXrayRadiusFalloff) / 2f),
        minXrayRadiusFalloff
    };

    private float[] zoomXrayMinAlpha = {
        0.05f,
        0.05f,
        0.05f
    };

    /// <summary>
    /// A location hull snapshot texture rendered from the top-down perspective.
    /// </summary>
    private Texture2D hullSnapshotTextureTop;
    /// <summary>
    /// A location hull snapshot texture rendered from the side perspective.
    /// </summary>
    private Texture2D hullSnapshotTextureSide;
    private GameObject hullSnapshotCamera;
    private bool generatingSnapshot;
    /// <summary>
    /// Whether the hull is fading out in an explosion.
    /// </summary>
    private bool explodeHull;
    /// <summary>
    /// Property block used when drawing the hull.
    /// </summary>
    private MaterialPropertyBlock materialBlock;
    /// <summary>
    /// Used to store the rendering of the hull snapshot for all locations into memory.
    /// </summary>
    private static Dictionary<LocationGameModel, Texture2D> locationHullShots = new Dictionary<LocationGameModel, Texture2D>();
    
    /// <summary>
    /// Returns the generated hull snapshot for a specific <see cref="LocationGameModel"/>.
    /// </summary>
    /// <param name="locationModel">The location to get the snapshot from.</param>
    /// <returns>A snapshot of the hull of a location.</returns>
    public static Texture2D GetLocationHullSnapshot(LocationGameModel locationModel) {
        Texture2D value;
        locationHullShots.TryGetValue(locationModel, out value);

        return value;
    }

    /// <summary>
    /// Loads all the location hull snapshots stored in the domain.
    /// </summary>
    public static void LoadLocationHullSnapshotsFromDomain() {
        // Clear existing snapshots
        ClearLocationHullSnapshots();

        // Snapshots are stored under keys numbered by mission index, so the campaign's mission
        // order must match the one used when saving.
        for(int i = 0; i < DomainGameEntity.CurrentDomain.CurrentCampaign.Missions.Count; i++) {
            string snapshot = DomainGameEntity.GetGameStateData("locationSnapshot" + i);
            if(snapshot != null) {
                LocationGameModel loc = DomainGameEntity.CurrentDomain.CurrentCampaign.Missions[i].Location;
                byte[] bytes = Convert.FromBase64String(snapshot);

                // The size is a placeholder; loading the image resizes the texture to the stored
                // PNG.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);

                // Add throws on a duplicate key, which is why the table is cleared first.
                locationHullShots.Add(loc, tex);

                snapshot = null;
            }
        }
    }

    /// <summary>
    /// Clears the snapshots from memory and removes entries for any existing location snapshots.
    /// </summary>
    public static void ClearLocationHullSnapshots() {
        // Textures are destroyed before the dictionary is emptied, since Unity objects are not
        // freed just by dropping the reference.
        locationHullShots.ForEach(x=> {
            GameObject.Destroy(x.Value);
        });
        locationHullShots.Clear();
    }

    /// <summary>
    /// Gets the <see cref="HullSnapshotTextureTop"/> variable.
    /// </summary>
    public Texture2D HullSnapshotTextureTop {
        get {
            return hullSnapshotTextureTop;
        }
    }

    /// <summary>
    /// Gets the <see cref="HullSnapshotTextureSide"/> variable.
    /// </summary>
    public Texture2D HullSnapshotTextureSide {
        get {
            return hullSnapshotTextureSide;
        }
    }

    /// <summary>
    /// A game object which simply contains the location outline.
    /// </summary>
    private GameObject locationOutlineHolder = null;
    #endregion

    #region Fog of war
    [SerializeField]
    private Texture2D fogOfWarTexture;
    [SerializeField]
    private Material fogOfWarMaterial;
    [SerializeField]
    private Mesh fogOfWarMesh;

    /// <summary>
    /// Generic flag to disable this feature.
    /// </summary>
    private bool fogOfWarCancelRequested = false;
    /// <summary>
    /// Holds the fog of war rendering.
    /// </summary>
    private GameObject fogOfWarGameObject = null;
    /// <summary>
    /// How opaque the fog of war should be.
    /// </summary>
    private static float fogOfWarAlpha = 1f;
    /// <summary>
    /// The colors of all the map pixels.
    /// </summary>
    private Color32[] colourArray;

    /// <summary>
    /// Gets the opacity of the fog of war.
    /// </summary>
    public static float FogOfWarAlpha {
        get {
            return fogOfWarAlpha;
        }
    }

    /// <summary>
    /// Sets the opacity of the fog of war.
    /// </summary>
    public static void SetFogOfWarOpacity(float value) {
        fogOfWarAlpha = Mathf.Clamp(value, 0f, 1f);
    }

    /// <summary>
    /// Updates the <see cref="discoveredShipPoints"/> with any new elements when a partition has been discovered.
    /// </summary>
    /// <param name="partition">The <see cref="PartitionGameEntity"/> to update from.</param>
    public void UpdateDiscoveredShipPoints(PartitionGameEntity partition) {
        discoveredShipPoints.AddRange(Entity.GetAllCellsInPartition(partition));
    }

    /// <summary>
    /// Disables the current fog of war for the location.
    /// </summary>
    public void DisableLocationFogOfWar() {
        // Both fog coroutines check this flag every pass and stop on the next frame they see it.
        fogOfWarCancelRequested = true;

        GameObject.Destroy(fogOfWarTexture);
        if(fogOfWarGameObject != null) {
            fogOfWarGameObject.SetActive(false);
            GameObject.Destroy(fogOfWarGameObject);
        }
    }

    /// <summary>
    /// Creates a fog of war over the ship wherever Deadnauts haven't scanned the map.
    /// </summary>
    /// <param name="mapWidth">The width of the map.</param>
    /// <param name="mapHeight">The height of the map.</param>
    public void CreateLocationFogOfWar(int mapWidth, int mapHeight) {
        fogOfWarCancelRequested = false;

        // A fully transparent fog would hide the new fog entirely, so opacity is reset to opaque
        // when fog is created.
        if(LocationUserInterfaceObject.FogOfWarAlpha == 0f) {
            fogOfWarAlpha = 1f;
        }

        fogOfWarTexture = new Texture2D(mapWidth, mapHeight, TextureFormat.RGBA32, false);
        fogOfWarTexture.filterMode = FilterMode.Trilinear;
        fogOfWarTexture.anisoLevel = 9;
        fogOfWarTexture.wrapMode = TextureWrapMode.Clamp;

        colourArray = null;

        // The first refresh, with no visible points, fills the buffer before either coroutine
        // runs.
        RefreshFogOfWarTexture(new List<Point>());

        StartCoroutine(UpdateFogOfWar());
        StartCoroutine(RenderFogOfWar());
    }

    public void RefreshFogOfWarTexture(List<Point> points) {
        if(fogOfWarTexture == null) {
            return;
        }

        // The colour buffer is kept between refreshes, so a pixel never repainted keeps its last
        // value; cells seen earlier but no longer in sight stay clear until rewritten.
        if(colourArray == null) {
            colourArray = new Color32[fogOfWarTexture.width * fogOfWarTexture.height];
        }

        Color32 clearColour = Color.clear;
        Color32 blackColour = Color.black;
        blackColour.a = 128;

        // Discovered cells are painted half-transparent black first, then the currently visible
        // cells are cleared over them, so the current sight always wins over old discovery.
        for(int i = 0; i < discoveredShipPoints.Count; i++) {
            Point point = discoveredShipPoints[i];
            int x = point.X;
            // Texture rows run bottom-up while model Y runs top-down, so Y is flipped: with height
            // 64 and width 64, point (3, 0) lands at index 3 + 63 * 64 = 4035.
            int y = (fogOfWarTexture.height - 1 - point.Y) * fogOfWarTexture.width;

            // Discovered points are not bounds-checked here, so a point outside the texture raises
            // an index exception or writes the wrong row.
            colourArray[x + y] = blackColour;
        }

        for(int i = 0; i < points.Count; i++) {
            Point point = points[i];
            int x = point.X;
            int y = (fogOfWarTexture.height - 1 - point.Y) * fogOfWarTexture.width;

            colourArray[x + y] = clearColour;
        }

        fogOfWarTexture.SetPixels32(colourArray);
        fogOfWarTexture.Apply();
    }

    public bool IsPointShrouded(Point point) {
        return !deadnautVisibilityPoints.Contains(point);
    }

    /// <summary>
    /// Sets a visibility point that is only kept for a short period of time.
    /// </summary>
    public void AddTemporaryVisibilityPoint(Point point, float range, float duration, bool ignoreCollision) {
        float inTime = TimeManager.Time + duration;

        // Remove before Add so a repeated point replaces its old time, range and collision flag
        // instead of throwing on a duplicate key.
        temporaryVisibilityPoints.Remove(point);
        temporaryVisibilityPoints.Add(point, inTime);

        temporaryVisibilityPointsRange.Remove(point);
        temporaryVisibilityPointsRange.Add(point, range);

        temporaryVisibilityPointIgnoreCollision.Remove(point);
        temporaryVisibilityPointIgnoreCollision.Add(point, ignoreCollision);
    }

    public void AdjustTemporaryVisibilityPointRange(Point point, float range) {
        // The range is changed only for a point that still has a pending expiry time.
        if(temporaryVisibilityPoints.ContainsKey(point)) {
            temporaryVisibilityPointsRange[point] = range;
        }
    }

    #region Visibility tracking
    /// <summary>
    /// Calculates the <see cref="deadnautVisibilityPoints">Deadnaut line of sight points</see>.
    /// </summary>
    private IEnumerator UpdateFogOfWar() {
        WaitForSeconds wfs = new WaitForSeconds(0.2f);

        DeadnautAgentGameEntity[] deadnauts = new DeadnautAgentGameEntity[0];
        // Waiting for deadnauts to be made
        while(deadnauts.Length == 0) {
            // The deadnaut array is taken once, when the first ones exist; any created later never
            // feed the fog.
            deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToArray();
            yield return wfs;
        }

        List<Point> visiblePoints = new List<Point>(256);
        List<Point> losPoints = new List<Point>(64);
        bool[,] visibilityGrid = new bool[fogOfWarTexture.width, fogOfWarTexture.height];

        List<Point> positionsToProcess = new List<Point>(16);
        List<float> positionRanges = new List<float>(16);
        List<bool> positionIgnoreCollision = new List<bool>(16);
        while(true) {
            if(fogOfWarCancelRequested) {
                yield break;
            }

            // Yield is in at the bottom
            LocationGameEntity location = LocationGameEntity.CurrentLocation;

            // Clear
            visiblePoints.Clear();
            deadnautVisibilityPoints.Clear();
            positionsToProcess.Clear();
            positionRanges.Clear();
            positionIgnoreCollision.Clear();
            // The grid is reset each pass, so visibility only reflects the latest sweep; nothing
            // seen earlier carries over.
            Array.Clear(visibilityGrid, 0, visibilityGrid.Length);
            
            // Begin caching
            location.EnableCachedVisibilityChecks();

            // Alive deadnauts
            for(int i = 0; i < deadnauts.Length; i++) {
                DeadnautAgentGameEntity deadnaut = deadnauts[i];
                if(deadnaut.IsDead) {
                    continue;
                }

                positionsToProcess.Add(deadnaut.ModelPosition);
                // Sight range is shortened by the minimum x-ray falloff, so the revealed circle
                // stays inside the hull's x-ray fade.
                positionRanges.Add(deadnaut.GetVisualRange() - minXrayRadiusFalloff);
                positionIgnoreCollision.Add(false);
            }

            // Temporary
            PooledList<Point> tempPoints = new PooledList<Point>(temporaryVisibilityPoints.Keys);
            for(int i = 0; i < tempPoints.Count; i++) {
                Point point = tempPoints[i];
                float time = temporaryVisibilityPoints[point];
                // An expired temporary point is dropped from the time table only; its range and
                // collision entries stay until the same point is added again.
                if(TimeManager.Time >= time) {
                    temporaryVisibilityPoints.Remove(point);
                    continue;
                }

                positionsToProcess.Add(point);
                positionRanges.Add(temporaryVisibilityPointsRange[point]);
                positionIgnoreCollision.Add(temporaryVisibilityPointIgnoreCollision[point]);
            }
            tempPoints.Dispose();

            // Get viewable points for all positions
            for(int i = 0; i < positionsToProcess.Count; i++) {
                Point modelPosition = positionsToProcess[i];
                Vector3 worldPosition = location.ModelToWorldPosition(modelPosition);

                // Raycast in all directions
                float increment = 1f / lineOfSightRays;
                float distance = positionRanges[i];
                for(int r = 0; r < lineOfSightRays; r++) {
                    float rotation = 360f * (r * increment);

                    Vector3 multiplyPoint = worldPosition;
                    // A world position of exactly zero cannot be normalized, so a tiny offset
                    // stands in to give the ray a direction to rotate.
                    if(worldPosition == Vector3.zero) {
                        multiplyPoint = new Vector3(0.001f, 0f, 0.001f);
                    }
                    // Each ray direction comes from rotating the source's own world position about
                    // the up axis, so the fan of rays is anchored to that position's angle rather
                    // than to world X.
                    Vector3 raycastPoint = (Quaternion.AngleAxis(rotation, Vector3.up) * multiplyPoint).normalized;
                    raycastPoint.y = 0f;

                    bool exists = false;
                    Point finalPosition = location.WorldToModelPosition(worldPosition + raycastPoint * distance, out exists, true);

                    bool ignoreCollision = positionIgnoreCollision[i];
                    location.Raycast(losPoints, modelPosition, finalPosition, ignoreCollision);
                    for(int p = 0; p < losPoints.Count; p++) {
                        Point point = losPoints[p];
                        // Make sure point is inside map
                        if(point.X >= 0 && point.X < fogOfWarTexture.width && point.Y >= 0 && point.Y < fogOfWarTexture.height) {
                            visibilityGrid[point.X, point.Y] = true;
                        }
                    }
                    // The same list is reused for every ray, so it must be emptied after each one.
                    losPoints.Clear();
                }
            }

            // Commit changes
            location.DisableCachedVisibilityChecks();
            for(int x = 0; x <= visibilityGrid.GetUpperBound(0); x++) {
                for(int y = 0; y <= visibilityGrid.GetUpperBound(1); y++) {
                    if(visibilityGrid[x, y]) {
                        Point point = new Point(x, y);
                        visiblePoints.Add(point);
                        deadnautVisibilityPoints.Add(point);
                    }
                }
            }
            RefreshFogOfWarTexture(visiblePoints);
            
            yield return wfs;
        }
    }
    #endregion

    public void ExplodeHull() {
        explodeHull = true;
    }

    /// <summary>
    /// Renders the fog of war.
    /// </summary>
    private IEnumerator RenderFogOfWar() {
        Mesh mesh = null;

        // Create Fog of War rendering
        fogOfWarGameObject = new GameObject("Fog of war overlay");
        // Needs the outline holder to exist, so the outline must be created before fog of war
        // starts.
        Vector3 position = locationOutlineHolder.transform.position;
        // Height sits just above the floor so the overlay draws over the map.
        position.y = 0.125f;
        fogOfWarGameObject.transform.position = position;
        fogOfWarGameObject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        MeshFilter mf = fogOfWarGameObject.AddComponent<MeshFilter>();
        MeshRenderer mr = fogOfWarGameObject.AddComponent<MeshRenderer>();
        mr.sharedMaterial = fogOfWarMaterial;

        while(true) {
            if(fogOfWarCancelRequested) {
                yield break;
            }

            if(fogOfWarTexture == null) {
                yield return null;
                continue;
            }

            if(mesh == null) {
                // Create clone of the mesh
                mesh = Instantiate(fogOfWarMesh);

                // Scale it relative to the width and height of the texture
                float xScale = fogOfWarTexture.width * LocationGameEntity.GetWorldGridIncrement();
                // The quad is scaled to one grid increment per texel, so the overlay matches the
                // map size cell for cell.
                float yScale = fogOfWarTexture.height * LocationGameEntity.GetWorldGridIncrement();
                MeshUtilities.ScaleMesh(ref mesh, null, new Vector3(xScale, yScale, 1f));

                mf.sharedMesh = mesh;
            }

            // Set on the shared material every frame, so every renderer using this material shows
            // the same fog state.
            fogOfWarMaterial.SetFloat("_Alpha", fogOfWarAlpha);
            fogOfWarMaterial.SetTexture("_MainTex", fogOfWarTexture);
            yield return null;
        }
    }
    #endregion

    #region Exit hull
    protected override void OnGameEntityUserInterfaceObjectStart() {
        // Partitions
        if(partitionMaterial != null) {
            NoiseUISpecialEffect effect = new NoiseUISpecialEffect(partitionMaterial);
            PlayUISpecialEffect(effect, false);
        }
    }

    /// <summary>
    /// Marks the mission exit location with a waypoint.
    /// </summary>
    /// <param name="position">The position of the exit location in world space.</param>
    public void MarkExitLocationWithWayPoint(Vector3 position) {
        StartSelfEnablingCoroutine(RenderEndMissionWayPoint(position));
    }

    static ScalableMesh sharedQuadMesh = null;

    /// <summary>
    /// The visual representation of the rotating marker on the ground to tell the player where to go.
    /// </summary>
    /// <param name="position">The position of mission exit location.</param>
    private IEnumerator RenderEndMissionWayPoint(Vector3 position) {
        Material material = SpecialEffectsManager.GetMaterial("WaypointMaterial", false);
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        if(sharedQuadMesh == null) {
            sharedQuadMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh(), true);
            sharedQuadMesh.Scale(0.55f);
        }

        float rotation = 0f;
        while(true) {
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", 0.75f);
            Graphics.DrawMesh(sharedQuadMesh.Mesh, position, Quaternion.Euler(90f, rotation, 0f), material, 0, CameraManager.Camera, 0, propertyBlock);

            rotation += 54f * Time.deltaTime;
            yield return null;
        }
    }
    #endregion

    #region Interior hull
    /// <summary>
    /// Builds the hull outline around the location from its outline cells and starts drawing it.
    /// </summary>
    public void CreateLocationOutlineVisualEffect() {
        if(DebugManager.DisableOutlineGeneration) {
            return;
        }

        LocationGameEntity location = Entity;
        HashSet<Point> outlinePoints = new HashSet<Point>(location.GenerateLocationOutline());

        // Bounds of all partitions
        Bounds locationBounds = new Bounds();
        foreach(PartitionGameEntity partition in location.Partitions.Values) {
            Bounds partitionBounds = partition.GetUserInterfaceObject<UserInterfaceObject>().renderer.bounds;
            locationBounds.Encapsulate(partitionBounds);
        }

        if(locationOutlineHolder == null) {
            locationOutlineHolder = new GameObject();
            locationOutlineHolder.name = "Location outline holder";
            locationOutlineHolder.transform.parent = transform;
            locationOutlineHolder.transform.position = locationBounds.center;
        }

        Func<Point, Vector3> toLocalPosition = x => location.ModelToWorldPosition(x) - locationBounds.center;

        // An empty outline leaves the holder created but builds no hull and starts no drawing.
        if(outlinePoints.Count == 0) {
            return;
        }

        // Walk along the outline and keep the points where the direction changes
        HashSet<Point> visitedPoints = new HashSet<Point>();
        PooledList<Vector3> cornerPoints = new PooledList<Vector3>(outlinePoints.Count);
        Point currentPoint = outlinePoints.First();
        Point[] directions = {
            new Point(0, -1),
            new Point(-1, 0),
            new Point(1, 0),
            new Point(0, 1)
        };
        // Axis 1 marks vertical steps and 2 horizontal ones; 0 means no step yet, so no corner is
        // recorded before the first move.
        int[] directionAxes = { 1, 2, 2, 1 };
        int lastAxis = 0;
        while(true) {
            bool moved = false;
            for(int d = 0; d < directions.Length; d++) {
                int axis = directionAxes[d];
                Point nextPoint = currentPoint + directions[d];
                if(outlinePoints.Contains(nextPoint) && !visitedPoints.Contains(nextPoint)) {
                    visitedPoints.Add(nextPoint);
                    // A corner is recorded at the cell where the step axis changes, so straight
                    // runs add no points.
                    if(lastAxis != 0 && axis != lastAxis) {
                        cornerPoints.Add(toLocalPosition(currentPoint));
                    }
                    currentPoint = nextPoint;
                    lastAxis = axis;
                    moved = true;
                    break;
                }
            }

            if(!moved) {
                break;
            }
        }

        // Push the corners outwards
        PooledList<Vector3> hullPoints = new PooledList<Vector3>(cornerPoints.Count);
        for(int i = 0; i < cornerPoints.Count; i++) {
            // Neighbours wrap round, so the corner list is treated as a closed loop.
            Vector3 previous = cornerPoints[(i > 0) ? (i - 1) : (cornerPoints.Count - 1)];
            Vector3 current = cornerPoints[i];
            Vector3 next = cornerPoints[(i < (cornerPoints.Count - 1)) ? (i + 1) : (0)];

            Vector3 inVector = current - previous;
            Vector2 inNormal = new Vector2(-inVector.z, inVector.x).normalized;

            Vector3 outVector = next - current;
            Vector2 outNormal = new Vector2(-outVector.z, outVector.x).normalized;

            // The two edge normals are averaged to give the bisector at the corner, and the point
            // moves 0.3 along its negative to push the hull outward.
            Vector2 avg = (inNormal + outNormal).normalized;
            Vector3 dir = -new Vector3(avg.x, 0f, avg.y);

            hullPoints.Add(current + dir * 0.3f);
        }

        GenerateLocationHull(hullPoints);
        StartSelfEnablingCoroutine(DrawLocationOutline());

        cornerPoints.Dispose();
        hullPoints.Dispose();
    }

    /// <summary>
    /// Generates a hull outline based off a given collection of points.
    /// </summary>
    /// <param name="points">The collection of points which indicate the edges of the hull.</param>
    private void GenerateLocationHull(IEnumerable<Vector3> points) {
        int pointCount = points.Count();
        // Top and bottom rims sit 0.8 from the middle and are drawn in by 0.75, so the hull tapers
        // toward its faces.
        Vector3[] wallPointsUp = Project(points.Select(x => x + Vector3.up * 0.8f).ToArray(), -0.75f);
        Vector3[] wallPointsUpHalf = points.Select(x => x + Vector3.up * 0.4f).ToArray();
        Vector3[] wallPointsDownHalf = points.Select(x => x + Vector3.down * 0.4f).ToArray();
        Vector3[] wallPointsDown = Project(points.Select(x => x + Vector3.down * 0.8f).ToArray(), -0.75f);

        // Middle walls
        for(int i = 0; i < pointCount; i++) {
            int next = i + 1;
            // The last wall joins the final point back to the first, closing the ring.
            if(next == pointCount)
                next = 0;

            Mesh mesh = Instantiate(baseExteriorMesh);

            // Vertex order follows the four corners of the base quad, so its triangle layout
            // decides which way each wall faces.
            var newVertices = mesh.vertices;
            newVertices[0] = wallPointsDownHalf[i];
            newVertices[1] = wallPointsUpHalf[next];
            newVertices[2] = wallPointsDownHalf[next];
            newVertices[3] = wallPointsUpHalf[i];
            mesh.vertices = newVertices;

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            meshDebug.Add(mesh);
        }

        // Upper walls
        for(int i = 0; i < pointCount; i++) {
            int next = i + 1;
            if(next == pointCount)
                next = 0;

            Mesh mesh = Instantiate(baseExteriorMesh);

            var newVertices = mesh.vertices;
            newVertices[0] = wallPointsUpHalf[i];
            newVertices[1] = wallPointsUp[next];
            newVertices[2] = wallPointsUpHalf[next];
            newVertices[3] = wallPointsUp[i];
            mesh.vertices = newVertices;

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            meshDebug.Add(mesh);
        }

        // Lower walls
        for(int i = 0; i < pointCount; i++) {
            int next = i + 1;
            if(next == pointCount)
                next = 0;

            Mesh mesh = Instantiate(baseExteriorMesh);

            var newVertices = mesh.vertices;
            newVertices[0] = wallPointsDown[i];
            newVertices[1] = wallPointsDownHalf[next];
            newVertices[2] = wallPointsDown[next];
            newVertices[3] = wallPointsDownHalf[i];
            mesh.vertices = newVertices;

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            meshDebug.Add(mesh);
        }

        // Generate top
        Mesh topMesh = Instantiate(baseExteriorMesh);

        // Generate triangulation
        topMesh.vertices = wallPointsUp;
        // Caps are triangulated in the XZ plane, so the rim must be a simple polygon seen from
        // above.
        topMesh.triangles = new MeshUtilities.Triangulator(wallPointsUp.Select(x => new Vector2(x.x, x.z)).ToArray()).Triangulate();
        topMesh.Optimize();
        topMesh.RecalculateBounds();
        topMesh.RecalculateNormals();

        meshDebug.Add(topMesh);

        // Generate base
        Mesh bottomMesh = Instantiate(baseExteriorMesh);

        // Generate triangulation
        bottomMesh.vertices = wallPointsDown;
        bottomMesh.triangles = new MeshUtilities.Triangulator(wallPointsDown.Select(x => new Vector2(x.x, x.z)).ToArray()).Triangulate();
        bottomMesh.Optimize();
        bottomMesh.RecalculateBounds();
        bottomMesh.RecalculateNormals();

        meshDebug.Add(bottomMesh);

        // Combine all meshes into one single mesh
        CombineInstance[] combine = new CombineInstance[meshDebug.Count];
        for(int i = 0; i < meshDebug.Count; i++) {
            combine[i].mesh = meshDebug[i];
        }

        // Combine sub meshes into one mesh
        finalExteriorMesh = new Mesh();
        // All pieces merge into one submesh with no transforms, since vertices are already in the
        // holder's local space.
        finalExteriorMesh.CombineMeshes(combine, true, false);
        finalExteriorMesh.Optimize();
        finalExteriorMesh.RecalculateBounds();
        finalExteriorMesh.RecalculateNormals();
    }

    /// <summary>
    /// Project two-dimensionally.
    /// </summary>
    private Vector3[] Project(Vector3[] points, float amount) {
        Vector3[] edgePoints = new Vector3[points.Length];

        for(int i = 0; i < points.Length; i++) {
            Vector3 first = points[(i > 0) ? (i - 1) : (points.Length - 1)];
            Vector3 second = points[i];
            Vector3 third = points[(i < (points.Length - 1)) ? (i + 1) : (0)];

            Vector3 inVector = second - first;
            Vector2 inNormal = new Vector2(-inVector.z, inVector.x).normalized;

            Vector3 outVector = third - second;
            Vector2 outNormal = new Vector2(-outVector.z, outVector.x).normalized;

            // Dividing by two before normalizing does not change the direction; a negative amount
            // moves the point along the averaged normal.
            Vector2 avg = ((inNormal + outNormal) / 2f).normalized;
            Vector3 dir = -new Vector3(avg.x, 0f, avg.y);

            Vector3 point = second + dir * amount;
            edgePoints[i] = point;
        }

        return edgePoints;
    }

    public void GenerateLocationSnapshotTextures() {
        LocationSnapshotGenerator.OnSnapshotTaken += LocationSnapshotGenerator_OnSnapshotTaken;

        // Render location snapshot from top-down
        LocationSnapshotGenerator.TakeLocationSnapshot(finalExteriorMesh, exteriorMaterial, locationOutlineHolder.transform.position, Entity.GetGameModel<LocationGameModel>());
    }

    void LocationSnapshotGenerator_OnSnapshotTaken(Texture2D snapshot, LocationGameModel key) {
        // Only the first snapshot for a location is kept and saved; later ones leave the stored
        // image unchanged.
        if(!locationHullShots.ContainsKey(key)) {
            locationHullShots.Add(key, snapshot);

            int index = DomainGameEntity.CurrentDomain.CurrentCampaign.Missions.IndexOf(key.CampaignMission);
            DomainGameEntity.SetGameStateData("locationSnapshot" + index, Convert.ToBase64String(snapshot.EncodeToPNG()));
        }

        // The handler unsubscribes itself, so each request receives one snapshot event.
        LocationSnapshotGenerator.OnSnapshotTaken -= LocationSnapshotGenerator_OnSnapshotTaken;
    }

    /// <summary>
    /// Draws the location hull outline based on all stored points.
    /// </summary>
    private IEnumerator DrawLocationOutline() {
        if(materialBlock == null) {
            materialBlock = new MaterialPropertyBlock();
        }

        int layer = LayerMask.NameToLayer("Hull");
        // The x-ray centre is fixed at the middle of the screen, in 0 to 1 coordinates.
        Vector4 mPos = new Vector4(0.5f, 0.5f, 0f, 0f);
        float hullAlpha = exteriorMaterial.GetFloat("_Alpha");
        while(true) {
            materialBlock.Clear();

            materialBlock.AddVector("_XrayPosition", mPos);
            
            // Update X-Ray values for zoom levels
            int zoomLevel = CameraManager.ZoomLevel;
            // The zoom level indexes these three-entry tables, so it must stay within 0 to 2.
            float radius = zoomXrayRadius[zoomLevel];
            float falloffRadius = zoomXrayRadiusFalloff[zoomLevel];
            float minAlpha = zoomXrayMinAlpha[zoomLevel];

            exteriorMaterial.SetFloat("_XrayRadius", radius);
            exteriorMaterial.SetFloat("_XrayFalloffRadius", falloffRadius);
            // Shared materials are changed, so every object using them takes the same x-ray
            // values.
            exteriorMaterial.SetFloat("_XrayMinAlpha", minAlpha);

            partitionMaterial.SetVector("_XrayPosition", mPos);
            partitionMaterial.SetFloat("_XrayRadius", radius);
            partitionMaterial.SetFloat("_XrayFalloffRadius", falloffRadius);
            partitionMaterial.SetFloat("_XrayMinAlpha", minAlpha);

            if(explodeHull) {
                // While exploding, alpha flickers by up to 0.2 either way as it falls at 0.5 per
                // second, so a full alpha of 1 fades out in about two seconds.
                materialBlock.AddFloat("_Alpha", hullAlpha + UnityEngine.Random.Range(-0.2f, 0.2f));
                hullAlpha = Mathf.MoveTowards(hullAlpha, 0f, 0.5f * Time.deltaTime);
            }

            // Drawn on the Hull layer through the game camera each frame, at the holder position
            // the points are relative to.
            Graphics.DrawMesh(finalExteriorMesh, locationOutlineHolder.transform.position, Quaternion.identity, exteriorMaterial, layer, CameraManager.Camera, 0, materialBlock);
            yield return null;
        }
    }
    #endregion

    #region Node graphs
    /// <summary>
    /// Dictionary of all power related connectors connecting to the main power line and their sub vector lines.
    /// </summary>
    private Dictionary<GameEntity, VectorLine> subPowerLines;
    private bool graphVisualsGenerated = false;
    /// <summary>
    /// The displayed power level of each powered entity, interpolated towards its actual power level.
    /// </summary>
    private Dictionary<GameEntity, float> currentPowerLevels = new Dictionary<GameEntity, float>();

    public void ClearSubPowerLines() {
        if(subPowerLines == null) {
            return;
        }

        // Clear items because of level resets
        foreach(KeyValuePair<GameEntity, VectorLine> pairs in subPowerLines.ToArray()) {
            VectorLine line = pairs.Value;
            VectorLine.Destroy(ref line);
        }

        subPowerLines.Clear();
        subPowerLines = null;

        // Remove power levels
        currentPowerLevels.Clear();
    }

    /// <summary>
    /// Generates the visualization for the node graph within this ship.
    /// </summary>
    public void GenerateNodeGraphVisuals() {
        // Graphs are built only once per object; power lines set to null by clearing are not
        // rebuilt.
        if(!graphVisualsGenerated) {
            NodeGraphUserInterfaceBuilder<PowerNodeGameEntity, PowerNodeConnectorGameEntity> NGUIB = new NodeGraphUserInterfaceBuilder<PowerNodeGameEntity, PowerNodeConnectorGameEntity>();
            // The power graph is placed 0.85 below the network graph, and the two get different
            // numeric arguments.
            NGUIB.GenerateVisualNodeGraph(Vector3.down * 0.85f, -10);
            subPowerLines = PowerNodeUserInterfaceObject.GenerateSubPowerLines(Entity);

            NodeGraphUserInterfaceBuilder<NetworkNodeGameEntity, NetworkNodeConnectorGameEntity> NGUIB2 = new NodeGraphUserInterfaceBuilder<NetworkNodeGameEntity, NetworkNodeConnectorGameEntity>();
            NGUIB2.GenerateVisualNodeGraph(Vector3.zero, 25);

            // Watchers
            StartCoroutine(UpdateWatcherVisibility());

            graphVisualsGenerated = true;
        }
    }

    private IEnumerator UpdateWatcherVisibility() {
        WaitForSeconds wfs = new WaitForSeconds(0.2f);
        
        // Grab cache connectors
        Dictionary<NodeConnectorUserInterfaceObject, Bounds> connectorBounds = new Dictionary<NodeConnectorUserInterfaceObject, Bounds>(64);
        // Connector bounds are taken once, so connectors made later are never checked.
        IEnumerable<NetworkNodeConnectorGameEntity> connectors = EntityManager.GetEntitiesOfType<NetworkNodeConnectorGameEntity>();
        foreach(NetworkNodeConnectorGameEntity connector in connectors) {
            NodeConnectorUserInterfaceObject ui = connector.GetUserInterfaceObject<NodeConnectorUserInterfaceObject>();
            Bounds bounds = ui.CalculateBounds();

            // Expand z axis
            bounds.Expand(new Vector3(0.025f, 1f, 0.025f));
            connectorBounds.Add(ui, bounds);
        }

        while(true) {
            IEnumerable<GameEntity> watchers = EntityManager.GetEntitiesOfType(typeof(WatcherGameEntity));
            foreach(WatcherGameEntity watcher in watchers) {
                foreach(KeyValuePair<NodeConnectorUserInterfaceObject, Bounds> pair in connectorBounds) {
                    NodeConnectorUserInterfaceObject connector = pair.Key;
                    Bounds bounds = pair.Value;

                    if(bounds.Contains(watcher.transform.position)) {
                        watcher.GetUserInterfaceObject<WatcherUserInterfaceObject>().SetVisibility(connector.Renderer.enabled);
                        // A watcher takes the visibility of the first connector whose bounds hold
                        // it; a watcher near no connector keeps its last state.
                        break;
                    }
                }
            }

            yield return wfs;
        }
    }
    #endregion

    #region Animations
    /// <summary>
    /// Stores all ongoing pulses and the alpha in which they are set at.
    /// </summary>
    private Dictionary<AgentGameEntity, float> ongoingAgentPulses = new Dictionary<AgentGameEntity, float>();
    /// <summary>
    /// A global dictionary storing all ongoing cooldowns. Apparently I cannot use one Deadnaut's unique identifier to tell
    /// another of its pings. All pulse cooldowns keep track of which Deadnaut's pulse was seen and how long the cooldown is active for.
    /// 
    /// [0] - Agent chosen to receive a pulse
    /// [1] - The spotter (Agent in which the pulse is coming from)
    /// [2] - Pulse cooldown length (seconds)
    /// </summary>
    private Dictionary<AgentGameEntity, Dictionary<AgentGameEntity, float>> pulseCooldowns = new Dictionary<AgentGameEntity, Dictionary<AgentGameEntity, float>>();
    /// <summary>
    /// Used to determine whether the pulse cooldown update method is running.
    /// </summary>
    private bool doingPulseCooldowns = false;
    private Dictionary<string, System.Action> lateUpdateRoutines = new Dictionary<string, System.Action>(16, StringComparer.Ordinal);

    public void PlayAgentBriefPulse(AgentGameEntity spotter, AgentGameEntity agent, float strength, float cooldown, bool overwrite = false) {
        // The cooldown coroutine is started on the first pulse and runs from then on.
        if(!doingPulseCooldowns) {
            doingPulseCooldowns = true;
            StartCoroutine(UpdatePulseCooldowns());
        }

        Dictionary<AgentGameEntity, float> allCooldowns;
        if(!pulseCooldowns.TryGetValue(agent, out allCooldowns)) {
            allCooldowns = new Dictionary<AgentGameEntity, float>();
            pulseCooldowns.Add(agent, allCooldowns);
        }

        // Is spotter already pinging 
        bool isAllowed = true;

        // Pulse is invalid if spotter is already pinging
        if(!allCooldowns.ContainsKey(spotter)) {
            allCooldowns.Add(spotter, cooldown);
        } else if(overwrite) {
            // With overwrite, the old cooldown is removed and no new one is added, so the pulse is
            // allowed and the next one from that spotter is not blocked.
            allCooldowns.Remove(spotter);
        } else {
            isAllowed = false;
        }

        if(isAllowed) {
            // Does this agent have an ongoing pulse?
            if(!ongoingAgentPulses.ContainsKey(agent)) {
                ongoingAgentPulses.Add(agent, strength);
                StartCoroutine(AgentBriefPulseAnimation(agent));
            } else {
                // Just update the alpha to the maximum value
                float originalAlpha = ongoingAgentPulses[agent];
                ongoingAgentPulses[agent] = Mathf.Max(originalAlpha, strength);
            }
        }
    }

    /// <summary>
    /// Updates the <see cref="pulseCooldowns"/>, iterates each element and decreases its cooldown based on the elapsed time with no cooldown state.
    /// </summary>
    /// <remarks>Any cooldowns that are finished are removed from the collection.</remarks>
    private IEnumerator UpdatePulseCooldowns() {
        WaitForSeconds wfs = new WaitForSeconds(0.05f);

        List<AgentGameEntity> cooldowns = new List<AgentGameEntity>(16);
        List<AgentGameEntity> spotterCooldowns = new List<AgentGameEntity>(16);
        while(true) {
            cooldowns.Clear();
            cooldowns.AddRange(pulseCooldowns.Keys);
            for(int i = 0; i < cooldowns.Count; i++) {
                AgentGameEntity agent = cooldowns[i];

                Dictionary<AgentGameEntity, float> allCooldowns;
                if(pulseCooldowns.TryGetValue(agent, out allCooldowns)) {
                    spotterCooldowns.Clear();
                    spotterCooldowns.AddRange(allCooldowns.Keys);

                    for(int z = 0; z < spotterCooldowns.Count; z++) {
                        AgentGameEntity spotter = spotterCooldowns[z];
                        if(allCooldowns.ContainsKey(spotter)) {
                            float cooldown = allCooldowns[spotter];
                            // Cooldowns fall by the game time step, but the loop waits 0.05
                            // seconds between ticks, so they drain more slowly in real time than
                            // their length in seconds.
                            cooldown = Mathf.Max(0f, cooldown - 1f * TimeManager.DeltaTime);

                            if(cooldown == 0f) {
                                // Remove
                                allCooldowns.Remove(spotter);
                            } else {
                                // Set cooldown
                                allCooldowns[spotter] = cooldown;
                            }
                        }
                    }
                }
            }

            yield return wfs;
        }
    }
    
    /// <summary>
    /// Plays the small pulsing animation/mesh effect when brief is being shared.
    /// </summary>
    private IEnumerator AgentBriefPulseAnimation(AgentGameEntity agent) {
        Material material = Instantiate(agent.GetUserInterfaceObject().Renderer.sharedMaterial);

        EnemyAgentGameEntity enemy = agent as EnemyAgentGameEntity;
        if(enemy != null) {
            material.mainTexture = agent.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().EnemyBlipTexture;
        }

        Mesh mesh = Instantiate(agent.GetComponent<MeshFilter>().sharedMesh);

        float startAlpha = 0f;
        ongoingAgentPulses.TryGetValue(agent, out startAlpha);
        float alpha = startAlpha;
        float alphaVelocity = 0f;
        MaterialPropertyBlock propertyBlock = SpecialEffectsManager.SharedMaterialBlock;

        Vector3 position = agent.transform.position;

        while(true) {
            // Once the agent is dead or destroyed, the pulse stays at its last position and
            // finishes fading.
            if(agent && !agent.IsDead) {
                position = agent.transform.position;
                // Check if alpha is changed while ongoing
                float updatedAlpha = 0f;
                ongoingAgentPulses.TryGetValue(agent, out updatedAlpha);
                // A stronger pulse arriving mid-fade restarts the fade from the new strength; a
                // weaker one is ignored.
                if(updatedAlpha > startAlpha) {
                    startAlpha = updatedAlpha;
                    alpha = startAlpha;
                }
            }

            // The minimum falloff constant serves as the smoothing time here, about 0.25 seconds.
            alpha = Mathf.SmoothDamp(alpha, 0f, ref alphaVelocity, minXrayRadiusFalloff);
            // Smoothing only nears zero, so below 0.01 alpha is snapped to zero to end the loop.
            if(alpha <= 0.01f) {
                alpha = 0f;
            }

            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", alpha + UnityEngine.Random.Range(-0.025f, 0.075f));
            Graphics.DrawMesh(mesh, position, Quaternion.identity, material, 0, CameraManager.Camera, 0, propertyBlock);

            if(alpha == 0f) {
                break;
            }
            yield return null;
        }

        // The entry is removed only after the fade, so new pulses during it raise strength instead
        // of starting a second animation.
        ongoingAgentPulses.Remove(agent);
        GameObject.Destroy(mesh);
        GameObject.Destroy(material);
    }

    /// <summary>
    /// Plays the death animation, customized for the specific entity at the time of its death.
    /// </summary>
    public void PlayAgentDeathAnimation(AgentGameEntity agent) {
        StartCoroutine(AgentDeathAnimation(agent));
    }

    /// <summary>
    /// Plays a teleport animation before an agent is moved to another position on the map.
    /// </summary>
    /// <param name="agent">The agent to apply the effect to.</param>
    public void PlayAgentTeleportAnimation(AgentGameEntity agent) {
        StartCoroutine(AgentTeleportAnimation(agent));
    }

    private IEnumerator AgentTeleportAnimation(AgentGameEntity agent) {
        // Clone stuffs
        Material material = Instantiate(agent.GetUserInterfaceObject().Renderer.sharedMaterial);
        Mesh mesh = Instantiate(agent.GetComponent<MeshFilter>().sharedMesh);

        Vector3 position = agent.transform.position;

        float alpha = 0.5f;
        // The starting alpha comes from the agent's own material property; the 0.5 is overwritten
        // by the out parameter.
        agent.GetUserInterfaceObject().GetPerMaterialProperty("_Alpha", out alpha);

        Color color = material.color;
        Color colorToUse = color;

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        bool alphaUp = true;
        float countdown = 0f;
        while(true) {
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", alpha);
            propertyBlock.AddColor("_Color", colorToUse);

            // Jitter is widest when faint and shrinks as alpha rises: 2.85 at alpha 0, 0.1 at
            // alpha 1.
            float variance = Mathf.Lerp(2.85f, 0.1f, alpha);
            propertyBlock.AddFloat("_RandomX", UnityEngine.Random.Range(-variance, variance));
            propertyBlock.AddFloat("_RandomY", UnityEngine.Random.Range(-variance, variance));
            Graphics.DrawMesh(mesh, position, Quaternion.identity, material, 0, CameraManager.Camera, 0, propertyBlock);

            // The flash rises to full, holds 0.75 seconds, then fades to zero before the clones
            // are destroyed.
            if(countdown > 0f) {
                countdown = Mathf.Max(0f, countdown - 1f * Time.deltaTime);
            } else if(alphaUp && alpha >= 1f) {
                alphaUp = false;
                countdown = 0.75f;
            } else if(alphaUp && alpha < 1f) {
                alpha = Mathf.Min(1f, alpha + 5f * Time.deltaTime);
                colorToUse = Color.Lerp(color, Color.white, alpha);
            } else if(!alphaUp && alpha > 0f) {
                alpha = Mathf.Max(0f, alpha - 1.25f * Time.deltaTime);
            } else if(!alphaUp && alpha == 0f) {
                break;
            }

            yield return null;
        }

        GameObject.Destroy(mesh);
        GameObject.Destroy(material);
    }

    /// <summary>
    /// Performs a death animation on a specific agent.
    /// </summary>
    /// <param name="agent">The agent in which to retrieve its material and mesh components.</param>
    private IEnumerator AgentDeathAnimation(AgentGameEntity agent) {
        // Clone stuffs
        Material material = Instantiate(agent.GetUserInterfaceObject().Renderer.sharedMaterial);
        Mesh mesh = Instantiate(agent.GetComponent<MeshFilter>().sharedMesh);

        bool isEnemy = agent is EnemyAgentGameEntity;

        Vector3 position = agent.transform.position;

        float alpha = 0.5f;
        agent.GetUserInterfaceObject().GetPerMaterialProperty("_Alpha", out alpha);

        Color color = material.color;
        Color colorToUse = color;

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        bool alphaUp = true;
        float countdown = 0f;
        while(true) {
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", alpha);
            propertyBlock.AddColor("_Color", colorToUse);
            if(isEnemy) {
                propertyBlock.AddFloat("_Health", 0f);
            }
            Graphics.DrawMesh(mesh, position, Quaternion.identity, material, 0, CameraManager.Camera, 0, propertyBlock);

            if(countdown > 0f) {
                countdown = Mathf.Max(0f, countdown - 1f * Time.deltaTime);
            } else if(alphaUp && alpha >= 1f) {
                alphaUp = false;
                countdown = 0.75f;
            } else if(alphaUp && alpha < 1f) {
                alpha = Mathf.Min(1f, alpha + 4.5f * Time.deltaTime);
                colorToUse = Color.Lerp(color, Color.white, alpha);
            } else if(!alphaUp && alpha > 0f) {
                alpha = Mathf.Max(0f, alpha - 0.85f * Time.deltaTime);
            } else if(!alphaUp && alpha == 0f) {
                break;
            }

            yield return null;
        }

        GameObject.Destroy(mesh);
        GameObject.Destroy(material);
    }

    public void PlayFadeOutAnimationForMeshAndMaterial(Mesh mesh, Material material, float startingAlpha, Color startingColour, Vector3 position, Quaternion rotation) {
        StartCoroutine(FadeOutAnimator(mesh, material, startingAlpha, startingColour, position, rotation));
    }

    private IEnumerator FadeOutAnimator(Mesh mesh, Material material, float startingAlpha, Color startingColour, Vector3 position, Quaternion rotation) {
        // Clone stuffs
        material = Instantiate(material);
        mesh = Instantiate(mesh);
        
        // Set up for animation
        float alpha = startingAlpha;
        Color color = startingColour;
        Color colorToUse = color;

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        bool alphaUp = true;
        float countdown = 0f;

        // The target passes 1, so the colour reaches white and alpha stays over 1 for a while
        // before fading.
        float targetAlpha = 1.25f; // fade target

        while(true) {
            // Draw
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", alpha);
            propertyBlock.AddColor("_Color", colorToUse);
            Graphics.DrawMesh(mesh, position, rotation, material, 0, CameraManager.Camera, 0, propertyBlock);

            // Fade in and out
            if(countdown > 0f) {
                countdown = Mathf.Max(0f, countdown - 1f * Time.deltaTime);
            } else if(alphaUp && alpha >= targetAlpha) {
                alphaUp = false;
                // Holding 0.55 seconds at the peak, then fading at 0.95 per second takes about 1.3
                // seconds from 1.25.
                countdown = 0.55f;
            } else if(alphaUp && alpha < targetAlpha) {
                alpha = Mathf.Min(targetAlpha, alpha + 4.5f * Time.deltaTime);  // Fade Rate
                colorToUse = Color.Lerp(color, Color.white, alpha);             // Color fade rate 
            } else if(!alphaUp && alpha > 0f) {
                alpha = Mathf.Max(0f, alpha - 0.95f * Time.deltaTime);          // Fade rate (back to black)
            } else if(!alphaUp && alpha == 0f) {
                break;
            }
            yield return null;
        }
        // Cleanup
        GameObject.Destroy(mesh);
        GameObject.Destroy(material);
    }
    #endregion

    #region Debugging
    #region Deadnaut line of sight
    protected override void OnUserInterfaceDrawGizmos() {
        Gizmos.color = Color.green;
        foreach(Point point in selectedDeadnautLOS) {
            Vector3 drawPosition = Entity.ModelToWorldPosition(point);

            Gizmos.DrawCube(drawPosition, new Vector3(0.1f, 0.025f, 0.1f));
        }
    }
    #endregion

    #region Registerable late updates
    public void RegisterMethodForLateUpdate(string key, System.Action method) {
        // Remove before Add, so registering an existing key replaces its method.
        lateUpdateRoutines.Remove(key);
        lateUpdateRoutines.Add(key, method);
    }

    public void UnregisterMethodForLateUpdate(string key) {
        lateUpdateRoutines.Remove(key);
    }

    protected override void OnUserInterfaceObjectLateUpdate() {
        bool powerNodeVisibility = NodeGameEntity.GetNodeGraphVisibility<PowerNodeGameEntity>();

        // Power node visualization updates
        if(powerNodeVisibility && LocationGameEntity.IsLocationLoaded && subPowerLines != null && subPowerLines.Count > 0) {
            PooledList<KeyValuePair<GameEntity, VectorLine>> removeNodes = new PooledList<KeyValuePair<GameEntity, VectorLine>>();

            MaterialPropertyBlock propertyBlock = SpecialEffectsManager.SharedMaterialBlock;
            foreach(KeyValuePair<GameEntity, VectorLine> pair in subPowerLines) {
                // Null check first
                if(pair.Key.IsNullOrDestroyed() || !EntityManager.DoesEntityExist(pair.Key)) {
                    removeNodes.Add(pair);
                    continue;
                }

                // Skip if invisible
                if(pair.Key.Visibility == GameEntity.GameEntityVisibilityStates.NotVisible) {
                    continue;
                }

                propertyBlock.Clear();

                // Set alpha per sub line
                float powerLevel = 1f;
                float lastPowerLevel = -1f;
                IGameEntityPowered powerEntity = pair.Key as IGameEntityPowered;
                if(powerEntity != null) {
                    lastPowerLevel = powerEntity.CurrentPowerLevel;
                }
                // A power level of -1 means the entity is not powered, so its line is shown fully
                // dark.
                if(lastPowerLevel != -1f) {
                    if(!currentPowerLevels.TryGetValue(pair.Key, out powerLevel)) {
                        currentPowerLevels.Add(pair.Key, lastPowerLevel);
                        powerLevel = lastPowerLevel;
                    } else if(powerLevel != lastPowerLevel) {
                        // Interpolate
                        powerLevel = Mathf.MoveTowards(powerLevel, lastPowerLevel, 0.15f * TimeManager.DeltaTime);
                        currentPowerLevels[pair.Key] = powerLevel;
                    }
                    // Power 0.75 or above gives the full value of 1, with values clamped; zero
                    // power still shows 0.15.
                    propertyBlock.AddFloat("_Value", Mathf.Lerp(0.15f, 1f, powerLevel / 0.75f));
                } else {
                    propertyBlock.AddFloat("_Value", 0f);
                }

                pair.Value.vectorObject.renderer.SetPropertyBlock(propertyBlock);
                pair.Value.Draw3D();
            }

            if(removeNodes.Count > 0) {
                foreach(KeyValuePair<GameEntity, VectorLine> pair in removeNodes) {
                    subPowerLines.Remove(pair.Key);
                    VectorLine line = pair.Value;
                    VectorLine.Destroy(ref line);
                }
            }
            removeNodes.Dispose();
        }

        // Registered late update routines
        if(lateUpdateRoutines.Count > 0) {
            // Actions run in dictionary order, and one that registers or unregisters a key while
            // running throws, as the collection changes mid-loop.
            foreach(System.Action action in lateUpdateRoutines.Values) {
                action.Invoke();
            }
        }
    }
    #endregion
    #endregion
}
