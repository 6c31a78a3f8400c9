/*
 * Extension helpers that expose a DataTable's rows as LINQ sequences or collections, and pick one
 * row either uniformly through Unity's Random or weighted by an integer column.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Data;

public static class DataTableExtentions
{
	public static IEnumerable<DataRow> ToEnumerable(this DataTable dt)
	{
		return dt.Rows.Cast<DataRow>();
	}

	public static List<DataRow> ToList(this DataTable dt)
	{
		return dt.Rows.Cast<DataRow>().ToList();
	}

	public static HashSet<DataRow> ToHashSet(this DataTable dt)
	{
		return dt.Rows.Cast<DataRow>().ToHashSet();
	}

	public static DataRow GetRandomWeightedRow(this DataTable dt, string weightedCol = "weight")
	{
		// Each row's weight cell goes through Convert.ToInt32, so a cell that is not numeric makes
		// the call throw.
		return dt.ToEnumerable().RandomElementByWeight(row => System.Convert.ToInt32(row[weightedCol]));
	}

	public static DataRow GetRandomRow(this DataTable dt)
	{
		if (dt.Rows.Count == 0)
			return null;

		// The integer overload of Random.Range excludes its upper bound, so the index stays within
		// 0..Count-1.
		return dt.Rows[Random.Range(0, dt.Rows.Count)];
	}
}
