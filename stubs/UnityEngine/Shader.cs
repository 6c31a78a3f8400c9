// Stand-in for the Unity engine: not the engine. A shader is a name; it compiles and runs nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>(StringComparer.Ordinal);

        private Shader()
        {
        }

        /// <summary>
        /// Gives each property name a number of its own, the same number for the same name for
        /// as long as the program runs.
        /// </summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds.Add(name, id);
                }
                return id;
            }
        }
    }
}
