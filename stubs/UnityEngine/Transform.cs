// Stand-in for the Unity engine: not the engine. Transform: an object's position, rotation and scale,
// relative to its parent, and its place in the hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Vector3 ownLocalPosition = Vector3.zero;
        private Quaternion ownLocalRotation = Quaternion.identity;
        private Vector3 ownLocalScale = Vector3.one;
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return ownLocalPosition; }
            set { ownLocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return ownLocalRotation; }
            set { ownLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return ownLocalScale; }
            set { ownLocalScale = value; }
        }

        public Vector3 position
        {
            get
            {
                return parentTransform == null ? ownLocalPosition : parentTransform.TransformPoint(ownLocalPosition);
            }
            set
            {
                ownLocalPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
            }
        }

        public Quaternion rotation
        {
            get
            {
                return parentTransform == null ? ownLocalRotation : parentTransform.rotation * ownLocalRotation;
            }
            set
            {
                ownLocalRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
            }
        }

        public Vector3 localEulerAngles
        {
            get { return ownLocalRotation.eulerAngles; }
            set { ownLocalRotation = Quaternion.Euler(value); }
        }

        // The world scale, as near as a vector can tell it.
        internal Vector3 lossyScale
        {
            // Internal here, so only code of this stub can read it; in Unity lossyScale is a
            // public read-only property of every transform.
            get
            {
                return parentTransform == null ? ownLocalScale : Vector3.Scale(parentTransform.lossyScale, ownLocalScale);
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(ownLocalPosition, ownLocalRotation, ownLocalScale);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 inverseLocal = Matrix4x4.Scale(Reciprocal(ownLocalScale))
                    * Matrix4x4.Rotate(Quaternion.Inverse(ownLocalRotation))
                    * Matrix4x4.Translate(-ownLocalPosition);
                return parentTransform == null ? inverseLocal : inverseLocal * parentTransform.worldToLocalMatrix;
            }
        }

        private static Vector3 Reciprocal(Vector3 v)
        {
            return new Vector3(v.x == 0f ? 0f : 1f / v.x, v.y == 0f ? 0f : 1f / v.y, v.z == 0f ? 0f : 1f / v.z);
        }

        // From this transform's space to world space.
        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 world = ownLocalRotation * Vector3.Scale(ownLocalScale, point) + ownLocalPosition;
            return parentTransform == null ? world : parentTransform.TransformPoint(world);
        }

        // From world space to this transform's space.
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            local = Quaternion.Inverse(ownLocalRotation) * (local - ownLocalPosition);
            return Vector3.Scale(Reciprocal(ownLocalScale), local);
        }

        // A world direction in this transform's space (rotation only).
        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        // Turns by the Euler angles (degrees) about the transform's own axes.
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            ownLocalRotation = ownLocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        // Turns the forward axis towards the point, keeping up as near to world up as it can.
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
                rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        public void LookAt(Transform target)
        {
            if (target != null)
                LookAt(target.position);
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        // Moves the transform under a new parent (null: to the root), keeping its world
        // position, rotation and scale when worldPositionStays is true.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform)
                return;
            for (Transform t = newParent; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot make " + name + " a child of itself or of its own children.");
                    return;
                }
            }
            GameObject owner = gameObject;
            bool wasActive = owner.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                ownLocalScale = newParent == null ? worldScale : Vector3.Scale(worldScale, Reciprocal(newParent.lossyScale));
            }
            if (owner.activeInHierarchy != wasActive)
                owner.ActiveInHierarchyChanged();
        }

        // Takes the transform out of its parent's list without any other change (when it is destroyed).
        internal void DetachFromParent()
        {
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = null;
        }

        public int childCount
        {
            get { return children.Count; }
        }

        // The world box around a local box (centre and half size) as this transform places its corners.
        internal Bounds WorldBounds(Vector3 centre, Vector3 extents)
        {
            Bounds world = new Bounds(TransformPoint(centre - extents), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
            {
                world.Encapsulate(TransformPoint(new Vector3(
                    centre.x + ((corner & 1) == 0 ? -extents.x : extents.x),
                    centre.y + ((corner & 2) == 0 ? -extents.y : extents.y),
                    centre.z + ((corner & 4) == 0 ? -extents.z : extents.z))));
            }
            return world;
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here, where
            // Unity throws its own UnityException saying the transform child is out of bounds.
            return children[index];
        }

        // A child by name; a path such as "a/b" goes down through children. Null when none.
        public Transform Find(string childName)
        {
            Transform current = this;
            foreach (string part in childName.Split('/'))
            {
                Transform found = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        found = child;
                        break;
                    }
                }
                if (found == null)
                    return null;
                current = found;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(children).GetEnumerator();
        }
    }
}
