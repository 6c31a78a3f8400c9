/*
 * Carries one settable completion flag, which Milestone.IsComplete counts.
 */
#pragma warning disable 649
#pragma warning disable 169
#pragma warning disable 108
#pragma warning disable 114
using UnityEngine;

public class MilestoneTarget
{
	public bool IsComplete { get; set; }
}
