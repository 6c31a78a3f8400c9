using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the cameras: the game camera looking down on the location map, the world camera looking
/// around the ship, the user interface camera, and the overlay camera that draws the world's corner
/// user interface. Each is taken from the scene by its GameObject name, or made on first use. The
/// game camera pans, orbits and zooms in steps; the world camera turns between its left, ahead and
/// right views and zooms; every motion moves on a little each frame.
/// </summary>
public sealed class CameraManager : Singleton<CameraManager>
{
	/// <summary>
	/// The player's controls, each working only while a game state has made it valid.
	/// </summary>
	public enum CameraControls
	{
		/// <summary>
		/// The arrow keys and W, A, S, D pan the game camera.
		/// </summary>
		PanKeyboard,
		/// <summary>
		/// The pointer near an edge of the game camera's view pans it that way.
		/// </summary>
		PanMouse,
		/// <summary>
		/// Z and C orbit the game camera a quarter turn around the point it looks at.
		/// </summary>
		RotateKeyboard,
		/// <summary>
		/// The mouse wheel over the game camera's view steps its zoom level.
		/// </summary>
		SteppedZoom,
		/// <summary>
		/// Q and E turn the world view to the left and to the right.
		/// </summary>
		RotateWorld,
		/// <summary>
		/// The pointer pushed against the left or right edge of the screen turns the world view
		/// that way.
		/// </summary>
		RotateWorldMouse,
		/// <summary>
		/// The mouse wheel away from the game camera's view narrows and widens the world camera's
		/// field of view.
		/// </summary>
		WorldZoom
	}

	public enum Cameras
	{
		UserInterface
	}

	/// <summary>
	/// Camera moves given by the on-screen navigation buttons and the game states. They act
	/// whatever controls are valid.
	/// </summary>
	public static class Commands
	{
		public static void OrbitLeft()
		{
			Instance.orbitAngleRemaining += OrbitStepAngle;
		}

		public static void OrbitRight()
		{
			Instance.orbitAngleRemaining -= OrbitStepAngle;
		}

		public static void ZoomIn()
		{
			Instance.StepZoom(1);
		}

		public static void ZoomOut()
		{
			Instance.StepZoom(-1);
		}

		/// <summary>
		/// The game camera pans up the screen from Begin until the matching End.
		/// </summary>
		public static void BeginUp()
		{
			Instance.panUp = true;
		}

		public static void EndUp()
		{
			Instance.panUp = false;
		}

		public static void BeginDown()
		{
			Instance.panDown = true;
		}

		public static void EndDown()
		{
			Instance.panDown = false;
		}

		public static void BeginLeft()
		{
			Instance.panLeft = true;
		}

		public static void EndLeft()
		{
			Instance.panLeft = false;
		}

		public static void BeginRight()
		{
			Instance.panRight = true;
		}

		public static void EndRight()
		{
			Instance.panRight = false;
		}

		/// <summary>
		/// Turns the world view one view to the left, taking the given seconds. Already at the left
		/// view, nothing happens.
		/// </summary>
		public static void TurnWorldViewLeft(float duration)
		{
			Instance.TurnWorldView(Instance.worldRotation - 1, duration);
		}

		public static void TurnWorldViewRight(float duration)
		{
			Instance.TurnWorldView(Instance.worldRotation + 1, duration);
		}
	}

	private const string GameCameraName = "Game Camera";
	private const string WorldCameraName = "World Camera";
	private const string UserInterfaceCameraName = "User Interface Camera";
	private const string WorldUserInterfaceOverlayCameraName = "World User Interface Overlay Camera";

	/// <summary>
	/// Zoom levels run from 0, the widest view, to 2, the closest.
	/// </summary>
	private const int MaxZoomLevel = 2;
	/// <summary>
	/// Distance from the game camera to the point it looks at, at zoom level 0.
	/// </summary>
	private const float ZoomBaseDistance = 16f;
	/// <summary>
	/// Distance each zoom level moves the game camera, times ZoomStepStateMultipler.
	/// </summary>
	private const float ZoomStepDistance = 3f;
	private const float ZoomSpeed = 12f;
	private const float OrbitStepAngle = 90f;
	private const float OrbitSpeed = 180f;
	/// <summary>
	/// Panning covers this many times the distance to the looked-at point per second, so it feels
	/// the same at every zoom level.
	/// </summary>
	private const float PanSpeed = 1f;
	/// <summary>
	/// Width in pixels of the border of the game camera's view that pans it.
	/// </summary>
	private const float PanMouseEdge = 12f;
	/// <summary>
	/// Share of the remaining way covered per second while centring on a position.
	/// </summary>
	private const float CentreSpeed = 8f;
	/// <summary>
	/// The left and right world views are this many degrees either side of the view ahead.
	/// </summary>
	private const float WorldViewAngle = 90f;
	private const int WorldViewLeft = 0;
	private const int WorldViewAhead = 1;
	private const int WorldViewRight = 2;
	private const float WorldTurnDuration = 0.55f;
	/// <summary>
	/// The world camera zooms in down to this share of its normal field of view.
	/// </summary>
	private const float WorldZoomLimit = 0.5f;
	/// <summary>
	/// Degrees of field of view per unit of the wheel axis, so one wheel notch of 0.1 is 2 degrees.
	/// </summary>
	private const float WorldZoomPerWheel = 20f;
	private const float WorldZoomSpeed = 30f;
	/// <summary>
	/// The blur DoBlurAndSaturationEffect brings the world camera to.
	/// </summary>
	private const float FullBlur = 1f;

	[SerializeField]
	private Camera gameCamera;
	[SerializeField]
	private Camera worldCamera;
	[SerializeField]
	private Camera userInterfaceCamera;
	[SerializeField]
	private Camera worldUserInterfaceOverlayCamera;

	private MousePositionProvider cameraMousePositionProvider;
	private MousePositionProvider worldCameraMousePositionProvider;
	private MousePositionProvider userInterfaceCameraMousePositionProvider;

	private readonly HashSet<CameraControls> validCameraControls = new HashSet<CameraControls>();

	private GameObject lookAtTarget;
	private int zoomLevel;
	private float zoomStepStateMultipler = 1f;
	/// <summary>
	/// Distance the game camera still has to move forward (or back, when negative) for the last
	/// zoom steps.
	/// </summary>
	private float zoomDistanceRemaining;
	/// <summary>
	/// Degrees the game camera still has to orbit; positive is to the left.
	/// </summary>
	private float orbitAngleRemaining;
	private bool panUp;
	private bool panDown;
	private bool panLeft;
	private bool panRight;
	private bool centringOnPosition;
	private Vector3 centrePosition;
	private bool hasPanningBounds;
	private Vector2 panningBoundsMin;
	private Vector2 panningBoundsMax;

	private bool worldCameraSetUp;
	/// <summary>
	/// The world camera's rotation when it looks ahead, taken when the camera is first used.
	/// </summary>
	private Quaternion worldAheadRotation;
	/// <summary>
	/// The world view the camera is at or turning to: 0 left, 1 ahead, 2 right.
	/// </summary>
	private int worldRotation = WorldViewAhead;
	private bool worldCameraRotating;
	private Quaternion worldRotationFrom;
	private Quaternion worldRotationTo;
	private float worldRotationElapsed;
	private float worldRotationDuration;
	private float worldNormalFieldOfView;
	private float worldTargetFieldOfView;
	/// <summary>
	/// Set while the pointer stays at the screen edge after turning the world view, so one push
	/// against the edge turns it once.
	/// </summary>
	private bool worldEdgeTurnDone;

	private bool blurAndSaturationEnabled;
	private float blur;
	private float saturation = 1f;
	private float targetBlur;
	private float targetSaturation = 1f;
	private float blurAndSaturationSpeed;
	/// <summary>
	/// Set by UndoBlurAndSaturationEffect, so the effect switches off once it is fully undone.
	/// </summary>
	private bool undoingBlurAndSaturation;

	/// <summary>
	/// Raised when the world view starts turning, with the view it leaves and the view it turns to
	/// (0 left, 1 ahead, 2 right).
	/// </summary>
	public static event Action<int, int> OnWorldCameraRotation;

	/// <summary>
	/// The game camera, looking down on the location map.
	/// </summary>
	public static Camera Camera
	{
		get
		{
			CameraManager manager = Instance;
			if (manager.gameCamera == null)
			{
				manager.gameCamera = FindCamera(GameCameraName) ?? MakeGameCamera();
			}
			return manager.gameCamera;
		}
	}

	/// <summary>
	/// The camera looking around the ship.
	/// </summary>
	public static Camera WorldCamera
	{
		get
		{
			CameraManager manager = Instance;
			if (manager.worldCamera == null)
			{
				manager.worldCamera = FindCamera(WorldCameraName) ?? MakeWorldCamera();
				manager.worldCameraSetUp = false;
			}
			if (!manager.worldCameraSetUp)
			{
				manager.worldCameraSetUp = true;
				manager.worldAheadRotation = manager.worldCamera.transform.rotation;
				manager.worldRotation = WorldViewAhead;
				manager.worldCameraRotating = false;
				manager.worldNormalFieldOfView = manager.worldCamera.fieldOfView;
				manager.worldTargetFieldOfView = manager.worldNormalFieldOfView;
			}
			return manager.worldCamera;
		}
	}

	public static Camera UserInterfaceCamera
	{
		get
		{
			CameraManager manager = Instance;
			if (manager.userInterfaceCamera == null)
			{
				manager.userInterfaceCamera = FindCamera(UserInterfaceCameraName) ?? MakeUserInterfaceCamera();
			}
			return manager.userInterfaceCamera;
		}
	}

	/// <summary>
	/// Draws the corner user interface over the world camera's view, and turns with it.
	/// </summary>
	public static Camera WorldUserInterfaceOverlayCamera
	{
		get
		{
			CameraManager manager = Instance;
			if (manager.worldUserInterfaceOverlayCamera == null)
			{
				manager.worldUserInterfaceOverlayCamera = FindCamera(WorldUserInterfaceOverlayCameraName) ?? MakeWorldUserInterfaceOverlayCamera();
			}
			return manager.worldUserInterfaceOverlayCamera;
		}
	}

	/// <summary>
	/// Where the pointer is for the game camera. In the scene this is the ScreenMouseHandler of the
	/// screen that shows the game camera; without one, the pointer on the screen.
	/// </summary>
	public static MousePositionProvider CameraMousePositionProvider
	{
		get
		{
			CameraManager manager = Instance;
			if (manager.cameraMousePositionProvider == null)
			{
				manager.cameraMousePositionProvider = FindOrMakeMousePositionProvider(Camera);
			}
			return manager.cameraMousePositionProvider;
		}
	}

	public static MousePositionProvider WorldCameraMousePositionProvider
	{
		get
		{
			CameraManager manager = Instance;
			if (manager.worldCameraMousePositionProvider == null)
			{
				manager.worldCameraMousePositionProvider = FindOrMakeMousePositionProvider(WorldCamera);
			}
			return manager.worldCameraMousePositionProvider;
		}
	}

	public static MousePositionProvider UserInterfaceCameraMousePositionProvider
	{
		get
		{
			CameraManager manager = Instance;
			if (manager.userInterfaceCameraMousePositionProvider == null)
			{
				manager.userInterfaceCameraMousePositionProvider = FindOrMakeMousePositionProvider(UserInterfaceCamera);
			}
			return manager.userInterfaceCameraMousePositionProvider;
		}
	}

	/// <summary>
	/// The game camera's zoom level, from 0 (widest) to 2 (closest).
	/// </summary>
	public static int ZoomLevel
	{
		get
		{
			return Instance.zoomLevel;
		}
	}

	/// <summary>
	/// Scales the distance of each zoom step, for a game state that narrows the field of view.
	/// </summary>
	public static float ZoomStepStateMultipler
	{
		get
		{
			return Instance.zoomStepStateMultipler;
		}
		set
		{
			Instance.zoomStepStateMultipler = value;
		}
	}

	public static bool IsWorldCameraRotating
	{
		get
		{
			return Instance.worldCameraRotating;
		}
	}

	public static void SetValidCameraControls(params CameraControls[] controls)
	{
		CameraManager manager = Instance;
		foreach (CameraControls control in controls)
		{
			manager.validCameraControls.Add(control);
		}
	}

	public static void ClearValidCameraControls()
	{
		Instance.validCameraControls.Clear();
	}

	/// <summary>
	/// The object ResetGameCamera points the game camera at; its height is taken as the ground of
	/// the map.
	/// </summary>
	public static void SetLookAtTarget(GameObject target)
	{
		Instance.lookAtTarget = target;
	}

	/// <summary>
	/// Puts the game camera back to zoom level 0, looking at the look-at target (or the point it
	/// looks at now, when there is none) from its present angle.
	/// </summary>
	public static void ResetGameCamera()
	{
		CameraManager manager = Instance;
		manager.StopGameCameraMovement();
		manager.zoomLevel = 0;
		Transform cameraTransform = Camera.transform;
		Vector3 focus = manager.lookAtTarget != null ? manager.lookAtTarget.transform.position : manager.GetGameCameraFocus();
		cameraTransform.position = focus - cameraTransform.forward * manager.GetZoomDistance(manager.zoomLevel);
	}

	/// <summary>
	/// Sets the zoom level without moving the camera, for a caller that puts the camera back where
	/// it was at that level.
	/// </summary>
	public static void SetZoomLevel(int level)
	{
		CameraManager manager = Instance;
		manager.zoomLevel = Mathf.Clamp(level, 0, MaxZoomLevel);
		manager.zoomDistanceRemaining = 0f;
	}

	/// <summary>
	/// Glides the game camera until it looks at the position, as far as the panning bounds allow.
	/// </summary>
	public static void CentreGameCameraOnPosition(Vector3 position)
	{
		CameraManager manager = Instance;
		manager.centrePosition = position;
		manager.centringOnPosition = true;
	}

	/// <summary>
	/// Keeps the point the game camera looks at between the two corners, on x and on z (the
	/// corners' y). The corners may be given in any order.
	/// </summary>
	public static void SetCameraPanningBounds(Vector2 boundsMin, Vector2 boundsMax)
	{
		CameraManager manager = Instance;
		manager.hasPanningBounds = true;
		manager.panningBoundsMin = new Vector2(Mathf.Min(boundsMin.x, boundsMax.x), Mathf.Min(boundsMin.y, boundsMax.y));
		manager.panningBoundsMax = new Vector2(Mathf.Max(boundsMin.x, boundsMax.x), Mathf.Max(boundsMin.y, boundsMax.y));
	}

	public static void ClearCameraPanningBounds()
	{
		Instance.hasPanningBounds = false;
	}

	/// <summary>
	/// Ends every camera motion at once: held pans, orbits, zoom steps and centring stop where they
	/// are, and a turning world view arrives at the view it was turning to.
	/// </summary>
	public static void StopAllCameraMovement()
	{
		CameraManager manager = Instance;
		manager.StopGameCameraMovement();
		if (manager.worldCameraRotating)
		{
			WorldCamera.transform.rotation = manager.worldRotationTo;
			manager.worldCameraRotating = false;
		}
	}

	public static void MakeWorldCameraLookLeft()
	{
		Instance.TurnWorldView(WorldViewLeft, WorldTurnDuration);
	}

	public static void MakeWorldCameraLookRight()
	{
		Instance.TurnWorldView(WorldViewRight, WorldTurnDuration);
	}

	public static void MakeWorldCameraLookAhead(float duration = WorldTurnDuration)
	{
		Instance.TurnWorldView(WorldViewAhead, duration);
	}

	/// <summary>
	/// Switches the world camera's blur and saturation effect on and blurs it fully, bringing the
	/// saturation to the given value (1 keeps full colour), both moving by speed per second.
	/// </summary>
	public static void DoBlurAndSaturationEffect(float speed, float saturation)
	{
		CameraManager manager = Instance;
		manager.blurAndSaturationEnabled = true;
		manager.undoingBlurAndSaturation = false;
		manager.targetBlur = FullBlur;
		manager.targetSaturation = saturation;
		manager.blurAndSaturationSpeed = speed;
	}

	/// <summary>
	/// Takes the blur back to none and the saturation to full by speed per second, then switches
	/// the effect off.
	/// </summary>
	public static void UndoBlurAndSaturationEffect(float speed)
	{
		CameraManager manager = Instance;
		manager.undoingBlurAndSaturation = true;
		manager.targetBlur = 0f;
		manager.targetSaturation = 1f;
		manager.blurAndSaturationSpeed = speed;
	}

	/// <summary>
	/// Sets the blur and saturation at once, switching the effect on and ending any change under
	/// way.
	/// </summary>
	public static void SetWorldCameraBlurAndSaturation(float blur, float saturation)
	{
		CameraManager manager = Instance;
		manager.blurAndSaturationEnabled = true;
		manager.undoingBlurAndSaturation = false;
		manager.blur = blur;
		manager.targetBlur = blur;
		manager.saturation = saturation;
		manager.targetSaturation = saturation;
	}

	public static void GetWorldCameraBlurAndSaturation(out float blur, out float saturation)
	{
		CameraManager manager = Instance;
		blur = manager.blur;
		saturation = manager.saturation;
	}

	public static void ToggleWorldCameraBlurAndSaturation(bool enabled)
	{
		Instance.blurAndSaturationEnabled = enabled;
	}

	/// <summary>
	/// Whether any part of the bounds falls inside the camera's view.
	/// </summary>
	public static bool IsBoundsVisibleToCamera(Cameras camera, Bounds bounds)
	{
		Camera viewer = null;
		switch (camera)
		{
			case Cameras.UserInterface:
				viewer = UserInterfaceCamera;
				break;
		}
		if (viewer == null)
		{
			return false;
		}

		Vector3 centre = bounds.center;
		Vector3 extents = bounds.extents;
		float left = float.MaxValue;
		float right = float.MinValue;
		float bottom = float.MaxValue;
		float top = float.MinValue;
		bool inFront = false;
		// The eight corners are taken to the screen; corners behind the camera are left out.
		for (int i = 0; i < 8; i++)
		{
			Vector3 corner = new Vector3(
				centre.x + ((i & 1) == 0 ? -extents.x : extents.x),
				centre.y + ((i & 2) == 0 ? -extents.y : extents.y),
				centre.z + ((i & 4) == 0 ? -extents.z : extents.z));
			Vector3 screenPoint = viewer.WorldToScreenPoint(corner);
			if (screenPoint.z < 0f)
			{
				continue;
			}
			inFront = true;
			left = Mathf.Min(left, screenPoint.x);
			right = Mathf.Max(right, screenPoint.x);
			bottom = Mathf.Min(bottom, screenPoint.y);
			top = Mathf.Max(top, screenPoint.y);
		}
		if (!inFront)
		{
			return false;
		}
		return right >= 0f && left <= viewer.pixelWidth && top >= 0f && bottom <= viewer.pixelHeight;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		UpdateGameCamera(deltaTime);
		UpdateWorldCamera(deltaTime);
		UpdateBlurAndSaturation(deltaTime);
	}

	private bool IsControlValid(CameraControls control)
	{
		return validCameraControls.Contains(control);
	}

	private void UpdateGameCamera(float deltaTime)
	{
		Camera camera = Camera;
		Transform cameraTransform = camera.transform;

		// Panning, from the held navigation buttons and the valid pan controls.
		Vector2 pan = Vector2.zero;
		if (panUp)
		{
			pan.y += 1f;
		}
		if (panDown)
		{
			pan.y -= 1f;
		}
		if (panLeft)
		{
			pan.x -= 1f;
		}
		if (panRight)
		{
			pan.x += 1f;
		}
		if (IsControlValid(CameraControls.PanKeyboard))
		{
			if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
			{
				pan.y += 1f;
			}
			if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
			{
				pan.y -= 1f;
			}
			if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
			{
				pan.x -= 1f;
			}
			if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
			{
				pan.x += 1f;
			}
		}
		MousePositionProvider provider = CameraMousePositionProvider;
		bool pointerOverGameView = provider.IsMousePositionAvailable;
		if (IsControlValid(CameraControls.PanMouse) && pointerOverGameView)
		{
			Vector3 pointer = provider.GetMousePositionFromCamera(camera);
			if (pointer.x < PanMouseEdge)
			{
				pan.x -= 1f;
			}
			else if (pointer.x > camera.pixelWidth - PanMouseEdge)
			{
				pan.x += 1f;
			}
			if (pointer.y < PanMouseEdge)
			{
				pan.y -= 1f;
			}
			else if (pointer.y > camera.pixelHeight - PanMouseEdge)
			{
				pan.y += 1f;
			}
		}

		if (IsControlValid(CameraControls.RotateKeyboard))
		{
			if (Input.GetKeyDown(KeyCode.Z))
			{
				orbitAngleRemaining += OrbitStepAngle;
			}
			if (Input.GetKeyDown(KeyCode.C))
			{
				orbitAngleRemaining -= OrbitStepAngle;
			}
		}

		// The wheel steps the game camera's zoom while the pointer is over its view; otherwise it
		// is left for the world camera.
		if (IsControlValid(CameraControls.SteppedZoom) && pointerOverGameView && !ViewControl.IsMouseOverViewControl)
		{
			float wheel = Input.GetAxis("Mouse ScrollWheel");
			if (wheel > 0f)
			{
				StepZoom(1);
			}
			else if (wheel < 0f)
			{
				StepZoom(-1);
			}
		}

		bool moved = false;
		if (orbitAngleRemaining != 0f)
		{
			float step = Mathf.MoveTowards(0f, orbitAngleRemaining, OrbitSpeed * deltaTime);
			orbitAngleRemaining -= step;
			Vector3 focus = GetGameCameraFocus();
			Quaternion turn = Quaternion.AngleAxis(step, Vector3.up);
			cameraTransform.position = focus + turn * (cameraTransform.position - focus);
			cameraTransform.rotation = turn * cameraTransform.rotation;
			moved = true;
		}
		if (zoomDistanceRemaining != 0f)
		{
			float step = Mathf.MoveTowards(0f, zoomDistanceRemaining, ZoomSpeed * deltaTime);
			zoomDistanceRemaining -= step;
			cameraTransform.position += cameraTransform.forward * step;
			moved = true;
		}
		if (pan != Vector2.zero)
		{
			// Any pan by hand ends a glide towards a position.
			centringOnPosition = false;
			if (Vector2.Distance(pan, Vector2.zero) > 1f)
			{
				pan = pan.normalized;
			}
			float distance = Vector3.Distance(cameraTransform.position, GetGameCameraFocus());
			PanGameCamera(pan * PanSpeed * distance * deltaTime);
			moved = true;
		}
		if (centringOnPosition)
		{
			Vector3 offset = centrePosition - GetGameCameraFocus();
			offset.y = 0f;
			if (Vector3.Distance(offset, Vector3.zero) <= 0.01f)
			{
				cameraTransform.position += offset;
				centringOnPosition = false;
			}
			else
			{
				cameraTransform.position += offset * Mathf.Min(1f, CentreSpeed * deltaTime);
			}
			moved = true;
		}
		// Only moves made here are held to the bounds, so a game state may still place the camera
		// itself.
		if (moved && hasPanningBounds)
		{
			Vector3 focus = GetGameCameraFocus();
			float x = Mathf.Clamp(focus.x, panningBoundsMin.x, panningBoundsMax.x);
			float z = Mathf.Clamp(focus.z, panningBoundsMin.y, panningBoundsMax.y);
			cameraTransform.position += new Vector3(x - focus.x, 0f, z - focus.z);
		}
	}

	private void UpdateWorldCamera(float deltaTime)
	{
		Camera camera = WorldCamera;

		if (!worldCameraRotating)
		{
			if (IsControlValid(CameraControls.RotateWorld))
			{
				if (Input.GetKeyDown(KeyCode.Q))
				{
					TurnWorldView(worldRotation - 1, WorldTurnDuration);
				}
				else if (Input.GetKeyDown(KeyCode.E))
				{
					TurnWorldView(worldRotation + 1, WorldTurnDuration);
				}
			}
		}
		MousePositionProvider provider = WorldCameraMousePositionProvider;
		if (IsControlValid(CameraControls.RotateWorldMouse) && provider.IsMousePositionAvailable)
		{
			Vector3 pointer = provider.GetMousePositionFromCamera(camera);
			bool atLeftEdge = pointer.x < 1f;
			bool atRightEdge = pointer.x >= camera.pixelWidth - 1f;
			if (!atLeftEdge && !atRightEdge)
			{
				worldEdgeTurnDone = false;
			}
			else if (!worldEdgeTurnDone && !worldCameraRotating)
			{
				worldEdgeTurnDone = true;
				TurnWorldView(atLeftEdge ? worldRotation - 1 : worldRotation + 1, WorldTurnDuration);
			}
		}
		else
		{
			worldEdgeTurnDone = false;
		}

		if (worldCameraRotating)
		{
			worldRotationElapsed += deltaTime;
			float progress = Mathf.Clamp01(worldRotationElapsed / worldRotationDuration);
			// Eases in and out.
			float eased = progress * progress * (3f - 2f * progress);
			camera.transform.rotation = Quaternion.Slerp(worldRotationFrom, worldRotationTo, eased);
			if (progress >= 1f)
			{
				worldCameraRotating = false;
			}
		}

		// With world zoom no longer valid the view goes back to its normal width.
		if (IsControlValid(CameraControls.WorldZoom))
		{
			bool wheelForGameCamera = IsControlValid(CameraControls.SteppedZoom) && CameraMousePositionProvider.IsMousePositionAvailable;
			if (!wheelForGameCamera && !ViewControl.IsMouseOverViewControl)
			{
				float wheel = Input.GetAxis("Mouse ScrollWheel");
				worldTargetFieldOfView = Mathf.Clamp(worldTargetFieldOfView - wheel * WorldZoomPerWheel, worldNormalFieldOfView * WorldZoomLimit, worldNormalFieldOfView);
			}
		}
		else
		{
			worldTargetFieldOfView = worldNormalFieldOfView;
		}
		if (camera.fieldOfView != worldTargetFieldOfView)
		{
			// MoveTowards lands on the normal width exactly.
			camera.fieldOfView = Mathf.MoveTowards(camera.fieldOfView, worldTargetFieldOfView, WorldZoomSpeed * deltaTime);
		}
	}

	private void UpdateBlurAndSaturation(float deltaTime)
	{
		if (blur == targetBlur && saturation == targetSaturation)
		{
			return;
		}
		blur = Mathf.MoveTowards(blur, targetBlur, blurAndSaturationSpeed * deltaTime);
		saturation = Mathf.MoveTowards(saturation, targetSaturation, blurAndSaturationSpeed * deltaTime);
		if (undoingBlurAndSaturation && blur == targetBlur && saturation == targetSaturation)
		{
			undoingBlurAndSaturation = false;
			blurAndSaturationEnabled = false;
		}
	}

	private void StopGameCameraMovement()
	{
		panUp = false;
		panDown = false;
		panLeft = false;
		panRight = false;
		orbitAngleRemaining = 0f;
		zoomDistanceRemaining = 0f;
		centringOnPosition = false;
	}

	/// <summary>
	/// Moves the zoom level by the given number of steps, within 0 to 2, and sets the game camera
	/// moving forward or back to match.
	/// </summary>
	private void StepZoom(int steps)
	{
		int newLevel = Mathf.Clamp(zoomLevel + steps, 0, MaxZoomLevel);
		if (newLevel == zoomLevel)
		{
			return;
		}
		zoomDistanceRemaining += (newLevel - zoomLevel) * ZoomStepDistance * zoomStepStateMultipler;
		zoomLevel = newLevel;
	}

	private float GetZoomDistance(int level)
	{
		return ZoomBaseDistance - level * ZoomStepDistance * zoomStepStateMultipler;
	}

	/// <summary>
	/// The point on the map's ground the game camera looks at. The ground is at the look-at
	/// target's height, or at zero without one.
	/// </summary>
	private Vector3 GetGameCameraFocus()
	{
		Transform cameraTransform = Camera.transform;
		float groundHeight = lookAtTarget != null ? lookAtTarget.transform.position.y : 0f;
		Vector3 forward = cameraTransform.forward;
		if (forward.y < -0.01f)
		{
			float distance = (groundHeight - cameraTransform.position.y) / forward.y;
			if (distance > 0f)
			{
				return cameraTransform.position + forward * distance;
			}
		}
		// Not looking down at the ground: the point at the zoom distance ahead stands in.
		return cameraTransform.position + forward * GetZoomDistance(zoomLevel);
	}

	/// <summary>
	/// Moves the game camera over the ground, x along the screen's right and y along the screen's
	/// up.
	/// </summary>
	private void PanGameCamera(Vector2 amount)
	{
		Transform cameraTransform = Camera.transform;
		Vector3 forward = cameraTransform.forward;
		forward.y = 0f;
		if (Vector3.Distance(forward, Vector3.zero) < 0.01f)
		{
			// Looking straight down, the top of the screen is the camera's up.
			forward = cameraTransform.up;
			forward.y = 0f;
		}
		forward = forward.normalized;
		Vector3 right = new Vector3(forward.z, 0f, -forward.x);
		cameraTransform.position += right * amount.x + forward * amount.y;
	}

	/// <summary>
	/// Starts the world camera turning to a view (0 left, 1 ahead, 2 right) over the given seconds.
	/// Views past the left or right one are not turned to.
	/// </summary>
	private void TurnWorldView(int view, float duration)
	{
		if (view < WorldViewLeft || view > WorldViewRight)
		{
			return;
		}
		Camera camera = WorldCamera;
		if (view == worldRotation)
		{
			return;
		}
		int previousRotation = worldRotation;
		worldRotation = view;
		worldRotationFrom = camera.transform.rotation;
		worldRotationTo = Quaternion.AngleAxis((view - WorldViewAhead) * WorldViewAngle, Vector3.up) * worldAheadRotation;
		worldRotationElapsed = 0f;
		worldRotationDuration = duration;
		if (duration > 0f)
		{
			worldCameraRotating = true;
		}
		else
		{
			camera.transform.rotation = worldRotationTo;
			worldCameraRotating = false;
		}
		if (OnWorldCameraRotation != null)
		{
			OnWorldCameraRotation(previousRotation, view);
		}
	}

	private static Camera FindCamera(string cameraName)
	{
		GameObject holder = GameObject.Find(cameraName);
		return holder != null ? holder.GetComponent<Camera>() : null;
	}

	/// <summary>
	/// Looks at the map from above at 60 degrees, from the zoom level 0 distance. The interface
	/// sounds play through its AudioSource.
	/// </summary>
	private static Camera MakeGameCamera()
	{
		GameObject holder = new GameObject(GameCameraName);
		Camera camera = holder.AddComponent<Camera>();
		camera.fieldOfView = 45f;
		holder.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
		holder.transform.position = -holder.transform.forward * ZoomBaseDistance;
		holder.AddComponent<AudioSource>();
		return camera;
	}

	/// <summary>
	/// Looks ahead along z with a 30 degree field of view, which DebugText takes as the normal
	/// one.
	/// </summary>
	private static Camera MakeWorldCamera()
	{
		GameObject holder = new GameObject(WorldCameraName);
		Camera camera = holder.AddComponent<Camera>();
		camera.fieldOfView = 30f;
		holder.transform.position = Vector3.zero;
		holder.transform.rotation = Quaternion.identity;
		// The options menu switches these image effects on the world camera.
		holder.AddComponent<SSAOPro>();
		holder.AddComponent<FastBloom>();
		holder.AddComponent<Vignetting>();
		return camera;
	}

	private static Camera MakeUserInterfaceCamera()
	{
		GameObject holder = new GameObject(UserInterfaceCameraName);
		Camera camera = holder.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 1f;
		return camera;
	}

	/// <summary>
	/// Made as a child of the world camera with the same field of view, so the overlay turns with
	/// the world view.
	/// </summary>
	private static Camera MakeWorldUserInterfaceOverlayCamera()
	{
		Camera world = WorldCamera;
		GameObject holder = new GameObject(WorldUserInterfaceOverlayCameraName);
		holder.transform.parent = world.transform;
		holder.transform.localPosition = Vector3.zero;
		holder.transform.localRotation = Quaternion.identity;
		Camera camera = holder.AddComponent<Camera>();
		camera.fieldOfView = world.fieldOfView;
		return camera;
	}

	/// <summary>
	/// The scene's provider whose default camera is this camera, or a screen pointer provider put
	/// on the camera when there is none.
	/// </summary>
	private static MousePositionProvider FindOrMakeMousePositionProvider(Camera camera)
	{
		foreach (MousePositionProvider provider in FindObjectsOfType<MousePositionProvider>())
		{
			if (provider.defaultCamera == camera)
			{
				return provider;
			}
		}
		MousePositionProvider made = camera.gameObject.AddComponent<MousePositionProvider>();
		made.defaultCamera = camera;
		return made;
	}
}
