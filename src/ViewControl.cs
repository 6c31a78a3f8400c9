using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for the widgets laid out on the user-interface panels. A view control sizes itself in steps
/// of BaseViewSizeIncrement, docks inside the view bounds of the nearest view control above it,
/// passes its mouse input up to its parents and to a ViewControlInputHandler on the same object,
/// and can take its data from a world control's DataDelegate. Derived classes hook in through the
/// OnViewControl* methods; the OnUserInterface* hooks are sealed here.
/// </summary>
public class ViewControl : UserInterfaceObject
{
	public enum AnchorTypes
	{
		None,
		DockTopLeft,
		DockTopCentre,
		DockTopRight,
		DockCentreLeft,
		DockCentreRight,
		DockBottomLeft,
		DockBottomCentre,
		DockBottomRight
	}

	public enum CollisionTypes
	{
		None,
		InputOnly
	}

	public enum VisibilityStates
	{
		Visible,
		Hidden,
		FadeIn,
		FadeOut
	}

	/// <summary>
	/// World size of one Width or Height unit, so a Width of 10 is one unit across.
	/// </summary>
	public const float BaseViewSizeIncrement = 0.1f;

	/// <summary>
	/// Fade value change per second for FadeIn and FadeOut, so a full fade takes a quarter second.
	/// </summary>
	private const float fadeSpeed = 4f;

	/// <summary>
	/// Flat controls get a thin collider so the ray still hits them edge on.
	/// </summary>
	private const float minimumColliderDepth = 0.01f;

	/// <summary>
	/// Modal states in which panel controls take no input.
	/// </summary>
	private static readonly System.Type[] modalGameStates = new System.Type[] { typeof(EscapeMenuGameState), typeof(OptionsMenuGameState), typeof(PopupGameState) };

	/// <summary>
	/// Every view control under the mouse; a control leaves the set when the mouse exits or the
	/// control is disabled.
	/// </summary>
	private static HashSet<ViewControl> viewControlsUnderMouse = new HashSet<ViewControl>();

	[SerializeField]
	private AnchorTypes anchorType = AnchorTypes.None;
	[SerializeField]
	private Vector3 anchorOffset;
	[SerializeField]
	private float depthOffset;
	[SerializeField]
	private float width = 1f;
	[SerializeField]
	private float height = 1f;
	[SerializeField]
	private FillModes fillMode = FillModes.None;
	[SerializeField]
	private CollisionTypes collisionType = CollisionTypes.None;
	[SerializeField]
	private Vector3 visualBoundsModifier;
	[SerializeField]
	private int renderQueueOffset;
	[SerializeField]
	private Camera renderingCamera;
	[SerializeField]
	private ViewControlAnimationState[] animations;

	/// <summary>
	/// Name of the value this control shows, read from the DataDelegate of worldControlDataProvider.
	/// </summary>
	[SerializeField]
	protected string dataProviderName;
	[SerializeField]
	protected WorldControl worldControlDataProvider;

	/// <summary>
	/// Bounds are local to the control and centred on its view position; derived classes set them in
	/// RecalculateViewBounds.
	/// </summary>
	protected Bounds viewBounds;
	/// <summary>
	/// World position of the visual centre, which can differ from the transform (see GetMeshOffset).
	/// </summary>
	protected Vector3 viewPosition;

	private bool layoutInitialised;
	private float laidOutWidth;
	private float laidOutHeight;
	private Vector3 lastNotifiedPosition;
	private Vector3 lastNotifiedSize;
	private bool parentChanged;

	private ViewControl parentViewControl;
	private Transform parentTransform;
	private bool parentLookedUp;

	private ViewControlInputHandler inputHandler;
	private bool inputHandlerLookedUp;
	private bool inputHandlerSuppressed;

	private VisibilityStates visibility = VisibilityStates.Visible;
	private float fadeValue = 1f;

	private ViewControlAnimationState currentAnimation;
	private string lastPlayedAnimation = string.Empty;

	#region Properties

	public static bool IsGamePlaying
	{
		get
		{
			return Application.isPlaying;
		}
	}

	public static bool IsMouseOverViewControl
	{
		get
		{
			return viewControlsUnderMouse.Count > 0;
		}
	}

	/// <summary>
	/// Added in world space to the docked position, so callers can stack controls along
	/// transform.up.
	/// </summary>
	public Vector3 AnchorOffset
	{
		get { return anchorOffset; }
		set { anchorOffset = value; }
	}

	/// <summary>
	/// Distance in front of the parent, along the parent's facing, so a higher value draws over a
	/// lower one.
	/// </summary>
	public float DepthOffset
	{
		get { return depthOffset; }
		set { depthOffset = value; }
	}

	public float Width
	{
		get { return width; }
		set { width = value; }
	}

	public float Height
	{
		get { return height; }
		set { height = value; }
	}

	public FillModes FillMode
	{
		get { return fillMode; }
	}

	/// <summary>
	/// None switches the collider off; InputOnly makes sure there is a collider and switches it on.
	/// </summary>
	public CollisionTypes CollisionType
	{
		get
		{
			return collisionType;
		}
		set
		{
			collisionType = value;

			if (collisionType == CollisionTypes.None)
			{
				if (collider != null)
				{
					collider.enabled = false;
				}
			}
			else
			{
				// A collider added here is fitted to the view bounds; an existing one keeps its shape.
				if (collider == null)
				{
					gameObject.AddComponent<BoxCollider>();
					RecalculateCollider(ViewBounds);
				}

				collider.enabled = IsVisible;
			}
		}
	}

	public Vector3 VisualBoundsModifier
	{
		get { return visualBoundsModifier; }
	}

	public int RenderQueueOffset
	{
		get { return renderQueueOffset; }
	}

	/// <summary>
	/// The camera set on the control, else its parent's. A root control draws for the user-interface
	/// camera when it sits on the user-interface layer, and for the world camera otherwise.
	/// </summary>
	public Camera RenderingCamera
	{
		get
		{
			if (renderingCamera != null)
			{
				return renderingCamera;
			}

			if (HasParent)
			{
				return ParentViewControl.RenderingCamera;
			}

			if (gameObject.layer == UserInterfaceManager.UserInterfaceLayer)
			{
				return CameraManager.UserInterfaceCamera;
			}

			return CameraManager.WorldCamera;
		}
	}

	public Bounds ViewBounds
	{
		get
		{
			InitialiseLayout();

			return viewBounds;
		}
	}

	public Vector3 ViewPosition
	{
		get
		{
			InitialiseLayout();

			return viewPosition;
		}
	}

	/// <summary>
	/// The nearest view control above this one in the transform hierarchy. The lookup is redone
	/// whenever the transform has been given a new parent.
	/// </summary>
	public ViewControl ParentViewControl
	{
		get
		{
			Transform currentParent = transform.parent;

			if (!parentLookedUp || currentParent != parentTransform)
			{
				parentLookedUp = true;
				parentTransform = currentParent;
				parentViewControl = null;

				while (currentParent != null)
				{
					ViewControl viewControl = currentParent.GetComponent<ViewControl>();
					if (viewControl != null)
					{
						parentViewControl = viewControl;
						break;
					}

					currentParent = currentParent.parent;
				}
			}

			return parentViewControl;
		}
	}

	public bool HasParent
	{
		get
		{
			return ParentViewControl != null;
		}
	}

	/// <summary>
	/// False while hidden and while fading out, so a fade-out counts as hidden from its first step.
	/// </summary>
	public bool IsVisible
	{
		get
		{
			return visibility == VisibilityStates.Visible || visibility == VisibilityStates.FadeIn;
		}
	}

	public bool IsAnimating
	{
		get
		{
			if (visibility == VisibilityStates.FadeIn || visibility == VisibilityStates.FadeOut)
			{
				return true;
			}

			return currentAnimation != null && currentAnimation.IsAnimating;
		}
	}

	private ViewControlInputHandler InputHandler
	{
		get
		{
			if (!inputHandlerLookedUp)
			{
				inputHandlerLookedUp = true;
				inputHandler = GetComponent<ViewControlInputHandler>();
			}

			return inputHandler;
		}
	}

	#endregion

	#region Unity callbacks

	protected sealed override void OnUserInterfaceObjectStart()
	{
		// Controls on a world control's panel take input in every state but the modal ones, like
		// the panel itself; the input handlers check the game state they need.
		if (IsOnWorldControl())
		{
			UserInterfaceManager.RegisterUserInterfaceObjectForAllGameStates(this, modalGameStates);
		}

		InitialiseLayout();
		lastNotifiedPosition = transform.position;
		lastNotifiedSize = viewBounds.size;

		if (IsGamePlaying && !string.IsNullOrEmpty(dataProviderName))
		{
			IDataDelegateHandler dataHandler = worldControlDataProvider as IDataDelegateHandler;
			if (dataHandler != null)
			{
				OnRegisterWorldControlDataProvider(dataProviderName, dataHandler);
			}
		}

		OnViewControlStart();
	}

	protected sealed override void OnUserInterfaceObjectUpdate()
	{
		UpdateFading();

		OnViewControlUpdate();
	}

	protected sealed override void OnUserInterfaceObjectLateUpdate()
	{
		// A parent that moved or resized during this frame has already told its children through
		// OnParentChangedEvent; the late hook runs once the frame's movement is done.
		if (parentChanged)
		{
			parentChanged = false;
			OnParentChangedLateUpdate();
		}

		CheckForLayoutChange();

		OnViewControlLateUpdate();
	}

	protected sealed override void OnUserInterfaceEnable()
	{
		OnViewControlEnable();
	}

	protected sealed override void OnUserInterfaceDisable()
	{
		viewControlsUnderMouse.Remove(this);

		// A fade cannot advance while disabled, so it is finished at once.
		if (visibility == VisibilityStates.FadeIn)
		{
			SetVisibility(VisibilityStates.Visible);
		}
		else if (visibility == VisibilityStates.FadeOut)
		{
			SetVisibility(VisibilityStates.Hidden);
		}

		OnViewControlDisable();
	}

	protected sealed override void OnUserInterfaceObjectValidate()
	{
		// Inspector changes to size or anchoring are picked up by the next layout.
		layoutInitialised = false;

		OnViewControlValidate();
	}

	protected sealed override void OnUserInterfaceDrawGizmos()
	{
		if (animations != null)
		{
			for (int i = 0; i < animations.Length; ++i)
			{
				if (animations[i] != null)
				{
					animations[i].DrawAnimationDebug(this);
				}
			}
		}

		OnViewControlDrawGizmos();
	}

	protected sealed override void OnUserInterfaceRenderObject()
	{
		OnViewControlRenderObject();
	}

	#endregion

	#region Mouse input

	/// <summary>
	/// The control under the mouse gets the event with no child; each view control above it then
	/// gets it with the child it came through, and each one's input handler runs unless the control
	/// suppressed it.
	/// </summary>
	protected sealed override void OnUserInterfaceObjectMouseOver()
	{
		viewControlsUnderMouse.Add(this);

		ViewControl child = null;
		ViewControl current = this;
		while (current != null)
		{
			current.OnViewControlMouseOver(child);

			if (current.InputHandler != null)
			{
				current.InputHandler.ProcessMouseOver();
			}

			child = current;
			current = current.ParentViewControl;
		}
	}

	protected sealed override void OnUserInterfaceObjectMouseExit()
	{
		viewControlsUnderMouse.Remove(this);

		ViewControl child = null;
		ViewControl current = this;
		while (current != null)
		{
			current.OnViewControlMouseExit(child);

			if (current.InputHandler != null)
			{
				current.InputHandler.ProcessMouseExit();
			}

			child = current;
			current = current.ParentViewControl;
		}
	}

	protected sealed override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
	{
		ViewControl child = null;
		ViewControl current = this;
		while (current != null)
		{
			current.inputHandlerSuppressed = false;
			current.OnViewControlMouseButtonDown(inputState, child);

			if (!current.inputHandlerSuppressed && current.InputHandler != null)
			{
				current.InputHandler.ProcessMouseDownInput(inputState);
			}

			current.inputHandlerSuppressed = false;
			child = current;
			current = current.ParentViewControl;
		}
	}

	protected sealed override void OnUserInterfaceObjectMouseButtonUp(MouseInputState inputState)
	{
		ViewControl child = null;
		ViewControl current = this;
		while (current != null)
		{
			current.OnViewControlMouseButtonUp(inputState, child);

			if (current.InputHandler != null)
			{
				current.InputHandler.ProcessMouseUpInput(inputState);
			}

			child = current;
			current = current.ParentViewControl;
		}
	}

	/// <summary>
	/// Called from a mouse-down hook, keeps this control's input handler from seeing the click
	/// being handled.
	/// </summary>
	public void SuppressInputHandler()
	{
		inputHandlerSuppressed = true;
	}

	#endregion

	#region Positioning and bounds

	/// <summary>
	/// Sizes the control, docks it inside its parent's view bounds and refits the collider. A
	/// control with no parent keeps its place. Children are told at once unless notifyChildren is
	/// false, in which case they hear of the change in the next late update.
	/// </summary>
	public void ApplyPositioning(bool notifyChildren = true)
	{
		layoutInitialised = true;

		RecalculateLaidOutBounds();

		ViewControl parent = ParentViewControl;
		if (parent != null)
		{
			Bounds parentBounds = parent.ViewBounds;
			Vector3 parentExtents = parentBounds.extents;
			Vector3 extents = viewBounds.extents;
			Vector3 dockPosition = parentBounds.center;

			// Docking puts the control's edge on the parent's edge, for example DockTopLeft moves
			// the centre half its own size in from the parent's top-left corner.
			switch (anchorType)
			{
				case AnchorTypes.DockTopLeft:
					dockPosition.x += extents.x - parentExtents.x;
					dockPosition.y += parentExtents.y - extents.y;
					break;
				case AnchorTypes.DockTopCentre:
					dockPosition.y += parentExtents.y - extents.y;
					break;
				case AnchorTypes.DockTopRight:
					dockPosition.x += parentExtents.x - extents.x;
					dockPosition.y += parentExtents.y - extents.y;
					break;
				case AnchorTypes.DockCentreLeft:
					dockPosition.x += extents.x - parentExtents.x;
					break;
				case AnchorTypes.DockCentreRight:
					dockPosition.x += parentExtents.x - extents.x;
					break;
				case AnchorTypes.DockBottomLeft:
					dockPosition.x += extents.x - parentExtents.x;
					dockPosition.y += extents.y - parentExtents.y;
					break;
				case AnchorTypes.DockBottomCentre:
					dockPosition.y += extents.y - parentExtents.y;
					break;
				case AnchorTypes.DockBottomRight:
					dockPosition.x += parentExtents.x - extents.x;
					dockPosition.y += extents.y - parentExtents.y;
					break;
			}

			Quaternion parentRotation = parent.transform.rotation;
			Vector3 centre = parent.ViewPosition + (parentRotation * dockPosition) + anchorOffset;
			centre -= (parentRotation * Vector3.forward) * depthOffset;

			// The transform sits at the mesh offset from the visual centre.
			transform.position = centre + GetMeshOffset();
		}

		RecalculateViewPosition();
		RecalculateCollider(viewBounds);

		if (notifyChildren)
		{
			NotifyChildrenOfChange();
		}
	}

	/// <summary>
	/// Works out position, bounds and collider now, even on an inactive control, so they can be
	/// read before the control has started.
	/// </summary>
	public void ForcePositionAndBoundsUpdate()
	{
		layoutInitialised = true;

		RecalculateViewPosition();
		RecalculateLaidOutBounds();
		RecalculateCollider(viewBounds);
	}

	/// <summary>
	/// Fits a box collider to the bounds around the view position. Does nothing without a box
	/// collider or while the collision type is None.
	/// </summary>
	protected void RecalculateCollider(Bounds bounds)
	{
		if (collisionType == CollisionTypes.None)
		{
			return;
		}

		BoxCollider boxCollider = collider as BoxCollider;
		if (boxCollider == null)
		{
			return;
		}

		boxCollider.center = bounds.center + transform.InverseTransformPoint(viewPosition);
		boxCollider.size = new Vector3(bounds.size.x, bounds.size.y, Mathf.Max(bounds.size.z, minimumColliderDepth));
	}

	protected virtual void RecalculateViewPosition()
	{
		viewPosition = transform.position;
	}

	/// <summary>
	/// Width and Height in size steps; a fill mode takes the parent's width, height or both
	/// instead.
	/// </summary>
	protected virtual void RecalculateViewBounds()
	{
		Vector3 size = new Vector3(width * BaseViewSizeIncrement, height * BaseViewSizeIncrement, 0f);

		if (fillMode != FillModes.None && HasParent)
		{
			Vector3 parentSize = ParentViewControl.ViewBounds.size;

			if (fillMode == FillModes.Horizontal || fillMode == FillModes.Both)
			{
				size.x = parentSize.x;
			}

			if (fillMode == FillModes.Vertical || fillMode == FillModes.Both)
			{
				size.y = parentSize.y;
			}
		}

		viewBounds = new Bounds(Vector3.zero, size);
	}

	/// <summary>
	/// Offset from the visual centre to the transform; zero when the mesh is centred on it.
	/// </summary>
	protected virtual Vector3 GetMeshOffset()
	{
		return Vector3.zero;
	}

	/// <summary>
	/// Docked and filling controls follow their parent; the rest stay where they were put.
	/// </summary>
	protected virtual void OnParentChangedEvent(Vector3 newPosition, Bounds newBounds)
	{
		if (anchorType != AnchorTypes.None || fillMode != FillModes.None)
		{
			ApplyPositioning();
		}
	}

	/// <summary>
	/// Runs the first layout lazily, so bounds can be read before Start.
	/// </summary>
	private void InitialiseLayout()
	{
		if (!layoutInitialised)
		{
			layoutInitialised = true;

			RecalculateViewPosition();
			RecalculateLaidOutBounds();
		}
	}

	/// <summary>
	/// Records the size the bounds were worked out for, so a later change of Width or Height is
	/// seen in the late update.
	/// </summary>
	private void RecalculateLaidOutBounds()
	{
		laidOutWidth = width;
		laidOutHeight = height;

		RecalculateViewBounds();
	}

	/// <summary>
	/// A move only moves the view position; a change of size also refits the bounds and collider.
	/// Either way the children are told.
	/// </summary>
	private void CheckForLayoutChange()
	{
		bool moved = transform.position != lastNotifiedPosition;
		bool resized = width != laidOutWidth || height != laidOutHeight;

		if (resized)
		{
			RecalculateLaidOutBounds();
			RecalculateCollider(viewBounds);
		}

		if (moved)
		{
			RecalculateViewPosition();
		}

		if (moved || viewBounds.size != lastNotifiedSize)
		{
			NotifyChildrenOfChange();
		}
	}

	private void NotifyChildrenOfChange()
	{
		lastNotifiedPosition = transform.position;
		lastNotifiedSize = viewBounds.size;

		List<ViewControl> children = GetChildViewControls();
		for (int i = 0; i < children.Count; ++i)
		{
			children[i].parentChanged = true;
			children[i].OnParentChangedEvent(viewPosition, viewBounds);
		}
	}

	private bool IsOnWorldControl()
	{
		Transform current = transform;
		while (current != null)
		{
			if (current.GetComponent<WorldControl>() != null)
			{
				return true;
			}

			current = current.parent;
		}

		return false;
	}

	#endregion

	#region Children

	/// <summary>
	/// The view controls, active or not, whose nearest view control parent is this one.
	/// </summary>
	public List<ViewControl> GetChildViewControls()
	{
		List<ViewControl> children = new List<ViewControl>();
		ViewControl[] descendants = GetComponentsInChildren<ViewControl>(true);

		for (int i = 0; i < descendants.Length; ++i)
		{
			if (descendants[i] != this && descendants[i].ParentViewControl == this)
			{
				children.Add(descendants[i]);
			}
		}

		return children;
	}

	#endregion

	#region Visibility, fading and animation

	/// <summary>
	/// Visible and Hidden apply at once; FadeIn and FadeOut run over a quarter second. Fading in
	/// switches an inactive object on; a control that cannot update finishes its fade at once.
	/// </summary>
	public void SetVisibility(VisibilityStates state)
	{
		if (state == VisibilityStates.FadeIn || state == VisibilityStates.Visible)
		{
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			if (state == VisibilityStates.FadeIn && !gameObject.activeInHierarchy)
			{
				state = VisibilityStates.Visible;
			}
		}
		else if (state == VisibilityStates.FadeOut && !gameObject.activeInHierarchy)
		{
			state = VisibilityStates.Hidden;
		}

		// Asking for a fade towards the state already reached changes nothing.
		if ((state == VisibilityStates.FadeIn && visibility == VisibilityStates.Visible) ||
			(state == VisibilityStates.FadeOut && visibility == VisibilityStates.Hidden))
		{
			return;
		}

		visibility = state;

		if (state == VisibilityStates.Visible)
		{
			fadeValue = 1f;
			OnViewControlFadingValueChanged(fadeValue);
		}
		else if (state == VisibilityStates.Hidden)
		{
			fadeValue = 0f;
			OnViewControlFadingValueChanged(fadeValue);
		}

		// A hidden control takes no input.
		if (collisionType != CollisionTypes.None && collider != null)
		{
			collider.enabled = IsVisible;
		}
	}

	private void UpdateFading()
	{
		if (visibility == VisibilityStates.FadeIn)
		{
			fadeValue = Mathf.MoveTowards(fadeValue, 1f, fadeSpeed * Time.deltaTime);

			// The state is settled before the last call, so the hook sees IsVisible match the end
			// of the fade.
			if (fadeValue >= 1f)
			{
				visibility = VisibilityStates.Visible;
			}

			OnViewControlFadingValueChanged(fadeValue);
		}
		else if (visibility == VisibilityStates.FadeOut)
		{
			fadeValue = Mathf.MoveTowards(fadeValue, 0f, fadeSpeed * Time.deltaTime);

			if (fadeValue <= 0f)
			{
				visibility = VisibilityStates.Hidden;
			}

			OnViewControlFadingValueChanged(fadeValue);
		}
	}

	/// <summary>
	/// Plays the first animation with the given name; an unknown name does nothing.
	/// </summary>
	public void PlayAnimation(string animationName)
	{
		if (animations == null)
		{
			return;
		}

		for (int i = 0; i < animations.Length; ++i)
		{
			if (animations[i] != null && animations[i].Name == animationName)
			{
				currentAnimation = animations[i];
				lastPlayedAnimation = animationName;
				currentAnimation.PlayAnimation(this);
				return;
			}
		}
	}

	public string GetNameOfLastPlayedAnimation()
	{
		return lastPlayedAnimation;
	}

	#endregion

	#region View control hooks

	public virtual void OnViewControlStart()
	{
	}

	public virtual void OnViewControlUpdate()
	{
	}

	public virtual void OnViewControlLateUpdate()
	{
	}

	public virtual void OnViewControlEnable()
	{
	}

	public virtual void OnViewControlDisable()
	{
	}

	public virtual void OnViewControlValidate()
	{
	}

	public virtual void OnViewControlDrawGizmos()
	{
	}

	public virtual void OnViewControlRenderObject()
	{
	}

	public virtual void OnViewControlMouseOver(ViewControl child = null)
	{
	}

	public virtual void OnViewControlMouseExit(ViewControl child = null)
	{
	}

	public virtual void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
	}

	public virtual void OnViewControlMouseButtonUp(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
	}

	/// <summary>
	/// Called at start when the control names a value and a world control to read it from; derived
	/// controls register a receiver of the type they show.
	/// </summary>
	public virtual void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
	{
	}

	public virtual void OnParentChangedLateUpdate()
	{
	}

	/// <summary>
	/// The default shows the fade through the material's _Alpha.
	/// </summary>
	protected virtual void OnViewControlFadingValueChanged(float currentFadeValue)
	{
		ApplyPerMaterialProperty("_Alpha", currentFadeValue);
	}

	#endregion
}
