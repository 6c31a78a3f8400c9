// Stand-in for the Unity engine: not the engine. A mesh keeps its vertices, triangles, normals, texture
// coordinates and bone weights, and works out its bounds and normals from them; it is never drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] verticesData = new Vector3[0];
        private int[] trianglesData = new int[0];
        private Vector3[] normalsData = new Vector3[0];
        private Vector2[] uvData = new Vector2[0];
        private BoneWeight[] boneWeightsData = new BoneWeight[0];

        /// <summary>A copy of the vertex positions; setting takes a copy.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])verticesData.Clone(); }
            set { verticesData = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        /// <summary>A copy of the vertex indices, three to a triangle. Setting them works out the bounds again, as the engine does.</summary>
        public int[] triangles
        {
            get { return (int[])trianglesData.Clone(); }
            set
            {
                trianglesData = value != null ? (int[])value.Clone() : new int[0];
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalsData.Clone(); }
            set { normalsData = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvData.Clone(); }
            set { uvData = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public BoneWeight[] boneWeights
        {
            get { return (BoneWeight[])boneWeightsData.Clone(); }
            set { boneWeightsData = value != null ? (BoneWeight[])value.Clone() : new BoneWeight[0]; }
        }

        public int vertexCount
        {
            get { return verticesData.Length; }
        }

        /// <summary>Box around the vertices in the mesh's own space, as last worked out or set.</summary>
        public Bounds bounds { get; set; }

        /// <summary>Sets the bounds to the smallest box holding every vertex.</summary>
        public void RecalculateBounds()
        {
            if (verticesData.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = verticesData[0];
            Vector3 max = verticesData[0];
            for (int i = 1; i < verticesData.Length; i++)
            {
                Vector3 v = verticesData[i];
                if (v.x < min.x) min.x = v.x;
                if (v.y < min.y) min.y = v.y;
                if (v.z < min.z) min.z = v.z;
                if (v.x > max.x) max.x = v.x;
                if (v.y > max.y) max.y = v.y;
                if (v.z > max.z) max.z = v.z;
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Sets each vertex normal to the normalised sum of the faces it belongs to, each face
        /// counted by its area.
        /// </summary>
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[verticesData.Length];
            for (int i = 0; i + 2 < trianglesData.Length; i += 3)
            {
                int a = trianglesData[i];
                int b = trianglesData[i + 1];
                int c = trianglesData[i + 2];
                if (a >= sums.Length || b >= sums.Length || c >= sums.Length)
                {
                    continue;
                }
                Vector3 ab = verticesData[b] - verticesData[a];
                Vector3 ac = verticesData[c] - verticesData[a];
                Vector3 face = new Vector3(ab.y * ac.z - ab.z * ac.y, ab.z * ac.x - ab.x * ac.z, ab.x * ac.y - ab.y * ac.x);
                sums[a] += face;
                sums[b] += face;
                sums[c] += face;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            normalsData = sums;
        }

        /// <summary>Reorders the data for drawing in the engine; here nothing is drawn, so nothing changes.</summary>
        public void Optimize()
        {
        }

        /// <summary>
        /// Replaces this mesh's data by that of the given meshes one after another, moving each by
        /// its matrix when useMatrices is set. Submeshes are not kept apart here, so
        /// mergeSubMeshes changes nothing.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            int vertexTotal = 0;
            int indexTotal = 0;
            bool allNormals = true;
            bool allUv = true;
            foreach (CombineInstance instance in combine)
            {
                if (instance.mesh == null)
                {
                    continue;
                }
                vertexTotal += instance.mesh.verticesData.Length;
                indexTotal += instance.mesh.trianglesData.Length;
                allNormals &= instance.mesh.normalsData.Length == instance.mesh.verticesData.Length;
                allUv &= instance.mesh.uvData.Length == instance.mesh.verticesData.Length;
            }

            Vector3[] newVertices = new Vector3[vertexTotal];
            Vector3[] newNormals = allNormals ? new Vector3[vertexTotal] : new Vector3[0];
            Vector2[] newUv = allUv ? new Vector2[vertexTotal] : new Vector2[0];
            int[] newTriangles = new int[indexTotal];
            int vertexOffset = 0;
            int indexOffset = 0;
            foreach (CombineInstance instance in combine)
            {
                Mesh part = instance.mesh;
                if (part == null)
                {
                    continue;
                }
                for (int i = 0; i < part.verticesData.Length; i++)
                {
                    Vector3 vertex = part.verticesData[i];
                    newVertices[vertexOffset + i] = useMatrices ? instance.transform.MultiplyPoint3x4(vertex) : vertex;
                    if (allNormals)
                    {
                        Vector3 normal = part.normalsData[i];
                        newNormals[vertexOffset + i] = useMatrices ? instance.transform.MultiplyVector(normal).normalized : normal;
                    }
                    if (allUv)
                    {
                        newUv[vertexOffset + i] = part.uvData[i];
                    }
                }
                for (int i = 0; i < part.trianglesData.Length; i++)
                {
                    newTriangles[indexOffset + i] = part.trianglesData[i] + vertexOffset;
                }
                vertexOffset += part.verticesData.Length;
                indexOffset += part.trianglesData.Length;
            }

            verticesData = newVertices;
            normalsData = newNormals;
            uvData = newUv;
            boneWeightsData = new BoneWeight[0];
            trianglesData = newTriangles;
            RecalculateBounds();
        }
    }
}
