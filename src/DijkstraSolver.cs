/*
 * Finds the cheapest route between two nodes of a graph whose neighbours and edge weights come
 * from caller callbacks. The constructor sizes per-node distance and predecessor tables once. Each
 * GetShortestPath call resets them, expands nodes in order of distance from the start using the
 * priority queue, then follows predecessors back from the end node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>A utility for solving shortest path problems using Dijkstra's algorithm. </summary>
/// <remarks>See http://en.wikipedia.org/wiki/Dijkstra%27s_algorithm. </remarks>
public class DijkstraSolver<T> where T : class
{
    private T[] nodes;
    private Func<T, T, int> distanceFunction;
    private Func<T, IList<T>> neighbourFunction;

    private Dictionary<T, int> distancesCache;
    private Dictionary<T, T> previousCache;
    private PriorityQueue<T> queue;
    private HashSet<T> closed;
    private List<T> path;
    private T @null;

    public DijkstraSolver(IList<T> nodeCollection, Func<T, IList<T>> getNeighbours, Func<T, T, int> getDistance)
    {
        // Only nodes in this collection are reset between searches; each starts at int.MaxValue
        // with no predecessor.
        nodes = nodeCollection.ToArray();
        distanceFunction = getDistance;
        neighbourFunction = getNeighbours;

        distancesCache = new Dictionary<T, int>(nodes.Length);
        previousCache = new Dictionary<T, T>(nodes.Length);

        for (int i = 0; i < nodes.Length; i++)
        {
            distancesCache.Add(nodes[i], int.MaxValue);
            previousCache.Add(nodes[i], null);
        }

        queue = new PriorityQueue<T>(nodes.Length);
        path = new List<T>(nodes.Length);
        closed = new HashSet<T>(nodes);
        @null = null;
    }

    private void ResetCaches()
    {
        for (int i = 0; i < nodes.Length; i++)
        {
            T node = nodes[i];
            distancesCache[node] = int.MaxValue;
            previousCache[node] = @null;
        }
        queue.Clear();
        closed.Clear();
        path.Clear();
    }

    public T[] GetShortestPath(T startNode, T endNode, IList<T> closedNodes = null)
    {
        // Must run first, or distances and predecessors from the previous search would decide this
        // one.
        ResetCaches();

        // Caller-supplied closed nodes are never entered, so they act as blocked.
        if (closedNodes != null)
            closed.UnionWith(closedNodes);

        T currentNode = startNode;
        closed.Add(currentNode);
        distancesCache[currentNode] = 0;
        queue.Enqueue(currentNode, 0);
        bool endNodeFound = false;

        while (queue.Count > 0)
        {
            currentNode = queue.Dequeue();
            closed.Add(currentNode);
			if (currentNode == endNode)
			{
				endNodeFound = true;
				break;
			}
            IList<T> neighbours = neighbourFunction(currentNode);
			for (int n = 0; n < neighbours.Count; n++)
			{
				T nearNode = neighbours[n];
				
				if (closed.Contains(nearNode))
					continue;
				
				// The queue priority is the distance from startNode along the route through
				// currentNode, summing distanceFunction over each edge.
				int distance = distancesCache[currentNode] + distanceFunction(currentNode, nearNode);
				int knownDistance;
				// TryGetValue fails for a neighbour outside the constructor's collection, which is
				// then queued and added. Example: current at 5 plus edge 3 gives 8, replacing a
				// known 10; an older queue entry for that node may remain.
				if (!distancesCache.TryGetValue(nearNode, out knownDistance) || distance < knownDistance)
				{
					queue.Enqueue(nearNode, distance);
					distancesCache[nearNode] = distance;
					previousCache[nearNode] = currentNode;
				}
			}
        }
		
		//return empty array if we didn't find a path
		if (endNodeFound == false)
		{
			// An unreachable end node gives an empty array.
			return new T[0];
		}
		
        // The walk stops at startNode, whose predecessor is null, so the result includes endNode
        // but not startNode. When start equals end the array is empty.
        currentNode = endNode;
        while (previousCache[currentNode] != @null)
        {
            path.Add(currentNode);
            currentNode = previousCache[currentNode];
        }

        path.SlimReverse();

        return path.ToArray();
    }
}
