/*
 * Concrete user-interface object that adds nothing to its base.
 */
using UnityEngine;

public class GenericUserInterfaceObject : UserInterfaceObject
{
}
