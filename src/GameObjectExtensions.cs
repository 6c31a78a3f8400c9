/*
 * Reparents the child's transform under the parent's, and Unity keeps the child's world position.
 */
using UnityEngine;

public static class GameObjectExtensions
{
    public static void AttachChild(this GameObject parent, GameObject child)
    {
        child.transform.parent = parent.transform;
    }
}
