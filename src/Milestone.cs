/*
 * A milestone tree: completion comes from its targets, and activity from its child milestones.
 */
#pragma warning disable 649
#pragma warning disable 169
#pragma warning disable 108
#pragma warning disable 114
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class Milestone
{
	public List<Milestone>	ChildMilestones = new List<Milestone>();
	public List<MilestoneTarget> 	Targets = new List<MilestoneTarget>();
	public bool	IsDiscovered { get; set; }
	/// <summary>
	/// Needs a discovered, unfinished milestone with at least one child, every one of them
	/// complete.
	/// </summary>
	public bool IsActive { get { return (IsDiscovered == true && IsComplete == false 
		&& ChildMilestones.Count > 0 && ChildMilestones.Count == ChildMilestones.Count(r => r.IsComplete)); } 
	}
	/// <summary>
	/// An empty Targets list gives 0 == 0, so the milestone counts as complete.
	/// </summary>
	public bool IsComplete { get { return Targets.Count(t => t.IsComplete == true) == Targets.Count; }}
}
