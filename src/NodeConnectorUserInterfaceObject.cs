/*
 * Positions a connector's two anchor transforms along its local x axis so the connector spans a
 * chosen length. It also reports world-space bounds that cover the object's own position and both
 * anchors.
 */
using UnityEngine;

public class NodeConnectorUserInterfaceObject : GameEntityUserInterfaceObject<NodeConnectorGameEntity>
{	

    [SerializeField]
    Transform startAnchor, endAnchor = null;

    [SerializeField][Range(0f, 64f)]
    float startingLength = 1f;

	/// <summary>
	/// Length is the end anchor's local x offset. Reading or writing it touches only that
	/// coordinate, so y and z stay as placed in the editor.
	/// </summary>
	public float Length{
		get{
			return endAnchor.localPosition.x;
		}
		set{
			Vector3 l = endAnchor.localPosition;
			l.x = value;
			endAnchor.localPosition = l;
		}
	}

    public void AdjustStart(float value){
        Vector3 l = startAnchor.localPosition;
        l.x = value;
        startAnchor.localPosition = l;
    }

    protected override void OnUserInterfaceObjectValidate()
    {
        Length = startingLength;
    }

    /// <summary>
    /// The bounds start as a zero-size box at the object's position and grow to include both
    /// anchors, so the object's own origin is always inside them.
    /// </summary>
    public Bounds CalculateBounds(){
        Bounds newBounds = new Bounds(transform.position, Vector3.zero);

        newBounds.Encapsulate(startAnchor.position);
        newBounds.Encapsulate(endAnchor.position);

        return newBounds;
    }


    protected override void OnUserInterfaceDrawGizmos()
    {
    }


}
