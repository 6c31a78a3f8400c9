using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PathFinder
{
    /// <summary>
    /// Capacity of the recent-path cache; once full, the oldest pair is evicted first.
    /// </summary>
    private const int pathsToKeep = 32;
    /// <summary>
    /// Straight steps cost 10 and diagonal steps 14, which keeps integer scores near a 1 : 1.41
    /// ratio.
    /// </summary>
    private const int movementCost = 10;
    private const int diagonalMovementCost = 14;

    private int maximumLineDistance = 64;
    private int cachedXBound = -1, cachedYBound = -1;

    private Dictionary<PointPair, List<Point>> recentPaths = new Dictionary<PointPair, List<Point>>(pathsToKeep);
    private Queue<PointPair> oldestPaths = new Queue<PointPair>(pathsToKeep);
    private bool usingDynamicPoints;
    private HashSet<Point> dynamicPoints;
    private PriorityQueue<PathNode> openNodes = new PriorityQueue<PathNode>(pathsToKeep);
    private bool[,] collisionGrid;
    private bool[,] dynamicCollisionGrid;
    private VisResults visResults = new VisResults();
    public int GridDivider;
    private List<Point> nodeList;
    
    private Dictionary<Point, bool> cachedCollisionChanges = new Dictionary<Point, bool>();

    private HashSet<Point> previousDynamicPoints;
    private bool dynamicCollisionCaching;
    private bool updatingCollision;

    public bool[,] CollisionGrid
    {
        get
        {
            return collisionGrid;
        }
        set
        {
            collisionGrid = value;
            // Setting the grid rebuilds every dependent structure, including the shared static
            // PathNode tables, so it must be assigned before any search. true means walkable.
            this.maximumLineDistance = Math.Max(collisionGrid.GetUpperBound(0), collisionGrid.GetUpperBound(1));
            this.cachedXBound = collisionGrid.GetUpperBound(0);
            this.cachedYBound = collisionGrid.GetUpperBound(1);
            // The dynamic grid starts all true, that is, nothing blocked by temporary points.
            this.dynamicCollisionGrid = new bool[cachedXBound + 1, cachedYBound + 1];
            for (int i = 0; i <= cachedXBound; i++)
            {
                for (int j = 0; j <= cachedYBound; j++)
                {
                    dynamicCollisionGrid[i, j] = true;
                }
            }
            
            PathNode.Initialise(cachedXBound + 1, cachedYBound + 1, this);
            
        }
    }

    /// <summary>
    /// Octile distance: with dx = 3 and dy = 5 it gives 10 * 8 + (14 - 20) * 3 = 62, three diagonal
    /// steps and two straight ones.
    /// </summary>
    private int CalculateHeuristicScore(PathNode StartNode, PathNode EndNode)
    {
        int SourceX = Math.Abs(StartNode.GridLocation.X - EndNode.GridLocation.X);
        int SourceY = Math.Abs(StartNode.GridLocation.Y - EndNode.GridLocation.Y);
        return movementCost * (SourceX + SourceY) + (diagonalMovementCost - 2 * movementCost) * Mathf.Min(SourceX, SourceY);
    }

    /// <summary>
    /// Out-of-range cells count as blocked, so callers may probe one cell past the edge.
    /// </summary>
    private bool IsCollision(int x, int y)
    {
        if (x < 0 || x > cachedXBound || y < 0 || y > cachedYBound)
        {
            return true;
        }
        if (!this.collisionGrid[x, y] || (usingDynamicPoints && !this.dynamicCollisionGrid[x, y]))
        {
            return true;
        }
        return false;
    }

    /// <summary>Only the specified points will be considered as collision (blocked) by CreatePath.</summary>
    /// <param name="collidablePoints">Points to treat as blocked.</param>
    public void EnableDynamicCollisionCaching(HashSet<Point> collidablePoints)
    {
        dynamicCollisionCaching = true;
        previousDynamicPoints = dynamicPoints;
        dynamicPoints = collidablePoints;
        UpdateDynamicCollisionGrid(dynamicPoints, previousDynamicPoints);
    }

    public void DisableDynamicCollisionCaching()
    {
        dynamicCollisionCaching = false;
    }

    /// <summary>
    /// Optimised routes that depend on no temporary points come from and go into the recent-path cache keyed
    /// by the ordered start/end pair. A found route includes the start point; an empty list means
    /// no route.
    /// </summary>
    public PooledList<Point> CreatePath(Point startPoint, Point endPoint, bool optimisePath = true, HashSet<Point> collidablePoints = null)
    {
        PointPair pointPair = new PointPair(startPoint, endPoint);

        //start by resetting caches to maintain neighbour validity
        if (dynamicCollisionCaching)
        {
            usingDynamicPoints = true;
        }
        else
        {
            // Passing collidablePoints rebuilds the whole dynamic grid for this call and skips the
            // cache, since a cached route may cross those points.
            usingDynamicPoints = collidablePoints != null;
            if (usingDynamicPoints == false)
            {
                List<Point> list;
				
                if (optimisePath && recentPaths.TryGetValue(pointPair, out list))
				{
					// Hands out a copy so callers cannot change the cached list.
					return new PooledList<Point>(list);
				}
            }
            else
            {
                previousDynamicPoints = dynamicPoints;
                dynamicPoints = collidablePoints;
                UpdateDynamicCollisionGrid(dynamicPoints, previousDynamicPoints);
            }
        }

        if (nodeList == null)
        {
            nodeList = new List<Point>(maximumLineDistance);
        }
        else
        {
            this.nodeList.Clear();
        }
        openNodes.Clear();
        // PathNode state is static and shared, so every search clears Closed, InOpen and Parent
        // first.
        PathNode.ResetNodes();

        PathNode currentNode = PathNode.GetPathNode(startPoint);
        PathNode endNode = PathNode.GetPathNode(endPoint);
        currentNode.g = 0;
        currentNode.h = CalculateHeuristicScore(currentNode, endNode);
        currentNode.f = currentNode.h;
        openNodes.Enqueue(currentNode, currentNode.f);
        currentNode.InOpen = true;

        while (openNodes.Count > 0)
        {
            currentNode = openNodes.Dequeue();
            currentNode.InOpen = false;
            currentNode.Closed = true;

            if (currentNode.GridLocation == endNode.GridLocation)
            {
                //since we're flipping the start/end here, the path will be created backwards and we'll need to reverse it
                this.nodeList = ReconstructPath(currentNode, this.nodeList);
                this.nodeList.SlimReverse();

                PooledList<Point> finalPath;
                if (optimisePath)
                {
                    finalPath = OptimisePath(this.nodeList);
                }
                else
                {
                    finalPath = new PooledList<Point>(this.nodeList);
                }

                if (usingDynamicPoints == false && optimisePath)
                {
                    //save the path
                    List<Point> saveList;
                    // At capacity the evicted entry's list is reused for the new route, avoiding
                    // an allocation.
                    if (recentPaths.Count == pathsToKeep)
                    {
                        //remove the oldest path
                        PointPair dequeuedPointPair = oldestPaths.Dequeue();
                        //reuse the list to avoid allocating new lists all the time
                        saveList = recentPaths[dequeuedPointPair];
                        saveList.Clear();
                        saveList.AddRange(finalPath);
                        recentPaths.Remove(dequeuedPointPair);
                    }
                    else
                    {
                        //create a new list to store path
                        saveList = new List<Point>(finalPath);
                    }

                    oldestPaths.Enqueue(pointPair);
                    // Stored only after a route is found, so failed searches are never cached and
                    // always searched again.
                    recentPaths.Add(pointPair, saveList);
                }
                return finalPath;
            }

            for (int i = 0; i < currentNode.Neighbours.Length; i++)
            {
                PathNode node = currentNode.Neighbours[i];
                if (node == null || node.Closed)
                    continue;

                // Neighbour lists only reflect the permanent grid; temporary blocks and corners
                // they close must be checked here.
                if (usingDynamicPoints)
                {
                    if (this.dynamicCollisionGrid[node.GridLocation.X, node.GridLocation.Y] == false)
                        continue;

                    // Stops a diagonal step that squeezes between a temporarily blocked cell and
                    // another blocked cell.
                    if (CheckDiagonals(currentNode.GridLocation.X, currentNode.GridLocation.Y, node.GridLocation.X, node.GridLocation.Y) == false)
                        continue;
                }

                int gCost = currentNode.g + CalculateGScore(currentNode, node);

                if (!node.InOpen)
                {
                    node.g = gCost;
                    node.Parent = currentNode;
                    node.h = CalculateHeuristicScore(node, endNode);
                    node.f = node.h + node.g;

                    openNodes.Enqueue(node, node.f);
                    node.InOpen = true;
                }
                else if (gCost < node.g)
                {
                    node.Parent = currentNode;
                    node.g = currentNode.g + CalculateGScore(currentNode, node);
                    node.f = node.h + node.g;
                }
            }
        }

        nodeList.Clear();

        return new PooledList<Point>();
    }

    /// <summary>
    /// previousPoints is not read: the whole grid is reset and only the current points are marked
    /// blocked, at a cost of width times height per call.
    /// </summary>
    private void UpdateDynamicCollisionGrid(HashSet<Point> points, HashSet<Point> previousPoints)
    {
        for (int i = 0; i <= cachedXBound; i++)
        {
            for (int j = 0; j <= cachedYBound; j++)
            {
                dynamicCollisionGrid[i, j] = true;
            }
        }
        foreach (Point p in points)
        {
            dynamicCollisionGrid[p.X, p.Y] = false;
        }
    }

    private PathNode DoesNotHave(HashSet<PathNode> nodes, PathNode node)
    {
        if (nodes.Contains(node))
            return node;
        return null;
    }

    private int CalculateGScore(PathNode ParentNode, PathNode ChildNode)
    {
        int sx = 0;
        int sy = 0;
        sx = ParentNode.GridLocation.X - ChildNode.GridLocation.X;
        sy = ParentNode.GridLocation.Y - ChildNode.GridLocation.Y;
        if (IsDiagonal(sx, sy))
        {
            return diagonalMovementCost;
        }
        else
        {
            return movementCost;
        }
    }

    /// <summary>This method reconstructs a the path using the parent nodes recorderd in each PathNode.
    /// Following the chain of parents backwards, the code uses recursion to go backwards through the points.
    /// This means that as the code bounces back up the recursion, it adds the each point to the nodeList 
    /// starting with the end, and working backwards.</summary>
    /// <param name="currentNode">Node to start reconstructing from.</param>
    /// <param name="nodeList">List the points are added to.</param>
    /// <returns>
    /// The list of points, from the given node back to the start.
    /// </returns>
    public List<Point> ReconstructPath(PathNode currentNode, List<Point> nodeList)
    {
        if (currentNode != null)
        {
            nodeList.Add(currentNode.GridLocation);
            nodeList = ReconstructPath(currentNode.Parent, nodeList);
        }
        return nodeList;
    }

    /// <summary>
    /// Returns false for a diagonal step when either of the two side cells next to the start is
    /// blocked or off the grid. Straight steps always pass.
    /// </summary>
    private bool CheckDiagonals(int x1, int y1, int x2, int y2)
    {
        bool topA = false;
        if (y1 - 1 >= 0)
        {
            topA = !IsCollision(x1, y1 - 1);
        }
        bool rightA = false;
        if (x1 + 1 <= cachedXBound)
        {
            rightA = !IsCollision(x1 + 1, y1);
        }
        bool bottomA = false;
        if (y1 + 1 <= cachedYBound)
        {
            bottomA = !IsCollision(x1, y1 + 1);
        }
        bool leftA = false;
        if (x1 - 1 >= 0)
        {
            leftA = !IsCollision(x1 - 1, y1);
        }

        if (x2 == x1 + 1 && y2 == y1 - 1)
            if (!topA || !rightA)
                return false;
        if (x2 == x1 + 1 && y2 == y1 + 1)
            if (!bottomA || !rightA)
                return false;
        if (x2 == x1 - 1 && y2 == y1 + 1)
            if (!bottomA || !leftA)
                return false;
        if (x2 == x1 - 1 && y2 == y1 - 1)
            if (!topA || !leftA)
                return false;

        return true;
    }

    public bool IsDiagonal(Point p1, Point p2)
    {
        return IsDiagonal(p1.X - p2.X, p1.Y - p2.Y);
    }

    public bool IsDiagonal(int x, int y)
    {
        // True only for the four unit diagonal offsets; larger offsets are never diagonal.
        if ((x == -1 & y == -1) | (x == 1 & y == -1) | (x == 1 & y == 1) | (x == -1 & y == 1))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>This method builds a new path from the nodes given by the pathfinding algorithm.
    /// This algorithm is not perfect as it currently stands, and can yield some strange, but not impossible paths.
    /// The algorithm works by taking the current point from the given nodeList, and testing it against all
    /// of the following points, moving along the list one at a time. As soon as it finds a point that is not between the
    /// current points, it adds the previous point to the new optimsed list, and starts the process again
    /// with that point as the new current point.</summary>
    /// <param name="nodes">List of nodes to optimise.</param>
    /// <returns>
    /// List of nodes that have been optimised.
    /// </returns>
    private PooledList<Point> OptimisePath(List<Point> nodes)
    {
        int nodesCount = nodes.Count;

        if (nodesCount == 0)
        {
            return new PooledList<Point>();
        }

        PooledList<Point> newPath = new PooledList<Point>(nodesCount);
        Point currentPoint = nodes[0];
        Point lastPoint = currentPoint;
        for (int i = 0; i < nodesCount; i++)
        {
            if (newPath.Count > nodes.Count)
            {
                Debug.LogError("Path optimisation failed, optimised path node count exceeded starting node count.");
                break;
            }
            currentPoint = nodes[i];
            if (i + 1 >= nodesCount)
            {
                newPath.Add(currentPoint);
                return newPath;
            }
            for (int q = i + 1; q < nodesCount; q++)
            {
                bool isWalkable = false;
                bool throughDiagonal = false;
                Point nextPoint = nodes[q];
                PointsBetween(currentPoint, nextPoint, out isWalkable, out throughDiagonal);
                if (isWalkable == false || throughDiagonal == true)
                {
                    newPath.Add(lastPoint);
                    //go back to the last point, so we don't miss the path
                    i = q - 2;
                    // Ends the inner loop so the outer loop restarts from the new position.
                    q = nodesCount;//in this case, i and q are poorly named
                }
                else //remember that this function calculates lineWalkable as if lastPoint and nextPoint are already in newPath
				//therefore, in this case, we are triggering the algorithm to continue, with newPath now containing the current
				//the cached lastPoint as well as the new points(ie: the new lastPoint) being considered
				{
					if (q == nodesCount - 1)
					{
						newPath.Add(nextPoint);
						return newPath;
					}
				}
                lastPoint = nextPoint;
            }
        }
        return newPath;
    }

    /// <summary>
    /// Returns the eight surrounding cells (four with skipDiagonals) with no bounds or collision
    /// check, so cells off the grid can be returned.
    /// </summary>
    public IEnumerable<Point> GetPointsAroundPoint(Point modelPoint, bool skipDiagonals = false)
    {
        HashSet<Point> points = new HashSet<Point>();

        int x = modelPoint.X;
        int y = modelPoint.Y;

        int startX = x - 1;
        int startY = y - 1;
        int endX = x + 1;
        int endY = y + 1;

        for (int i = startX; i <= endX; i++)
        {
            for (int j = startY; j <= endY; j++)
            {
                if (i == x && j == y)
                    continue;

                Point p = new Point(i, j);

                if (skipDiagonals)
                {
                    if (IsDiagonal(modelPoint, p))
                    {
                        continue;
                    }
                }

                points.Add(p);
            }
        }

        return points;
    }

    /// <summary>
    /// Like GetPointsAroundPoint but clamped to the grid, limited to walkable cells, and dropping
    /// diagonals that cut a blocked corner. It uses the permanent grid and blockedPoints, not the
    /// dynamic grid.
    /// </summary>
    public IEnumerable<Point> GetAccessiblePointsAroundPoint(Point modelPoint, HashSet<Point> blockedPoints = null, bool skipDiagonals = false)
    {
        HashSet<Point> points = new HashSet<Point>();

        int x = modelPoint.X;
        int y = modelPoint.Y;

        int startX = Mathf.Max(x - 1, 0);
        int startY = Mathf.Max(y - 1, 0);
        int endX = Mathf.Min(x + 1, cachedXBound);
        int endY = Mathf.Min(y + 1, cachedYBound);

        for (int i = startX; i <= endX; i++)
        {
            for (int j = startY; j <= endY; j++)
            {
                if (collisionGrid[i, j] == false)
                    continue;
                // CheckDiagonals runs before the self check; it returns true for the centre cell,
                // so the later check still drops it.
                if (!CheckDiagonals(x, y, i, j))
                    continue;
                if (i == x && j == y)
                    continue;

                Point p = new Point(i, j);

                if (skipDiagonals)
                {
                    if (IsDiagonal(modelPoint, p))
                    {
                        continue;
                    }
                }

                if (blockedPoints != null)
                {
                    if (blockedPoints.Contains(p))
                    {
                        continue;
                    }
                }

                points.Add(p);
            }
        }

        return points;
    }

    public bool IsBlocked(Point point, HashSet<Point> blockedPoints = null)
    {
        if (point.X < 0 || point.X > cachedXBound || point.Y < 0 || point.Y > cachedYBound)
            return true;

        if (collisionGrid[point.X, point.Y] == false)
            return true;

        if (blockedPoints != null)
        {
            if (blockedPoints.Contains(point))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines if one position is visible from another position in the level.
    /// </summary>
    /// <param name="from">Position to see from.</param>
    /// <param name="to">Position to see.</param>
    /// <param name="throughDiagonal">Whether or not it passed through a diagonal collision boundary, allowing things like only characters
    /// to be visible through these diagonals. Check this instead of return value for animal cognition - they already implicitly get the information
    /// from vision, so they should not be artificially held back from perceiving things.</param>
    /// <param name="occludedPoints">Points that are dynamically occluded that should prevent visibility in this run.</param>
    /// <returns>Is one point visible from another point.</returns>
    public bool IsVisible(Point from, Point to, out bool throughDiagonal, HashSet<Point> occludedPoints = null)
    {
        if (dynamicCollisionCaching)
        {
            //no need to handle caching here if using dynamic caching - is handled by user
            usingDynamicPoints = true;
        }
        else
        {
            this.usingDynamicPoints = occludedPoints != null;
            if (usingDynamicPoints == true)
            {
                previousDynamicPoints = dynamicPoints;
                dynamicPoints = occludedPoints;
                UpdateDynamicCollisionGrid(dynamicPoints, previousDynamicPoints);
            }
        }

        bool passed = false;

        PointsBetween(from, to, out passed, out throughDiagonal);

        return passed;
        
    }

    /// <summary>Checks whether the line between the specified two points on the collision grid is walkable.</summary>
    /// <param name="p1">First point.</param>
    /// <param name="p2">Second point.</param>
    /// <param name="isWalkable">Whether or not the points are connected, given that the first has already been walked.</param>
    /// <param name="throughDiagonal">Whether or not the supposedly valid walkable line cut through a diagonal.</param>
    private void PointsBetween(Point p1, Point p2, out bool isWalkable, out bool throughDiagonal)
    {
        // Reused results are reset first so no earlier outcome leaks into this check.
        visResults.IsWalkable = true;
        visResults.ThroughDiagonal = false;
        PointsBetween(null, p1, p2, visResults, false);
        isWalkable = visResults.IsWalkable;
        throughDiagonal = visResults.ThroughDiagonal;
    }

    /// <summary>Returns the points between the specified two on the collision grid. These two points are included in the resulting list,
    /// so The minimum length is two (unless they're the same point, and the minimum length is one).</summary>
    /// <param name="p1">First point.</param>
    /// <param name="p2">Second point.</param>
    public void PointsBetween(IList<Point> points, Point p1, Point p2, VisResults results = null, bool abortOnDiagonal = false, bool superCover = false, bool ignoreCollision = false)
    {

    //Initialize variables
    bool evaluateResults = results != null;
    bool buildList = points != null;

    if (buildList)
	{
		points.Clear();
	}
	
	int remainder = 0;
	int whole = 0;

	if (buildList)
	{
		points.Add(p1);
	}

    int x = p1.X;
    int y = p1.Y;

        //This is an integer representation of the slope for this line
    int dx = p2.X - p1.X;
    int dy = p2.Y - p1.Y;

    int yi = 1;
    int xi = 1;

    if (dy < 0)
    {
        yi = -1;
        dy = -dy;
    }
    if (dx < 0)
    {
        xi = -1;
        dx = -dx;
    }

    int dy2 = 2 * dy;
    int dx2 = 2 * dx;

        Point lp = p1; //Last point
        Point cp = lp; //Current point

        //Slope <= 1
    if (dx2 >= dy2)
    {
        remainder = whole = dx;
        for (int i = 0; i < dx; i++)
        {
            x += xi;
            whole += dy2;
            // whole starts at dx and gains 2 * dy per step. For dx = 4, dy = 1 it goes 6, 8, 10 >
            // 8, so y moves on the third x step.
            if (whole > dx2)
            {
                y += yi;
                whole -= dx2;

                if (superCover)
                {
                    Point p3 = new Point(x, y - yi);
                    Point p4 = new Point(x - xi, y);

                    bool collision3 = false;
                    bool collision4 = false;

                    // Comparing the error before and after the row change picks which side cell
                    // the line crossed; on an exact tie it crossed both.
                    if (whole + remainder < dx2)
                    {
                        collision3 = ignoreCollision ? false : IsCollision(p3.X, p3.Y);

                        if (buildList == true)
                        {
                            if (collision3 == false)
                            {
                                points.Add(p3);
                            }
                        }

                    }
                    else if (whole + remainder > dx2)
                    {
                        collision4 = ignoreCollision ? false : IsCollision(p4.X, p4.Y);

                        if (buildList == true)
                        {
                            if (collision4 == false)
                            {
                                points.Add(p4);
                            }
                        }
                    }
                    else
                    {
                        if (buildList)
                        {
                            collision3 = ignoreCollision ? false : IsCollision(p3.X, p3.Y);

                            if (collision3 == false)
                            {
                                points.Add(p3);
                            }

                            collision4 = ignoreCollision ? false : IsCollision(p4.X, p4.Y);

                            if (collision4 == false)
                            {
                                points.Add(p4);
                            }
                        }
                    }
                }
            }

            cp = new Point(x, y);

            if (!ignoreCollision && evaluateResults && IsCollision(cp.X, cp.Y))
            {
                results.IsWalkable = false;
                return;
            }

            if (!ignoreCollision && evaluateResults && !CheckDiagonals(lp.X, lp.Y, cp.X, cp.Y))
            {
                results.ThroughDiagonal = true;
                if (abortOnDiagonal)
                {
                    return;
                }
            }

            if (buildList)
            {
                points.Add(cp);
            }

            if (cp == p2)
            {
                break;
            }

            remainder = whole;
            lp = cp;
        }
    }
    else //Slope > 1
    {
        remainder = whole = dy;
        for (int i = 0; i < dy; i++)
        {
            y += yi;
            whole += dx2;
            if (whole > dy2)
            {
                x += xi;
                whole -= dy2;

                if (superCover)
                {
                    Point p3 = new Point(x - xi, y);
                    Point p4 = new Point(x, y - yi);

                    bool collision3 = false;
                    bool collision4 = false;

                    if (whole + remainder < dy2)
                    {
                        collision3 = ignoreCollision ? false : IsCollision(p3.X, p3.Y);

                        if (buildList == true)
                        {
                            if (collision3 == false)
                            {
                                points.Add(p3);
                            }
                        }
                    }
                    else if (whole + remainder > dy2)
                    {
                        collision4 = ignoreCollision ? false : IsCollision(p4.X, p4.Y);

                        if (buildList == true)
                        {
                            if (collision4 == false)
                            {
                                points.Add(p4);
                            }
                        }
                    }
                    else
                    {
                        if (buildList)
                        {
                            collision3 = ignoreCollision ? false : IsCollision(p3.X, p3.Y);

                            if (collision3 == false)
                            {
                                points.Add(p3);
                            }

                            collision4 = ignoreCollision ? false : IsCollision(p4.X, p4.Y);

                            if (collision4 == false)
                            {
                                points.Add(p4);
                            }
                        }
                    }
                }
            }

            cp = new Point(x, y);

            if (!ignoreCollision && evaluateResults && IsCollision(cp.X, cp.Y))
            {
                results.IsWalkable = false;
                return;
            }

            if (!ignoreCollision && evaluateResults && !CheckDiagonals(lp.X, lp.Y, cp.X, cp.Y))
            {
                results.ThroughDiagonal = true;
                if (abortOnDiagonal)
                {
                    return;
                }
            }

            if (buildList)
            {
                points.Add(new Point(x, y));
            }

            if (cp == p2)
            {
                break;
            }

            remainder = whole;
            lp = cp;
        }
    }

    // Reached only when every cell was walkable; earlier exits already set IsWalkable to false.
    if (evaluateResults)
    {
        results.IsWalkable = true;
    }
    }

    /// <summary>
    /// Starts a batch of grid edits. Updates are buffered so neighbour caches are rebuilt once at
    /// the end rather than per cell. Nested batches throw.
    /// </summary>
    public void BeginCollisionUpdate()
    {
        if (updatingCollision)
            throw (new Exception("Collision is already being updated!"));
        cachedCollisionChanges.Clear();
        updatingCollision = true;
    }

    public void EndCollisionUpdate()
    {
        if (updatingCollision == false)
            throw (new Exception("A collision update was not initiated!"));
        // Applies the buffered values, then rebuilds every node's neighbours. Cached recent routes
        // are cleared as well.
        recentPaths.Clear();
        oldestPaths.Clear();
        foreach (Point p in cachedCollisionChanges.Keys)
        {
            bool value = cachedCollisionChanges[p];
            collisionGrid[p.X, p.Y] = value;
        }
        PathNode.RebuildNeighbourCaches(this);
        updatingCollision = false;
    }

    public void QueueCollisionUpdate(int x, int y, bool unblocked)
    {
        QueueCollisionUpdate(new Point(x, y), unblocked);
    }

    public void QueueCollisionUpdate(Point point, bool unblocked)
    {
        if (updatingCollision == false)
            throw(new Exception("A collision update must be started before collision can be updated!"));

        int x = point.X;
        int y = point.Y;

        // A later change to the same cell replaces the earlier one.
        cachedCollisionChanges.Remove(point);

        if (x >= 0 && x <= cachedXBound && y >= 0 && y <= cachedYBound)
        {
            //store value so list is not locked during iteration
            cachedCollisionChanges.Add(point, unblocked);
        }
        else
        {
            // Rejects cells off the grid when queued, so EndCollisionUpdate never writes out of
            // range.
            throw (new Exception("Collision update is outside of collision grid bounds!"));
        }
    }

    /// <summary>
    /// Ordered pair: A to B and B to A are different cache keys.
    /// </summary>
    public struct PointPair : IEquatable<PointPair>
    {
        public readonly Point FirstPoint;
        public readonly Point SecondPoint;

        public PointPair(Point p1, Point p2)
        {
            FirstPoint = p1;
            SecondPoint = p2;
        }

        public override bool Equals(object o)
        {
            if (!(o is PointPair))
                return false;
            PointPair pp = (PointPair)o;
            return ((FirstPoint == pp.FirstPoint && SecondPoint == pp.SecondPoint));
        }

        public bool Equals(PointPair other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 23;
                hash = hash * 37 + FirstPoint.GetHashCode();
                hash = hash * 37 + SecondPoint.GetHashCode();
                return hash;
            }
        }

        public static bool operator ==(PointPair p1, PointPair p2)
        {
            return ((p1.FirstPoint == p2.FirstPoint) && (p1.SecondPoint == p2.SecondPoint));
        }
        public static bool operator !=(PointPair p1, PointPair p2)
        {
            return !(p1 == p2);
        }
    }

    /// <summary>
    /// Nodes are held in static tables shared by every PathFinder, so only one grid can be searched
    /// at a time and concurrent searches conflict.
    /// </summary>
    public class PathNode
    {
        private static PathNode[,] pathNodeCache;
        private static PathNode[] allNodes;
        private static int nodeCount;

        /// <summary>The grid locaiton represented by this node.</summary>
        public Point GridLocation;
        /// <summary>The parent path node - the node which lead to this node if we're following
        /// a successful path, and the node through which we expanded this node.</summary>
        public PathNode Parent;
        public PathNode[] Neighbours;
        public bool Blocked;
        public int h;
        public int f;
        public int g;
        public bool Closed;
        public bool InOpen;//is in PriorityQueue

        public PathNode(Point gridLocation)
        {
            GridLocation = gridLocation;
        }
        public PathNode(int x, int y)
        {
            GridLocation = new Point(x, y);
        }

        /// <summary>
        /// maxX and maxY are grid sizes, not upper bounds; this also builds the neighbour lists
        /// from the current collision grid.
        /// </summary>
        public static void Initialise(int maxX, int maxY, PathFinder pathFinder)
        {
            pathNodeCache = new PathNode[maxX, maxY];
            allNodes = new PathNode[maxX * maxY];
            int allIndex = 0;
            for (int i = 0; i < maxX; i++)
            {
                for (int j = 0; j < maxY; j++)
                {
                    pathNodeCache[i, j] = new PathNode(i, j);
                    allNodes[allIndex] = pathNodeCache[i, j];
                    allIndex++;
                }
            }
            nodeCount = allNodes.Length;
            BuildNeighbourCaches(pathNodeCache.GetUpperBound(0), pathNodeCache.GetUpperBound(1), pathFinder);
        }

        /// <summary>Must be called after collisionGrid changes to update the nodes.</summary>
        public static void RebuildNeighbourCaches(PathFinder pathFinder)
        {
            if (pathNodeCache != null)
            {
                BuildNeighbourCaches(pathNodeCache.GetUpperBound(0), pathNodeCache.GetUpperBound(1), pathFinder);
            }
        }

        private static void BuildNeighbourCaches(int boundsX, int boundsY, PathFinder pathFinder)
        {
            bool wasUsingDynamicPoints = pathFinder.usingDynamicPoints;
            pathFinder.usingDynamicPoints = false;
            for (int i = 0; i < nodeCount; i++)
            {
                PathNode node = allNodes[i];
                if (node.Neighbours != null)
                {
                    for (int j = 0; j < node.Neighbours.Length; j++)
                    {
                        node.Neighbours[j] = null;
                    }
                }
                else
                {
                    // Eight slots per node; unused slots stay null and searches skip them.
                    node.Neighbours = new PathNode[8];
                }

                int neighbourIndex = 0;
                int x = node.GridLocation.X;
                int y = node.GridLocation.Y;
                int startX = Mathf.Max(x - 1, 0);
                int startY = Mathf.Max(y - 1, 0);
                int endX = Mathf.Min(x + 1, boundsX);
                int endY = Mathf.Min(y + 1, boundsY);
                for (int p = startX; p <= endX; p++)
                {
                    for (int q = startY; q <= endY; q++)
                    {
                        // Neighbours are only walkable cells reachable without cutting a blocked
                        // corner, so searches on the permanent grid need no collision check.
                        if (pathFinder.CollisionGrid[p, q] == false)
                            continue;
                        if (!pathFinder.CheckDiagonals(x, y, p, q))
                            continue;
                        if (p == x && q == y)
                            continue;
                        node.Neighbours[neighbourIndex] = GetPathNode(p, q);
                        neighbourIndex++;
                    }
                }
            }
            pathFinder.usingDynamicPoints = wasUsingDynamicPoints;
        }

        public static PathNode GetPathNode(Point point)
        {
            return GetPathNode(point.X, point.Y);
        }

        public static PathNode GetPathNode(int x, int y)
        {
            // No bounds check, so points off the grid throw.
            return pathNodeCache[x, y];
        }

        public static void ResetNodes()
        {
            for (int i = 0; i < nodeCount; i++)
            {
                PathNode node = allNodes[i];
                node.Closed = false;
                node.InOpen = false;
                node.Parent = null;
            }
        }

        public override bool Equals(object obj)
        {
            // obj might be null or of a different type, which means we get null here
            PathNode node = obj as PathNode;
            if (node == null)
                return false;
            if (node.GridLocation == GridLocation)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Throws on a null argument.
        /// </summary>
        public bool Equals(PathNode node)
        {
            return node.GridLocation == GridLocation;
        }

        public override int GetHashCode()
        {
            return GridLocation.GetHashCode();
        }

        public static bool operator ==(PathNode a, PathNode b)
        {
            // Return true if the fields match:
            if ((object)a == null && (object)b == null)
            {
                return true;
            }
            else if ((object)a == null || (object)b == null)
            {
                return false;
            }
            return a.GridLocation == b.GridLocation;
        }

        public static bool operator !=(PathNode a, PathNode b)
        {
            return !(a == b);
        }
    }

    public class VisResults
    {
        public bool IsWalkable = true;
        public bool ThroughDiagonal;
    }
}
