/*
 * Marks fields as root game state objects; the attribute carries no data.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

[AttributeUsage(AttributeTargets.Field)]
public class RootGameStateObject : System.Attribute
{
    public RootGameStateObject()
    {
    }
}
