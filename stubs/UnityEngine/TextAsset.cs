// Stand-in for the Unity engine: not the engine. The text of a text file loaded with Resources.Load.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
