using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's grid search as LocationGameEntity uses it: a collision grid (true is walkable), and
/// the cells other entities stand on passed as blocked points.
/// </summary>
public class PathFinderTests
{
	[Fact]
	public void ShortestPathGoesAroundBlockedCellsAndNoneWhenWalledOff()
	{
		PathFinder finder = new PathFinder();
		finder.CollisionGrid = OpenGrid(5, 5);
		Point start = new Point(0, 2);
		Point end = new Point(4, 2);

		// Open floor: the straight row, start included.
		List<Point> straight = finder.CreatePath(start, end, false).ToList();
		Assert.Equal(Enumerable.Range(0, 5).Select(x => new Point(x, 2)), straight);

		// A cell blocked in the middle: the cheapest way round (two diagonals, two straights, no
		// corner cut past the blocked cell).
		HashSet<Point> blocked = new HashSet<Point> { new Point(2, 2) };
		List<Point> detour = finder.CreatePath(start, end, false, blocked).ToList();
		Assert.Equal(start, detour.First());
		Assert.Equal(end, detour.Last());
		Assert.DoesNotContain(new Point(2, 2), detour);
		Assert.Equal(48, Cost(detour));

		// A wall across the grid: no path.
		bool[,] walled = OpenGrid(5, 5);
		for (int y = 0; y < 5; y++)
		{
			walled[2, y] = false;
		}
		finder.CollisionGrid = walled;
		Assert.Empty(finder.CreatePath(start, end, false, new HashSet<Point>()));
	}

	/// <summary>
	/// The room route search as LocationGameEntity.GetPartitionsBetweenPartitions builds it: rooms
	/// at their centres, distances between centres times 100. The route is the shortest one, not
	/// the one through the room nearest the start, and the far end of a chain of rooms is reached.
	/// </summary>
	[Fact]
	public void TheRoomRouteIsTheShortestAndReachesTheEndOfAChain()
	{
		Dictionary<string, Vector2> centres = new Dictionary<string, Vector2>
		{
			{ "start", new Vector2(0, 0) }, { "near", new Vector2(0, 9) }, { "short", new Vector2(5, 1) }, { "end", new Vector2(10, 0) }, { "beyond", new Vector2(20, 0) },
		};
		Dictionary<string, string[]> links = new Dictionary<string, string[]>
		{
			{ "start", new[] { "near", "short" } }, { "near", new[] { "start", "end" } }, { "short", new[] { "start", "end" } },
			{ "end", new[] { "near", "short", "beyond" } }, { "beyond", new[] { "end" } },
		};
		DijkstraSolver<string> solver = new DijkstraSolver<string>(centres.Keys.ToArray(), x => links[x], (x, y) => (int)(Vector2.Distance(centres[x], centres[y]) * 100f));
		Assert.Equal(new[] { "short", "end" }, solver.GetShortestPath("start", "end"));
		Assert.Equal(new[] { "end", "beyond" }, solver.GetShortestPath("short", "beyond"));
	}

	static bool[,] OpenGrid(int width, int height)
	{
		bool[,] grid = new bool[width, height];
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				grid[x, y] = true;
			}
		}
		return grid;
	}

	// 10 a straight step, 14 a diagonal one; every step goes to a neighbouring cell.
	static int Cost(List<Point> path)
	{
		int cost = 0;
		for (int i = 1; i < path.Count; i++)
		{
			int dx = System.Math.Abs(path[i].X - path[i - 1].X);
			int dy = System.Math.Abs(path[i].Y - path[i - 1].Y);
			Assert.True(dx <= 1 && dy <= 1 && dx + dy > 0, "Not a step: " + path[i - 1] + " to " + path[i]);
			cost += dx + dy == 2 ? 14 : 10;
		}
		return cost;
	}
}
