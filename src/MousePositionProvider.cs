using UnityEngine;

/// <summary>
/// Tells where the pointer is for a camera. This base reads the pointer on the screen;
/// ScreenMouseHandler turns a pointer over an in-world screen into positions of the camera shown
/// on it.
/// </summary>
public class MousePositionProvider : MonoBehaviourBase
{
	/// <summary>
	/// The camera GetMousePosition answers for.
	/// </summary>
	public Camera defaultCamera;

	/// <summary>
	/// True while the pointer is inside the game window.
	/// </summary>
	public virtual bool IsMousePositionAvailable
	{
		get
		{
			Vector3 position = Input.mousePosition;
			return position.x >= 0f && position.y >= 0f && position.x < Screen.width && position.y < Screen.height;
		}
	}

	public virtual Vector3 GetMousePosition()
	{
		if (this.defaultCamera != null)
		{
			return GetMousePositionFromCamera(this.defaultCamera);
		}
		return Input.mousePosition;
	}

	/// <summary>
	/// The pointer in the screen pixels the camera's ScreenPointToRay takes. A camera drawing to
	/// the screen shares the screen's pixels, so this is the pointer itself.
	/// </summary>
	public virtual Vector3 GetMousePositionFromCamera(Camera camera)
	{
		return Input.mousePosition;
	}
}
