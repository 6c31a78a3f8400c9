/*
 * Empty state: every GameState hook keeps its do-nothing default.
 */
using UnityEngine;

public class NoGameState : GameState
{
}
