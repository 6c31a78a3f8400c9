/*
 * Empty subclass that lets door code find hatch objects by component type.
 */
using UnityEngine;

public class DoorHatchUserInterfaceObject : UserInterfaceObject
{
}
