/*
 * Scene component with an empty constructor and no members of its own.
 */
using UnityEngine;

public class AgentDebugger : MonoBehaviourBase
{
	public AgentDebugger()
	{
	}
}
