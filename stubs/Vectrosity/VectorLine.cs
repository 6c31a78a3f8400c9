// Stand-in for the Vectrosity add-on: not the add-on. A line keeps its points, colours and widths by index,
// its draw range and settings, and an object with a MeshFilter and MeshRenderer standing for it in the scene;
// the Draw calls build no mesh and draw nothing. Splines and points along the line are worked out as the add-on does.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Vectrosity
{
    public class VectorLine
    {
        /// <summary>The object every line is put under by AttachToVectorLineHolder.</summary>
        private static GameObject holder;

        private readonly LineType lineType;
        private Material lineMaterial;
        private bool isActive = true;
        // One colour and one width per point, which leaves room for the segment indices of a line of
        // either type (a line has fewer segments than points).
        private Color32[] colors;
        private float[] widths;

        public VectorLine(string name, Vector3[] points, Material material, float width)
            : this(name, points, Color.white, material, width, LineType.Discrete, Joins.None)
        {
        }

        public VectorLine(string name, Vector3[] points, Color color, Material material, float width)
            : this(name, points, color, material, width, LineType.Discrete, Joins.None)
        {
        }

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
            : this(name, points, Color.white, material, width, lineType, Joins.None)
        {
        }

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
            : this(name, points, Color.white, material, width, lineType, joins)
        {
        }

        private VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            this.lineType = lineType;
            this.joins = joins;
            lineWidth = width;
            points3 = points ?? new Vector3[0];

            vectorObject = new GameObject(name);
            vectorObject.AddComponent<MeshFilter>();
            vectorObject.AddComponent<MeshRenderer>();
            this.material = material;

            colors = new Color32[points3.Length];
            SetColor(color);
            widths = new float[points3.Length];
            for (int i = 0; i < widths.Length; i++)
            {
                widths[i] = width;
            }
            ResetDrawRange();
        }

        public string name { get; set; }

        /// <summary>The points of the line, in the space of vectorObject. The array itself is handed out, so points can be set in place.</summary>
        public Vector3[] points3 { get; private set; }

        /// <summary>The object standing for the line in the scene, with a MeshFilter and a MeshRenderer.</summary>
        public GameObject vectorObject { get; private set; }

        public Joins joins { get; set; }

        /// <summary>Width in pixels that segments have unless SetWidth gave them their own.</summary>
        public float lineWidth { get; set; }

        public Material material
        {
            get { return lineMaterial; }
            set
            {
                lineMaterial = value;
                vectorObject.GetComponent<MeshRenderer>().sharedMaterial = value;
            }
        }

        /// <summary>Whether the line is shown: turns its renderer on or off.</summary>
        public bool active
        {
            get { return isActive; }
            set
            {
                isActive = value;
                vectorObject.GetComponent<MeshRenderer>().enabled = value;
            }
        }

        /// <summary>The layer of the line's object.</summary>
        public int layer
        {
            get { return vectorObject.layer; }
            set { vectorObject.layer = value; }
        }

        public Camera renderCamera { get; set; }

        public bool continuousTexture { get; set; }

        public bool smoothWidth { get; set; }

        public float maxWeldDistance { get; set; }

        /// <summary>Index of the first point drawn.</summary>
        public int drawStart { get; set; }

        /// <summary>Index of the last point drawn.</summary>
        public int drawEnd { get; set; }

        /// <summary>Index of the first point to update on the next draw.</summary>
        public int minDrawIndex { get; set; }

        /// <summary>Index of the last point to update on the next draw.</summary>
        public int maxDrawIndex { get; set; }

        /// <summary>Puts every line's object under one holder object in the scene.</summary>
        public void AttachToVectorLineHolder()
        {
            if (holder == null)
            {
                holder = new GameObject("VectorLine holder");
            }
            vectorObject.transform.parent = holder.transform;
        }

        /// <summary>Destroys the line's object and clears the reference to the line.</summary>
        public static void Destroy(ref VectorLine line)
        {
            if (line == null)
            {
                return;
            }
            if (line.vectorObject != null)
            {
                Object.Destroy(line.vectorObject);
            }
            line = null;
        }

        /// <summary>Draws the line in the scene in the add-on; here nothing is built or drawn.</summary>
        public void Draw3D(Camera camera = null, bool updateTris = false)
        {
        }

        /// <summary>Draws the line at a fixed pixel width facing a direction in the add-on; here nothing is built or drawn.</summary>
        public void DrawFixed3D(Vector3 normal, float pixelSize)
        {
        }

        /// <summary>Sets the colour of the whole line.</summary>
        public void SetColor(Color color)
        {
            Color32 value = color;
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = value;
            }
        }

        /// <summary>Sets the colour of one segment.</summary>
        public void SetColor(Color color, int index)
        {
            colors[index] = color;
        }

        /// <summary>Sets the width in pixels of one segment.</summary>
        public void SetWidth(float width, int index)
        {
            widths[index] = width;
        }

        /// <summary>
        /// Gives the line a new number of points, keeping those that still fit with their colours
        /// and widths; new ones take the first colour and the line width. The draw range then
        /// covers the whole line again.
        /// </summary>
        public void Resize(int newCount)
        {
            Vector3[] points = points3;
            Array.Resize(ref points, newCount);
            points3 = points;

            int oldCount = colors.Length;
            Color32 firstColor = oldCount > 0 ? colors[0] : (Color32)Color.white;
            Array.Resize(ref colors, newCount);
            Array.Resize(ref widths, newCount);
            for (int i = oldCount; i < newCount; i++)
            {
                colors[i] = firstColor;
                widths[i] = lineWidth;
            }
            ResetDrawRange();
        }

        /// <summary>Sets every point to zero.</summary>
        public void ZeroPoints()
        {
            ZeroPoints(0, points3.Length);
        }

        /// <summary>Sets the points from startIndex up to, not including, endIndex to zero.</summary>
        public void ZeroPoints(int startIndex, int endIndex)
        {
            int end = Math.Min(endIndex, points3.Length);
            for (int i = Math.Max(0, startIndex); i < end; i++)
            {
                points3[i] = Vector3.zero;
            }
        }

        /// <summary>
        /// Fills the points with a Catmull-Rom spline through the given points, in the given
        /// number of segments: segments + 1 points for a continuous line, two per segment for a
        /// discrete one. A looped spline runs from the last point back to the first.
        /// </summary>
        public void MakeSpline(Vector3[] splinePoints, int segments, bool loop = false)
        {
            int needed = lineType == LineType.Continuous ? segments + 1 : segments * 2;
            if (splinePoints == null || splinePoints.Length < 2 || segments < 1 || needed > points3.Length)
            {
                Debug.LogError("VectorLine.MakeSpline: the line has too few points for " + segments + " segments, or the spline has fewer than two points.");
                return;
            }
            int sections = loop ? splinePoints.Length : splinePoints.Length - 1;
            if (lineType == LineType.Continuous)
            {
                for (int i = 0; i <= segments; i++)
                {
                    points3[i] = SplinePoint(splinePoints, sections, loop, (float)i / segments);
                }
            }
            else
            {
                for (int i = 0; i < segments; i++)
                {
                    points3[i * 2] = SplinePoint(splinePoints, sections, loop, (float)i / segments);
                    points3[i * 2 + 1] = SplinePoint(splinePoints, sections, loop, (float)(i + 1) / segments);
                }
            }
        }

        /// <summary>The point at a fraction (0 to 1) of the way along the line's segments, measured by length.</summary>
        public Vector3 GetPoint3D01(float distance)
        {
            if (points3.Length == 0)
            {
                return Vector3.zero;
            }
            float total = 0f;
            int step = lineType == LineType.Continuous ? 1 : 2;
            for (int i = 0; i + 1 < points3.Length; i += step)
            {
                total += (points3[i + 1] - points3[i]).magnitude;
            }
            float remaining = Mathf.Clamp01(distance) * total;
            for (int i = 0; i + 1 < points3.Length; i += step)
            {
                float length = (points3[i + 1] - points3[i]).magnitude;
                if (remaining <= length && length > 0f)
                {
                    return points3[i] + (points3[i + 1] - points3[i]) * (remaining / length);
                }
                remaining -= length;
            }
            return points3[points3.Length - 1];
        }

        private void ResetDrawRange()
        {
            drawStart = 0;
            drawEnd = Math.Max(0, points3.Length - 1);
            minDrawIndex = 0;
            maxDrawIndex = Math.Max(0, points3.Length - 1);
        }

        /// <summary>Catmull-Rom point at a fraction t (0 to 1) of the whole spline.</summary>
        private static Vector3 SplinePoint(Vector3[] points, int sections, bool loop, float t)
        {
            float position = t * sections;
            int section = Math.Min((int)position, sections - 1);
            float u = position - section;
            Vector3 p0 = ControlPoint(points, section - 1, loop);
            Vector3 p1 = ControlPoint(points, section, loop);
            Vector3 p2 = ControlPoint(points, section + 1, loop);
            Vector3 p3 = ControlPoint(points, section + 2, loop);
            float u2 = u * u;
            float u3 = u2 * u;
            return (p1 * 2f + (p2 - p0) * u + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * u2 + (p1 * 3f - p0 - p2 * 3f + p3) * u3) * 0.5f;
        }

        /// <summary>A control point, wrapped round for a loop or held at the ends otherwise.</summary>
        private static Vector3 ControlPoint(Vector3[] points, int index, bool loop)
        {
            if (loop)
            {
                return points[((index % points.Length) + points.Length) % points.Length];
            }
            return points[Math.Max(0, Math.Min(points.Length - 1, index))];
        }
    }
}
