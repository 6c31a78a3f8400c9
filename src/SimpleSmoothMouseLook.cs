using UnityEngine;
using System.Linq;
using System.Collections;

[AddComponentMenu("Camera/Simple Smooth Mouse Look ")]
public class SimpleSmoothMouseLook : MonoBehaviour
{
    /// <summary>
    /// Total range per axis in degrees, split evenly around zero. 180 on y limits pitch to -90..90,
    /// and a value of 360 or more turns clamping off for that axis.
    /// </summary>
    public Vector2 clampInDegrees = new Vector2(360, 180);
    public Vector2 sensitivity = new Vector2(2, 2);
    /// <summary>
    /// Also used as a lerp divisor, so it must not be zero. A value of 3 moves the smoothed delta a
    /// third of the way to the raw delta each frame.
    /// </summary>
    public Vector2 smoothing = new Vector2(3, 3);
    Vector2 _mouseAbsolute;
    Vector2 _smoothMouse;

    public bool lockCursor;
    public Vector2 targetDirection;
    public Vector2 targetCharacterDirection;

    [SerializeField]
    private float zoomFov;          // The field of view of the camera when zoomed
    private float normalFov;        // The original field of view of the camera

    [SerializeField]
    private bool stopMouseInput;
    
    private float zoomVelocity;     // The velocity at which the camera zooms in and out
    public GameObject characterBody;

    private static bool doingCinematics;
    

    void Start()
    {
        // Set target direction to the camera's initial orientation.
        targetDirection = transform.localRotation.eulerAngles;

        // Retrieves normal camera field of view at start
        normalFov = camera.fieldOfView;

        // Set target direction for the character body to its inital state.
        if (characterBody)
            targetCharacterDirection = characterBody.transform.localRotation.eulerAngles;

        ConfigureCinematicMode();
    }

    void Update()
    {
        // Ensure the cursor is always locked when set
        Screen.lockCursor = lockCursor;

        // Allow the script to clamp based on a desired target value.
        var targetOrientation = Quaternion.Euler(targetDirection);
        var targetCharacterOrientation = Quaternion.Euler(targetCharacterDirection);

        // Get raw mouse input for a cleaner reading on more sensitive mice.
        var mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
        
        // Only accept mouse input while Tab is held
        this.stopMouseInput = Input.GetKey(KeyCode.Tab);
        // stopMouseInput is true only while Tab is held, so mouse movement is thrown away whenever
        // Tab is up.
        if (!stopMouseInput)
        {
            mouseDelta = Vector2.zero;
        }

        // Scale input against the sensitivity setting and multiply that against the smoothing value.
        mouseDelta = Vector2.Scale(mouseDelta, new Vector2(sensitivity.x * smoothing.x, sensitivity.y * smoothing.y));

        // Interpolate mouse movement over time to apply smoothing delta.
        _smoothMouse.x = Mathf.Lerp(_smoothMouse.x, mouseDelta.x, 1f / smoothing.x);
        _smoothMouse.y = Mathf.Lerp(_smoothMouse.y, mouseDelta.y, 1f / smoothing.y);

        // Find the absolute mouse movement value from point zero.
        _mouseAbsolute += _smoothMouse;

        // Clamp and apply the local x value first, so as not to be affected by world transforms.
        if (clampInDegrees.x < 360)
        {
            _mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);
        }

        // Then clamp and apply the global y value.
        var yRotation = Quaternion.AngleAxis(-_mouseAbsolute.y, targetOrientation * Vector3.right);
        transform.localRotation = yRotation;
        if (clampInDegrees.y < 360)
        {
            _mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);
        }

        // Applied after the pitch, so pitch is measured relative to the starting orientation.
        transform.localRotation *= targetOrientation;

        // If there's a character body that acts as a parent to the camera
        if (characterBody)
        {
            // Replaces the body's local rotation outright each frame, then reapplies its starting
            // orientation.
            var xRotation = Quaternion.AngleAxis(_mouseAbsolute.x, characterBody.transform.up);
            characterBody.transform.localRotation = xRotation;
            characterBody.transform.localRotation *= targetCharacterOrientation;
        }
        // Otherwise, rotate the camera to look left and right.
        else
        {
            var xRotation = Quaternion.AngleAxis(_mouseAbsolute.x, transform.InverseTransformDirection(Vector3.up));
            transform.localRotation *= xRotation;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Each press starts a new coroutine. The DoingCinematics check makes any extra run
            // exit at once.
            StartCoroutine(DoCinematics());
        }
    }


    private void ConfigureCinematicMode()
    {
    }

    /// <summary>
    /// Static, so it is shared by every instance. It stays true for the whole ending sequence.
    /// </summary>
    public static bool DoingCinematics
    {
        get { return doingCinematics; }
        private set { doingCinematics = value; }
    }

    /// <summary>
    /// Ending sequence: reveals the map, turns off damage and audio, removes the cards one by one,
    /// destroys the ship, then switches to game over. Apart from the flag, nothing it changes is
    /// restored.
    /// </summary>
    IEnumerator DoCinematics()
    {
        if (DoingCinematics)
        {
            yield break;
        }
        DoingCinematics = true;

        // 15000 * 60 = 900000.
        MissionClock.SetMissionClock(15000 * 60);

        // Disable fog of war
        LocationGameEntity.CurrentLocation.Partitions.Values.ForEach(x => x.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored));

        // Disable "combat"
        Combat.Attack.DisableDamage = true;

        // Show "everything"
        var enemies = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>();
        enemies.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        
        var furniture = EntityManager.GetEntitiesOfType<ArtifactGameEntity>();
        furniture.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        
        var doors = EntityManager.GetEntitiesOfType<DoorGameEntity>();
        doors.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        
        var sentinels = EntityManager.GetEntitiesOfType<SentinelGameEntity>();
        sentinels.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        
        var power = EntityManager.GetEntitiesOfType<PowerControllerGameEntity>();
        power.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        
        var portals = EntityManager.GetEntitiesOfType<PortalGameEntity>();
        portals.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);

        // Remove fog of war
        LocationUserInterfaceObject.SetFogOfWarOpacity(0);

        // Disable the corner ui
        CameraManager.WorldUserInterfaceOverlayCamera.enabled = false;

        // Disable audio
        CameraManager.Camera.GetComponent<AudioSource>().Stop();

        // Kill cards in pseudo random order
        var cards = GameObject.FindGameObjectsWithTag("Cards").Select(x => x.GetComponent<CardViewControl>()).Shuffle().ToList();
        // Fixed one-minute pause before the first card goes.
        yield return new WaitForSeconds(60);
        while (cards.Count > 0)
        {
            var card = cards.Random();
            card.DoCinematicDeath();
            cards.Remove(card);

            // The delay shrinks as cards run out. With 4 left it is 8 to 12 seconds, and after the
            // last card it is zero.
            yield return new WaitForSeconds(cards.Count * Random.Range(2.0f, 3.0f));
        }

        // Wait for them to finish
        yield return new WaitForSeconds(3.5f);

        // Kill the floor
        LocationGameEntity.CurrentLocation.DoShipDestruction();

        // Wait for it to take affect
        while (true)
        {
            // Polled once per frame. If the location never reports the destruction as finished,
            // the sequence stays here.
            if (!LocationGameEntity.CurrentLocation.DoingShipDestruction)
            {
                break;
            }
            yield return null;
        }

        // Wait for it to properly fade out
        yield return new WaitForSeconds(2.5f);

        // Disable the UI screens
        Object.FindObjectsOfType<LEDWorldControl>().ForEach(x => x.gameObject.SetActive(false));

        // Go to game over
        GameStateManager.SetGameState<GameOverGameState>();

        // Cleared only after the game-over switch, so a second sequence cannot start before then.
        DoingCinematics = false;
    }

    


}
