// Stand-in for the Vectrosity add-on: not the add-on. Ties lines to game objects; nothing is drawn.
using UnityEngine;

namespace Vectrosity
{
    public static class VectorManager
    {
        /// <summary>Whether lines set up with ObjectSetup are drawn in 3D; kept, changes nothing here.</summary>
        public static bool useDraw3D { get; set; }

        /// <summary>
        /// Makes a line follow a game object: the line's object is put at the game object's place
        /// and made its child, so the line's points are taken in the game object's space.
        /// </summary>
        public static void ObjectSetup(GameObject gameObject, VectorLine line, Visibility visibility, Brightness brightness, bool makeBounds)
        {
            Transform lineTransform = line.vectorObject.transform;
            lineTransform.position = gameObject.transform.position;
            lineTransform.rotation = gameObject.transform.rotation;
            lineTransform.parent = gameObject.transform;
        }
    }
}
