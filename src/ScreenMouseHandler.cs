/*
 * Supplies a mouse position for a surface drawn on this collider. While the pointer is over it, a
 * ray from the world camera finds the hit texture coordinate, and that coordinate is later treated
 * as a viewport point and converted to screen space for a given camera.
 */
using UnityEngine;

public class ScreenMouseHandler : MousePositionProvider
{
    private Vector3 rawPosition;

    private bool positionAvailable;

    private void OnMouseOver()
    {
        Ray ray = CameraManager.WorldCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitInfo;
        if (base.collider.Raycast(ray, out hitInfo, 2048f))
        {
            rawPosition = new Vector3(hitInfo.textureCoord.x, hitInfo.textureCoord.y, 0f);
            positionAvailable = true;
        }
    }

    private void OnMouseExit()
    {
        positionAvailable = false;
    }

    public override Vector3 GetMousePositionFromCamera(Camera camera)
    {
        return camera.ViewportToScreenPoint(rawPosition);
    }

    public override Vector3 GetMousePosition()
    {
        if (this.defaultCamera != null)
        {
            return GetMousePositionFromCamera(this.defaultCamera);
        }
        return Vector3.zero;
    }

    public override bool IsMousePositionAvailable => positionAvailable;
}
