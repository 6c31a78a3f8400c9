// Stand-in for the TextMesh Pro add-on: not the add-on. Keeps the text and colours set on it and lays the text
// out only as far as its size goes: every character is taken as half the font's em wide, every line as 1.2 em
// high, the text starting at the object's origin and growing to the right. The quad of that size is kept as the
// mesh of the MeshFilter beside it, so the MeshRenderer's bounds follow the text; no glyph is drawn.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        /// <summary>World units per point of font size, as the add-on scales text that is not on a canvas.</summary>
        private const float unitsPerPoint = 0.1f;
        private const float advancePerEm = 0.5f;
        private const float lineHeightPerEm = 1.2f;

        private static readonly Regex richTextTag = new Regex("<[^>]*>", RegexOptions.CultureInvariant);

        private string textValue = string.Empty;
        private float fontSizeValue = 36f;

        public string text
        {
            get { return textValue; }
            set
            {
                textValue = value ?? string.Empty;
                ForceMeshUpdate();
            }
        }

        public float fontSize
        {
            get { return fontSizeValue; }
            set
            {
                fontSizeValue = value;
                ForceMeshUpdate();
            }
        }

        public Color color { get; set; } = Color.white;

        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);

        /// <summary>Box around the laid-out text, in the object's own space.</summary>
        public Bounds bounds
        {
            get
            {
                string[] lines = richTextTag.Replace(textValue, string.Empty).Split('\n');
                int longest = 0;
                foreach (string line in lines)
                {
                    longest = Math.Max(longest, line.TrimEnd('\r').Length);
                }
                if (longest == 0 && lines.Length == 1)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                float em = fontSizeValue * unitsPerPoint;
                float width = longest * advancePerEm * em;
                float height = lines.Length * lineHeightPerEm * em;
                return new Bounds(new Vector3(width * 0.5f, 0f, 0f), new Vector3(width, height, 0f));
            }
        }

        /// <summary>The MeshRenderer that shows the text, added if the object has none.</summary>
        public new Renderer renderer
        {
            get
            {
                MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
                return meshRenderer != null ? meshRenderer : gameObject.AddComponent<MeshRenderer>();
            }
        }

        /// <summary>Lays the text out now and puts a quad of its size in the MeshFilter beside it.</summary>
        public void ForceMeshUpdate()
        {
            if (gameObject == null)
            {
                return;
            }
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
            {
                filter = gameObject.AddComponent<MeshFilter>();
            }
            // A new mesh each time, so a copy of this object never shares the mesh of the original.
            Mesh textMesh = new Mesh();
            textMesh.name = "TextMeshPro mesh";
            Bounds box = bounds;
            Vector3 min = box.center - box.extents;
            Vector3 max = box.center + box.extents;
            textMesh.vertices = new Vector3[]
            {
                new Vector3(min.x, min.y, 0f),
                new Vector3(min.x, max.y, 0f),
                new Vector3(max.x, max.y, 0f),
                new Vector3(max.x, min.y, 0f)
            };
            textMesh.triangles = new int[] { 0, 1, 2, 2, 3, 0 };
            filter.sharedMesh = textMesh;
        }
    }
}
