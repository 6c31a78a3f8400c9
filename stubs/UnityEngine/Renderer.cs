// Stand-in for the Unity engine: not the engine. A renderer keeps its material, property block and on/off
// state and draws nothing; its bounds come from its mesh and transform.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material sharedMaterialValue;
        private bool materialIsInstance;

        /// <summary>The values last given with SetPropertyBlock, kept apart from the block given.</summary>
        internal readonly MaterialPropertyBlock PropertyBlock = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        /// <summary>Whether any camera sees the renderer; here, whether it is on and its object is active.</summary>
        public bool isVisible
        {
            get { return enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        /// <summary>The material as given, shared with whatever else uses it.</summary>
        public Material sharedMaterial
        {
            get { return sharedMaterialValue; }
            set
            {
                sharedMaterialValue = value;
                materialIsInstance = false;
            }
        }

        /// <summary>
        /// The renderer's own material: the first read makes a copy of the shared material that
        /// only this renderer uses, as the engine does.
        /// </summary>
        public Material material
        {
            get
            {
                if (!materialIsInstance && sharedMaterialValue != null)
                {
                    Material instance = new Material(sharedMaterialValue);
                    instance.name = sharedMaterialValue.name + " (Instance)";
                    sharedMaterialValue = instance;
                    materialIsInstance = true;
                }
                return sharedMaterialValue;
            }
            set
            {
                sharedMaterialValue = value;
                materialIsInstance = value != null;
            }
        }

        /// <summary>Box around the renderer in world space.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        /// <summary>Takes a copy of the block's values, to be drawn with in place of the material's.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            PropertyBlock.Values.Clear();
            if (properties != null)
            {
                PropertyBlock.Values.CopyFrom(properties.Values);
            }
        }

        /// <summary>The world box around a mesh's own bounds, placed by this renderer's transform.</summary>
        protected Bounds WorldBounds(Mesh mesh)
        {
            if (mesh == null)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            return transform.WorldBounds(mesh.bounds.center, mesh.bounds.extents);
        }
    }
}
