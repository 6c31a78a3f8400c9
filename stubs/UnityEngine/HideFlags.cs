// Stand-in for the Unity engine: not the engine. HideFlags: editor visibility and saving of an object.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        DontSaveInEditor = 4,
        NotEditable = 8,
        HideAndDontSave = 61,
    }
}
