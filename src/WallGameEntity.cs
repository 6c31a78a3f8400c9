using System.Linq;
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handles all interactions and display for a WallGameEntity from the world
/// </summary>
public class WallGameEntity : GameEntity
{
    #region Generation

    /// <summary>
    /// Add walls to the partitions of a location
    /// </summary>
    /// <param name="location">The location to generate walls for</param>
    public static void AddWallsToLocation(LocationGameEntity location)
    {
        // Store changes to static coll
        List<Point> newStaticCollData = new List<Point>(512);

        // Iterate over partitions
        foreach (var partition in location.Partitions.Values)
        {
            // Ignore corridors
            if (partition.IsCorridor == true)
            {
                continue;
            }

            // Ignore null partition
            if (partition.PartitionSize == PartitionGameEntity.PartitionSizes.None)
            {
                continue;
            }

            // Check if our partition is big enough to generate walls
            var pgm = partition.GetGameModel<PartitionGameModel>();
            var sizeX = (int)pgm.w;
            var sizeY = (int)pgm.h;

            // Keep track of what spaces in the partition are actually accessible
            bool[,] availableCells = new bool[sizeX, sizeY];
            var availableCellsInPartition = location.GetAvailableCellsInPartition(partition.PartitionIdentifier, true)
                .Select(x => location.ModelToModelPositionRelativeToPartition(x, partition));
            // The count and the cell grid are filled from the same partition-relative points. Each
            // entity on a free cell takes one cell away, and duplicate entity cells are counted
            // only once because the cell is cleared on the first match.
            int availablePositionCount = availableCellsInPartition.Count();
            foreach (Point accessiblePosition in availableCellsInPartition)
            {
                availableCells[accessiblePosition.X, accessiblePosition.Y] = true;
            }

            // Get all the entities in this partition, so that we can make sure the walls are built around entities in the partition
            HashSet<GameEntity> artifactEntities = partition.GetEntitiesInPartition(typeof(ArtifactGameEntity));
            HashSet<GameEntity> sentinelEntities = partition.GetEntitiesInPartition(typeof(SentinelGameEntity));
            HashSet<GameEntity> portalEntities = partition.GetEntitiesInPartition(typeof(PortalGameEntity));
            HashSet<GameEntity> mysteriousArtifactEntities = partition.GetEntitiesInPartition(typeof(MysteriousArtifactGameEntity));
            HashSet<GameEntity> powerNodeEntities = partition.GetEntitiesInPartition(typeof(PowerControllerGameEntity));

            // Combine our lists to get all the entities
            HashSet<GameEntity> allEntities = new HashSet<GameEntity>();
            allEntities.UnionWith(artifactEntities);
            allEntities.UnionWith(sentinelEntities);
            allEntities.UnionWith(portalEntities);
            allEntities.UnionWith(mysteriousArtifactEntities);
            allEntities.UnionWith(powerNodeEntities);

            // Check each of our entities
            foreach (var entity in allEntities)
            {
                // Convert the position of the entity from world pos to model position relative to our partition
                Point entityModelPos = location.WorldToModelPositionRelativeToPartition(entity.transform.position, partition);

                // If the entity is in an available cell, remove it from the available cells and subtract from the available positions count
                if (availableCells[entityModelPos.X, entityModelPos.Y] == true)
                {
                    availableCells[entityModelPos.X, entityModelPos.Y] = false;
                    availablePositionCount--;
                }
            }

            // If we don't have any available positions, we can halt execution since there cannot be any walls built.
            if (availablePositionCount <= 0)
            {
                continue;
            }

            // Directional vectors to travel in when placing walls
            Point[] directionVectors = new Point[] { new Point(-1, 0), new Point(0, -1), new Point(1, 0), new Point(0, 1) };

            // The sides of the room the walls can be made on: left, top, right, bottom respectively
            Point[] wallValidityCheck = new Point[] { new Point(sizeX - 1, 1), new Point(1, sizeY - 1), new Point(0, 1), new Point(1, 0) };

            // Save our wall locations and directions in these lists
            List<Point> wallLocations = new List<Point>();
            List<Point> wallDirections = new List<Point>();

            // Let's find some positions our walls can be placed at
            for (int i = 0; i < wallValidityCheck.Length; i++)
            {
                Point currentWallCheck = wallValidityCheck[i];
                Point currentWallDir = directionVectors[i];
                int startX = 0;
                int stepX = 0;
                int startY = 0;
                int stepY = 0;
                
                // Show which axis we're doing
                if (currentWallCheck.X == 1)
                {
                    startX = 0;
                    startY = currentWallCheck.Y;
                    stepX = currentWallCheck.X;
                    // Stepping by the full size makes the other loop run exactly once, so only one
                    // edge line is visited.
                    stepY = sizeY;
                }
                if (currentWallCheck.Y == 1)
                {
                    startX = currentWallCheck.X;
                    startY = 0;
                    stepX = sizeX;
                    stepY = currentWallCheck.Y;
                }

                for(int x = startX; x < sizeX; x += stepX)
                {
                    for(int y = startY; y < sizeY; y += stepY)
                    {
                        // Check: Is this a corner piece
                        if ((x == 0 && y == 0)  ||
                            (x == 0 && y == sizeY - 1) ||
                            (x == sizeX - 1 && y == 0) ||
                            (x == sizeX - 1 && y == sizeY - 1))
                        {
                            continue;
                        }

                        // Check: Is our wall built in an available position? If so, add it to our wall data
                        if(availableCells[x,y] == true)
                        {
                            wallLocations.Add(new Point(x, y));
                            wallDirections.Add(currentWallDir);
                        }
                    }
                }
            }

            // No valid wall builds exist, can't build any walls
            if (wallLocations.Count == 0)
            {
                continue;
            }

            // Get an array of all available build indices based on our possible walls
            Stack<int> availableBuildLocationIndicies = new Stack<int>(IEnumerableExtensions.Shuffle(Enumerable.Range(0, wallLocations.Count)));

            // The maximum number of hexes a partition can be shifted for walls
            int wallOffset = 3;

            // Calculate the wall half length down to the nearest integer
            int halfWallLength = Mathf.Max((sizeY > sizeX ? sizeY : sizeX) / 2, 1);

            // Find all our wall placements that we can actually build
            List<List<Point>> wallLocationsByPromise = new List<List<Point>>(); 
            while (availableBuildLocationIndicies.Count > 0)
            {
                // Pop our first available build location and get its wall placement vectors
                var currentBuildIndex = availableBuildLocationIndicies.Pop();
                Point origin = wallLocations[currentBuildIndex];
                Point dir = wallDirections[currentBuildIndex];

                // Check if this wall will actually fit by iterating the size of our wall offset
                Point checkPos = origin + (dir * wallOffset);
                // The cell wallOffset steps in must be inside the grid and free, or the candidate
                // is dropped.
                if (checkPos.X < 0 || checkPos.X > sizeX - 1 || checkPos.Y < 0 || checkPos.Y > sizeY - 1 || availableCells[checkPos.X, checkPos.Y] == false)
                {
                    continue;
                }

                // Create a build collection for our current wall position and its length
                List<Point> currentWallLocationsByBuildIndex = new List<Point>();

                // Add our initial positions
                currentWallLocationsByBuildIndex.Add(dir);
                currentWallLocationsByBuildIndex.Add(origin);

                for (int currentWallLength = 1; currentWallLength <= halfWallLength; currentWallLength++)
                {
                    // Get our current wall position to check from our origin and wall length
                    Point currentWallPositionToCheck = origin + (dir * currentWallLength);

                    // Create our surrounding points check
                    Point[] surroundingPointChecks = new Point[] {  currentWallPositionToCheck + new Point(1, 0),
                                                                    currentWallPositionToCheck + new Point(-1, 0),
                                                                    currentWallPositionToCheck + new Point(0, 1),
                                                                    currentWallPositionToCheck + new Point(0, -1) };

                    // Make sure no hexes around it are walkable, we don't want this wall colliding with the edge of a partition
                    // Have to clamp these so we can't index outside bounds, since this is just a sanity check
                    bool wallCollidesWithEdgeWalkableSpace = false;
                    foreach (var surroundingPoint in surroundingPointChecks)
                    {
                        // Neighbours are clamped to the grid, so a point past the edge is checked
                        // against the nearest edge cell instead of being indexed out of range.
                        Point clampedSurroundingPoint = new Point(Mathf.Clamp(surroundingPoint.X, 0, sizeX - 1), Mathf.Clamp(surroundingPoint.Y, 0, sizeY - 1));
                        if (availableCells[clampedSurroundingPoint.X, clampedSurroundingPoint.Y] == false)
                        {
                            wallCollidesWithEdgeWalkableSpace = true;
                            break; // Don't let this position be used for a wall, its too close to the wall
                        }
                    }

                    // This is too close to a wall, this wall build is invalid
                    if (wallCollidesWithEdgeWalkableSpace == true)
                    {
                        break;
                    }

                    // Make sure this position is actually walkable, if not, end the wall here
                    if (currentWallPositionToCheck.X < 0 || currentWallPositionToCheck.X > sizeX - 1 || currentWallPositionToCheck.Y > sizeY - 1 || currentWallPositionToCheck.Y < 0 || availableCells[currentWallPositionToCheck.X, currentWallPositionToCheck.Y] == false)
                    {
                        break;
                    }

                    // End cap logic has to be done last since we need to know the next point to check in the wall
                    currentWallLocationsByBuildIndex.Add(currentWallPositionToCheck);
                }

                // This wall build is obviously not valid, it never got built, discard the result
                if (currentWallLocationsByBuildIndex.Count < wallOffset)
                {
                    continue;
                }
                else
                {
                    // End cap the wall, we don't want it to protrude too much from the sentinels
                    Point endCapCheckPos = currentWallLocationsByBuildIndex[currentWallLocationsByBuildIndex.Count - 1];
                    Point[] endCapCorners = new Point[] {
                        endCapCheckPos + new Point(1,1),
                        endCapCheckPos + new Point(-1,1),
                        endCapCheckPos + new Point(1,-1),
                        endCapCheckPos + new Point(-1,-1)
                    };

                    // Prune a single piece off the wall if its on the sides
                    bool shouldPrunePosition = false;
                    foreach (var corner in endCapCorners)
                    {
                        // If any diagonal of the end cell is blocked or outside the grid, only the
                        // last cell is removed.
                        if (corner.X < 0 || corner.X > sizeX - 1 || corner.Y < 0 || corner.Y > sizeY - 1 || availableCells[corner.X, corner.Y] == false)
                        {
                            shouldPrunePosition = true;
                            break;
                        }
                    }

                    if (shouldPrunePosition == true)
                    {
                        currentWallLocationsByBuildIndex.RemoveAt(currentWallLocationsByBuildIndex.Count - 1);
                    }

                    // Ensure this build is still valid after endcapping, since we might have removed a hex
                    if (currentWallLocationsByBuildIndex.Count >= wallOffset)
                    {
                        wallLocationsByPromise.Add(currentWallLocationsByBuildIndex);
                    }
                    else
                    {
                        continue; // discard the build, since its too small.
                    }
                }
            }

            // No available space to build a wall, prematurely exit
            if(wallLocationsByPromise.Count == 0)
            {
                continue;
            }

            // Let's build some walls!
            // First, let's sort by our wall length, longest first
            var wallLocationsToBuild = wallLocationsByPromise.OrderByDescending(x => x.Count);

            // We can't build more walls than min - max defines
            int maxWall = NumericUtilities.Random((int)PartitionGameEntity.PartitionSizes.Small, (int)PartitionGameEntity.PartitionSizes.Medium);
            if(partition.PartitionSize == PartitionGameEntity.PartitionSizes.Large)
            {
                // Ensure we can have more walls
                maxWall = NumericUtilities.Random((int)PartitionGameEntity.PartitionSizes.Medium, (int)PartitionGameEntity.PartitionSizes.Large);
            }

            // Keep track of where our placed walls are
            HashSet<Point> placedWalls = new HashSet<Point>();
            HashSet<Point> allWalls = new HashSet<Point>();

            foreach (var wallLocationPromise in wallLocationsToBuild)
            {
                // Pop the first location off the promise list, we don't need it, but we need to skip it
                Point nextWallBuild = wallLocationPromise[0];
                wallLocationPromise.RemoveAt(0);

                // Check that our position doesnt intersect any other wall space
                bool shouldSkipWallPlacement = false;
                foreach (var wallPos in wallLocationPromise)
                {
                    Point[] wallCheckPositions = new Point[]
                    {
                        wallPos,
                        wallPos + new Point(1,0),
                        wallPos + new Point(-1,0),
                        wallPos + new Point(0,1),
                        wallPos + new Point(0,-1)
                    };

                    // If we already placed a wall here, let's not allow the new wall to interfere
                    if (wallCheckPositions.Any(x => placedWalls.Contains(x)))
                    {
                        shouldSkipWallPlacement = true;
                        break;
                    }
                }

                // We shouldn't be placing this wall, skip it!
                if (shouldSkipWallPlacement == true)
                {
                    continue;
                }

                // Get our last position to build the wall at
                Point lastWallPos = wallLocationPromise[wallLocationPromise.Count - 1];
                
                // Get our rotation from origin
                Point rotationFrom = wallLocationPromise[0];

                // Some wall pieces build at the end, we need to pull the wall back again to fix this
                // For now, I'm going to be mean by only allowing single units to be pulled back
                Point originalWallWorldPosition = location.ModelToModelPositionRelativeToLocation(lastWallPos, partition);
                var allLocationAround = location.GetAllPointsAroundPoint(lastWallPos);
                foreach (var hex in allLocationAround)
                {
                    if (allWalls.Contains(hex))
                    {
                        // Only pull the wall back if it is long enough
                        if (wallLocationPromise.Count > 2)
                        {
                            wallLocationPromise.RemoveAt(wallLocationPromise.Count - 1);

                            // Setup the new last wall position
                            lastWallPos = wallLocationPromise[wallLocationPromise.Count - 1];
                            break;
                        }
                        shouldSkipWallPlacement = true;
                        break;
                    }
                }

                // If we haven't failed to fix our wall, let's build it now :)
                if (shouldSkipWallPlacement == false)
                {
                    Vector3 worldPositionForWall = location.ModelToWorldPositionRelativeToLocation(lastWallPos, partition);
                    WallGameEntity wallInstance = EntityManager.GetNewGameEntityForWorld<WallGameEntity>(location.PartitionAnchor.transform, worldPositionForWall, null);
                    WallUserInterfaceObject wui = wallInstance.GetUserInterfaceObject<WallUserInterfaceObject>();

                    // First let's setup our length and begin rotating
                    wui.Length = wallLocationPromise.Count - 1;

                    // Rotate it based on build position
                    if (nextWallBuild.Y == -1)
                    {
                        wallInstance.transform.rotation = Quaternion.Euler(0,90,0);
                    }
                    else if (nextWallBuild.Y == 1)
                    {
                        wallInstance.transform.rotation = Quaternion.Euler(0, -90, 0);
                    }
                    else if (nextWallBuild.X == -1)
                    {
                        wallInstance.transform.rotation = Quaternion.Euler(0, 0, 0);
                    }
                    else if (nextWallBuild.X == 1)
                    {
                        wallInstance.transform.rotation = Quaternion.Euler(0, 180, 0);
                    }

                    allWalls.Add(lastWallPos);
                    // Let's place our taken wall spots
                    placedWalls.UnionWith(wallLocationPromise);

                    // We need to update static collision for walls since partitions are not gonna be always up to date (since from where we generate them, we dont know if there are walls or not)
                    newStaticCollData.AddRange(wallLocationPromise.Select(x => location.WorldToModelPosition(location.ModelToWorldPositionRelativeToLocation(x, partition))));

                    // Last of all, we need to check if we should place another wall or if we should bail, since we might have selected a max wall
                    maxWall -= 1;
                    // maxWall only counts down, so a random value of 0 or less never stops the
                    // loop early.
                    if (maxWall == 0)
                    {
                        break;
                    }
                }
            }
        }

        // Apply static collision changes only once, after walls were placed
        location.UpdateStaticCollision(newStaticCollData, true);
    }

    #endregion Generation
}
