/*
 * Runs a map view for a hack. While it is active the camera looks straight down and is zoomed in,
 * and the network node graph and every watcher entity are shown; on exit the camera and the graph
 * visibility are put back. Callers set the static hack source, the hacking deadnaut and an
 * optional centring object before activation. Deactivation clears all three, so they must be set
 * again before each entry. Every tenth of a second the update checks that the deadnaut is alive
 * and within 0.3 units of the source, and leaves the state if not, as Escape does.
 */
using UnityEngine;

public class MapHackingGameState : GameState
{
	/// <summary>
	/// Object the camera is moved over after activation; when null the camera stays where
	/// ResetGameCamera puts it.
	/// </summary>
	static GameObject centreCameraOnObjectOnActivation;

	/// <summary>
	/// Graph visibility read on activation and reapplied on exit to both the graph and the
	/// watchers; it is true until the first activation.
	/// </summary>
	static bool previousNetworkOverlayState = true;

	/// <summary>
	/// Static so it can be set before the state is activated; the alive check reads both of these,
	/// and deactivation clears them.
	/// </summary>
	static ArtifactGameEntity hackSourceArtifact;
	static DeadnautAgentGameEntity hackingDeadnaut;

	Vector3 previousCameraPosition;
	Quaternion previousCameraRotation;
	float previousCameraFOV;
	int previousCameraZoomState;

	/// <summary>
	/// Game time when the next hacker check is due; it starts at 0, so the first foreground update
	/// checks at once.
	/// </summary>
	float checkHackerAliveTimer;

	public static ArtifactGameEntity HackSource
	{
		get { return hackSourceArtifact; }
	}

	public static DeadnautAgentGameEntity HackingDeadnaut
	{
		get { return hackingDeadnaut; }
	}

	public static void CentreCameraOnObjectPostActivation(GameObject go)
	{
		centreCameraOnObjectOnActivation = go;
	}

	public static void SetHackSource(ArtifactGameEntity hackSource)
	{
		hackSourceArtifact = hackSource;
	}

	public static void SetHackingDeadnaut(DeadnautAgentGameEntity deadnaut)
	{
		hackingDeadnaut = deadnaut;
	}

	public override void OnPostGameStateActivation()
	{
		CameraManager.ClearValidCameraControls();
		CameraManager.SetValidCameraControls(CameraManager.CameraControls.PanKeyboard, CameraManager.CameraControls.RotateKeyboard, CameraManager.CameraControls.PanMouse, CameraManager.CameraControls.RotateWorld, CameraManager.CameraControls.SteppedZoom, CameraManager.CameraControls.WorldZoom);

		// Cache where the camera is so we can put it back on exit.
		previousCameraPosition = CameraManager.Camera.transform.position;
		previousCameraRotation = CameraManager.Camera.transform.rotation;
		previousCameraFOV = CameraManager.Camera.fieldOfView;
		previousCameraZoomState = CameraManager.ZoomLevel;

		// Set it to a standard position.
		CameraManager.Camera.transform.localEulerAngles = new Vector3(90f, 0f, 0f);

		// Zoom in a bit
		CameraManager.Camera.fieldOfView /= 2f;
		// Doubles the stepped-zoom factor while this state is active; deactivation sets it back to
		// 1.
		CameraManager.ZoomStepStateMultipler = 2f;

		// Reset the camera: this needs to be done after the camera settings above are set.
		CameraManager.ResetGameCamera();

		if (centreCameraOnObjectOnActivation != null)
		{
			// Only X and Z come from the object and the height is kept, so an object at (12, 0,
			// -4) with the camera at y 30 puts the camera at (12, 30, -4).
			var cameraXZ = centreCameraOnObjectOnActivation.transform.position;
			cameraXZ.y = CameraManager.Camera.transform.position.y;
			CameraManager.Camera.transform.position = cameraXZ;
		}

		// Read before the graph is forced visible, so a graph that was hidden before entry is
		// hidden again on exit.
		previousNetworkOverlayState = NodeGameEntity.GetNodeGraphVisibility<NetworkNodeGameEntity>();
		NetworkNodeUserInterfaceObject.ClearSourceNode();
		NodeGameEntity.SetNodeGraphVisibility<NetworkNodeGameEntity>(true);

		EntityManager.GetEntitiesOfType<WatcherGameEntity>().ForEach(x => x.SetVisibleState(true));
	}

	public override void OnPreGameStateDeactivation()
	{
		CameraManager.Camera.transform.position = previousCameraPosition;
		CameraManager.Camera.transform.rotation = previousCameraRotation;
		CameraManager.Camera.fieldOfView = previousCameraFOV;
		CameraManager.SetZoomLevel(previousCameraZoomState);
		CameraManager.ZoomStepStateMultipler = 1f;

		// With these cleared, an activation without fresh Set calls has no centring target, and
		// the first alive check backs out at once because the deadnaut is null.
		hackingDeadnaut = null;
		centreCameraOnObjectOnActivation = null;
		hackSourceArtifact = null;

		NetworkNodeUserInterfaceObject.ClearSourceNode();
		NodeGameEntity.SetNodeGraphVisibility<NetworkNodeGameEntity>(previousNetworkOverlayState);

		// Watchers take the graph's earlier visibility, not whatever visibility they had
		// themselves before entry.
		EntityManager.GetEntitiesOfType<WatcherGameEntity>().ForEach(x => x.SetVisibleState(previousNetworkOverlayState));
	}

	public override void OnInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape)) {
			GameStateManager.BackUpGameState();
		}
	}

	public override void OnForegroundUpdate()
	{
		// Throttles the check to once every 0.1 seconds of TimeManager time.
		if (TimeManager.Time >= checkHackerAliveTimer) {
			// The negation catches a deadnaut whose Unity object has been destroyed but whose
			// reference is not null. The distance is a full 3D distance.
			if (hackingDeadnaut == null || !hackingDeadnaut || hackingDeadnaut.IsDead || Vector3.Distance(hackingDeadnaut.transform.position, hackSourceArtifact.transform.position) > 0.3f) {
				GameStateManager.BackUpGameState();
				// Returning here skips rescheduling the timer, because the state is being left.
				return;
			}

			checkHackerAliveTimer = TimeManager.Time + 0.1f;
		}
	}
}
