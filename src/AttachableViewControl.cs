/*
 * Makes a UI control follow a world GameObject on screen. Each LateUpdate during play, it projects
 * the target's position plus an offset through CameraManager.Camera into screen space, converts
 * that back through CameraManager.UserInterfaceCamera into UI world space, and can move its own
 * transform there. Start and Update are sealed and reach subclasses only through the OnAttachable
 * hooks while the game is playing. Attaching always detaches first, so the detach hook for the old
 * target runs before the attach hook for the new one.
 */
using UnityEngine;


public abstract class AttachableViewControl : ViewControl
{
    bool isAttached = false;
    bool hasRenderer = false;
    Renderer cachedRenderer;
    Transform cachedTransform;

    /// <summary>
    /// World-space offset added to the target's position before projection, e.g. (0, 2, 0) tracks a
    /// point two units above the target.
    /// </summary>
    Vector3 attachmentOffset = Vector3.zero;

    [SerializeField]
    GameObject attachedGameObject;

    [SerializeField]
    bool automaticPositioning = false;
    Vector3 attachedGameObjectWorldPosition;
    Vector3 attachedGameObjectScreenPosition;
    /// <summary>
    /// Recomputed only while the offset is non-zero, so after the offset is set back to zero this
    /// keeps its last value.
    /// </summary>
    Vector3 offsetScreenPosition;


    // PUBLIC METHODS


    public bool IsAttached
    {
        get { return isAttached; }
    }

    public Vector3 AttachmentOffset
    {
        get { return attachmentOffset; }
    }

    public void SetAttachmentOffset(Vector3 offset)
    {
        this.attachmentOffset = offset;
    }

    public GameObject AttachedGameObject
    {
        get { return attachedGameObject; }
    }

    public bool AutomaticPositioning
    {
        get { return automaticPositioning; }
        set { automaticPositioning = value; }
    }

    public Vector3 AttachedGameObjectWorldPosition
    {
        get { return attachedGameObjectWorldPosition; }
    }

    public Vector3 AttachedGameObjectScreenPosition
    {
        get { return attachedGameObjectScreenPosition; }
    }

    public Vector3 OffsetScreenPosition
    {
        get { return offsetScreenPosition; }
    }

    public sealed override void OnViewControlStart()
    {
        if (!ViewControl.IsGamePlaying)
            return;

        this.OnAttachableViewControlStart();
    }

    protected virtual void OnAttachableViewControlStart()
    {
    }

    public sealed override void OnViewControlUpdate()
    {
        if (!ViewControl.IsGamePlaying)
            return;

        this.OnAttachableViewControlUpdate();
    }

	protected virtual void OnAttachableViewControlUpdate()
	{
	}

    /// <summary>
    /// Not sealed: an override that skips the base call loses the tracking below.
    /// </summary>
    public override void OnViewControlLateUpdate()
    {
        if (!ViewControl.IsGamePlaying)
            return;

        // Unity's overloaded == reports a destroyed GameObject as null, so a target destroyed
        // elsewhere is detached here and the subclass hook is skipped for that frame.
        if (isAttached && attachedGameObject == null)
        {
            DetachFromGameObject();
            return;
        }
        else if (isAttached)
        {
            if (attachmentOffset != Vector3.zero)
                offsetScreenPosition = CameraManager.Camera.WorldToScreenPoint(attachmentOffset);

            attachedGameObjectScreenPosition = CameraManager.Camera.WorldToScreenPoint(cachedTransform.position + attachmentOffset);
            // The z from WorldToScreenPoint is the depth in front of the main camera, and the UI
            // camera reuses it as depth when converting back.
            attachedGameObjectWorldPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(attachedGameObjectScreenPosition);

            if (automaticPositioning)
                transform.position = attachedGameObjectWorldPosition;
        }

        this.OnAttachableViewControlLateUpdate();
    }

	protected virtual void OnAttachableViewControlLateUpdate()
	{
	}

    public void AttachToGameObject(GameObject go)
    {
        // Runs before the null check, so a null argument throws at go.transform after any previous
        // target has already been released.
        DetachFromGameObject();

        this.attachedGameObject = go;
        this.cachedTransform = go.transform;
        this.isAttached = true;

        if (attachedGameObject.renderer != null)
        {
            cachedRenderer = attachedGameObject.renderer;
            hasRenderer = true;
        }

        OnGameObjectAttachment();
    }

	protected virtual void OnGameObjectAttachment()
	{
	}
	
	public void DetachFromGameObject()
    {
        // Also clears a target assigned through the serialized field without an attach call.
        if(isAttached || attachedGameObject != null)
        {
			// Kept before clearing so the hook gets the old target, which may be a destroyed
			// object that compares equal to null.
			GameObject previouslyAttachedGameObject = attachedGameObject;
			
            isAttached = false;
            hasRenderer = false;
            attachedGameObject = null;
            cachedTransform = null;
            cachedRenderer = null;

            OnGameObjectDeattachment(previouslyAttachedGameObject);
        }
    }

	protected virtual void OnGameObjectDeattachment(GameObject go)
	{
	}
}
