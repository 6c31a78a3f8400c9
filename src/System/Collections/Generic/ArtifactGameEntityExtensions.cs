/*
 * Groups artifact entities by each Type key in their model's ComponentsWithProperty. An artifact
 * goes into one list per key, so it can appear in several lists. Artifacts without keys appear in
 * none. Within each list, input order is kept.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace System.Collections.Generic
{
    public static class ArtifactGameEntityExtensions
    {
        public static Dictionary<Type, List<ArtifactGameEntity>> SplitByArtifactProperties(this IEnumerable<ArtifactGameEntity> artifacts)
        {
            Dictionary<Type, List<ArtifactGameEntity>> rtn = new Dictionary<Type, List<ArtifactGameEntity>>();
            foreach (ArtifactGameEntity artifact in artifacts)
            {
                var keys = artifact.GetGameModel<ArtifactGameModel>().ComponentsWithProperty.Keys;
                foreach (Type id in keys)
                {
                    if (!rtn.ContainsKey(id))
                    {
                        rtn.Add(id, new List<ArtifactGameEntity>());
                    }

                    rtn[id].Add(artifact);
                }
            }
            return rtn;
        }
    }
}
