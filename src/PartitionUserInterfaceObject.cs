/*
 * Drives the on-screen look of one partition. At start it greys inaccessible partitions and
 * launches looping coroutines: one floats a name-and-integrity label, one switches a lighting
 * effect from a static flag, and one plays timed creak sounds. SetCorridorLength sizes the two end
 * transforms and the box collider together. UpdateExplorationState hides the partition on
 * Unexplored; on Explored it reveals the partition with its walls, node entities and connectors.
 * DoPartitionExplosionEffect replaces the running effects with a destruction effect and passes it
 * to the entities inside. Right-clicks send the selected deadnauts to the clicked point.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class PartitionUserInterfaceObject : GameEntityUserInterfaceObject<PartitionGameEntity>
{
    [SerializeField]
    Transform firstEnd = null;
    [SerializeField]
    Transform secondEnd = null;
    [SerializeField]
    TextMeshPro overlayText = null;

    private MeshRenderer overlayTextRenderer;

    /// <summary>
    /// Each end sits (length-1)*0.1 from the centre, while the collider is length*0.2 deep. For
    /// example, length 6 puts the ends at z -0.5 and 0.5 and makes the box 1.2 deep, so it reaches
    /// 0.1 past each end. The collider must be a BoxCollider, because the cast gives null
    /// otherwise.
    /// </summary>
    public void SetCorridorLength(float length){
        float localLength = (length-1f) * 0.1f;

        var firstEndPosition = firstEnd.transform.localPosition;
        var secondEndPosition = secondEnd.transform.localPosition;

        firstEndPosition.z = -localLength;
        secondEndPosition.z = localLength;

        firstEnd.transform.localPosition = firstEndPosition;
        secondEnd.transform.localPosition = secondEndPosition; 

        BoxCollider c = (collider as BoxCollider);
        var size = c.size;
        size.z = (length * 2f) * 0.1f; 
        c.size = size;        
    }

    /// <summary>
    /// Static, so one setting covers every partition. A partition's label picks up a change the
    /// next time its UpdateOverlayTextVisibility runs.
    /// </summary>
    private static bool showPartitionOverlayText = false;

    public static bool ShowPartitionOverlayText {
        get {
            return showPartitionOverlayText;
        }

        set {
            showPartitionOverlayText = value;
        }
    }

    /// <summary>
    /// Also shared by all partitions. CheckLighting polls it every 0.1 s, so toggling it starts or
    /// stops each partition's lighting effect within that interval.
    /// </summary>
    public static bool ShowLightingLevelPerPartition { get; set; }

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        PartitionGameEntity entity = Entity;

        // Inaccessible partitions get a translucent grey colour once, at start.
        if(!entity.IsAccessible){
            ApplyPerMaterialProperty("_Color", new Color(0.4f, 0.4f, 0.4f, 0.5f));
        }

        if (overlayText != null)
        {
            // The text coroutine starts while the label is still hidden. It only changes the text;
            // showing and placing the label happen in UpdateOverlayTextVisibility and LateUpdate.
            overlayTextRenderer = overlayText.renderer as MeshRenderer;
            StartSelfEnablingCoroutine(UpdateOverlayText());

            // Identity rotation keeps the label aligned with world axes whatever the partition's
            // own rotation is.
            overlayText.transform.rotation = Quaternion.identity;

            overlayTextRenderer.enabled = false;
        }

        PlayUISpecialEffect(new RoomDamageUISpecialEffect(), false);
        StartSelfEnablingCoroutine(CheckLighting());
        StartSelfEnablingCoroutine(CreakPartition());
    }

    public void UpdateOverlayTextVisibility()
    {
        if(overlayTextRenderer == null){
            return;
        }

        bool visible = false;

        // The label is shown only when the global switch is on and the partition is not
        // Unexplored.
        if (ShowPartitionOverlayText && Entity.ExplorationState != PartitionGameEntity.ExplorationStates.Unexplored)
        {
            visible = true;
        }

        if (visible)
        {
            // Projects the partition's centre through the main camera into screen space, then back
            // out through the UI camera, so the label sits over the partition on the UI layer.
            // Depth is pinned to the UI anchor's z and height is raised by 0.3.
            Vector3 labelPosition = CameraManager.Camera.WorldToScreenPoint(transform.position);
            Vector3 realLabelPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(labelPosition);
            realLabelPosition.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
            realLabelPosition.y += 0.3f;

            overlayText.transform.position = realLabelPosition;
        }

        overlayTextRenderer.enabled = visible;
    }

    /// <summary>
    /// A negative value means there is no model reading yet. UpdateOverlayText uses it to snap the
    /// shown percentage on the first reading instead of animating up from 0.
    /// </summary>
    private float integrityTarget = -1f;

    private IEnumerator CreakPartition(){
        SoundEmitter emitter = base.GetComponent<SoundEmitter>();

        if(emitter == null){
            yield break;
        }

        // Staggers the first creak per partition by its identifier times a random 2.5-5 factor;
        // for example, partition 4 waits an extra 10-20 s. The offset is zeroed after the first
        // sound, so later waits use only the scaled base delay.
        float initialTimeOffset = Entity.PartitionIdentifier * UnityEngine.Random.Range(2.5f, 5f);

        while(true){
            // Structural integrity is read as a 0-100 percentage and scaled to 0-1.
            float integrity = Entity.GetGameModel<PartitionGameModel>().StructuralIntegrity / 100f;

            float baseDelay = UnityEngine.Random.Range(25f, 50f);
            // Lower integrity shortens the wait and raises the last PlaySound value. At zero
            // integrity the 25-50 s base delay is halved and the value is 0.5; at full integrity
            // the delay is unchanged and the value is 0.25.
            float structureAdjust = Mathf.Lerp(0.5f, 1f, integrity);

            float delay = initialTimeOffset + (baseDelay * structureAdjust);

            yield return new WaitForSeconds(delay);

            emitter.PlaySound("creak", 0f, 0.5f * Mathf.Lerp(1f, 0.5f, integrity));

            // The next delay is counted only after the emitter stops playing, so creaks from one
            // partition never overlap.
            while(emitter.IsPlaying){
                yield return null;
            }

            initialTimeOffset = 0f;
        }
    }

    private IEnumerator UpdateOverlayText()
    {
        string currentName = string.Empty;
        float currentIntegrity = 0f;
        WaitForSeconds wfs = new WaitForSeconds(0.05f);

        if(overlayText != null){
            overlayText.text = "Scanning...";
        }

        float velocity = 0f;

        while (true)
        {
            PartitionGameModel model = Entity.GetGameModel<PartitionGameModel>();

            if (model != null)
            {
                if (integrityTarget < 0)
                {
                    integrityTarget = model.StructuralIntegrity;
                    currentIntegrity = integrityTarget;
                }
                
                integrityTarget = model.StructuralIntegrity;

                // The text is rebuilt only when the name changes or the shown number has not yet
                // reached the target. The printed number is the smoothed value, rounded to a whole
                // percent by the format string.
                if (model.FullName != currentName || currentIntegrity != integrityTarget)
                {                    
                    overlayText.text = string.Format("{0} | {1:0}%", model.FullName, currentIntegrity);
                    currentName = model.FullName;
                }
            }

            // SmoothDamp with a smooth time of 0.25 moves the shown value toward the model's
            // integrity at each 0.05 s step, so a drop from 80 to 50 counts down instead of
            // jumping. It runs even when no model is found, using the last target.
            currentIntegrity = Mathf.SmoothDamp(currentIntegrity, integrityTarget, ref velocity, 0.25f);

            yield return wfs;
        }
    }

    private IEnumerator CheckLighting()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        while (true)
        {
            // While a destruction effect plays, the lighting effect is left alone, so it is not
            // restarted after DoPartitionExplosionEffect has stopped it.
            if (!IsUISpecialEffectPlaying<PartitionDestructionUISpecialEffect>())
            {
                bool effectPlaying = IsUISpecialEffectPlaying<PartitionLightingUIEffect>();

                if (ShowLightingLevelPerPartition && !effectPlaying)
                {
                    PlayUISpecialEffect(new PartitionLightingUIEffect(), false);
                }
                else if (!ShowLightingLevelPerPartition && effectPlaying)
                {
                    StopUISpecialEffect<PartitionLightingUIEffect>();
                }
            }

            yield return wfs;
        }
    }

    /// <summary>
    /// Repeats the label projection every frame while the label is visible, so it keeps tracking
    /// the partition as the camera moves.
    /// </summary>
    protected override void OnUserInterfaceObjectLateUpdate()
    {
        if(overlayTextRenderer != null && overlayTextRenderer.enabled){
            Transform text = overlayText.transform;

            Transform t = transform;
            Transform canvas = UserInterfaceManager.UserInterfaceAnchor.transform;

            Vector3 station = CameraManager.Camera.WorldToScreenPoint(t.position);
            Vector3 p = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(station);

            p.z = canvas.position.z;
            p.y += 0.3f;

            text.position = p;
        }
    }

    /// <summary>
    /// Do an explosion animation for the partition.
    /// </summary>
    public void DoPartitionExplosionEffect()
    {
        // The lighting, damage and reveal effects are stopped first, so of these only the
        // destruction effect remains on the partition.
        StopUISpecialEffect<PartitionLightingUIEffect>();
        StopUISpecialEffect<RoomDamageUISpecialEffect>();
        StopUISpecialEffect<PartitionRevealUISpecialEffect>();

        PlayUISpecialEffect(new PartitionDestructionUISpecialEffect(this, 0.15f), false);

        HashSet<GameEntity> partitionEntities = Entity.GetEntitiesInPartition<GameEntity>();  
        LocationUserInterfaceObject location = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();

        SoundEmitter emitter = GetComponent<SoundEmitter>();
        if (emitter != null)
        {
            // A fresh random pitch of 0.75-1.25 is set before each of the three explode sounds.
            // The second argument on the later two is randomised in 0.2-0.4 and 0.6-0.8.
            var pitchModifier = emitter.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>();
            pitchModifier.Pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            emitter.PlaySound<SoundEmitter.PitchSoundEffectModifier>("explode");

            pitchModifier.Pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            emitter.PlaySound<SoundEmitter.PitchSoundEffectModifier>("explode", UnityEngine.Random.Range(0.2f, 0.4f));

            pitchModifier.Pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            emitter.PlaySound<SoundEmitter.PitchSoundEffectModifier>("explode", UnityEngine.Random.Range(0.6f, 0.8f));
        }

        foreach (var partitionEntity in partitionEntities)
        {
            // Walls, artifacts and power controllers get the same destruction effect as the
            // partition, doors play their own explode effect, and agents, sentinels and portals
            // are deactivated. Entities of any other type are left as they are.
            if (partitionEntity is WallGameEntity || partitionEntity is ArtifactGameEntity || partitionEntity is PowerControllerGameEntity)
            {
                UserInterfaceObject uiObject = partitionEntity.GetUserInterfaceObject();
                uiObject.PlayUISpecialEffect(new PartitionDestructionUISpecialEffect(uiObject, 0.15f), false);
            }
            else if (partitionEntity is DoorGameEntity)
            {
                DoorUserInterfaceObject doorUIObject = partitionEntity.GetUserInterfaceObject<DoorUserInterfaceObject>();
                doorUIObject.PlayDoorExplodeEffect(0.15f);
            }
            else if (partitionEntity is AgentGameEntity ||  partitionEntity is SentinelGameEntity ||
                    partitionEntity is PortalGameEntity ||   partitionEntity is MysteriousArtifactGameEntity)
            {
                partitionEntity.gameObject.SetActive(false);
            }
        }
    }

    public void UpdateExplorationState(PartitionGameEntity.ExplorationStates previousState, PartitionGameEntity.ExplorationStates newState)
    {
        switch (newState)
        {
            // Returning to Unexplored clears the seen state and visibility information of the
            // partition's artifacts and connected doors, then hides the partition and its label.
            case PartitionGameEntity.ExplorationStates.Unexplored:

                var artifactsInPartition = Entity.GetEntitiesInPartition<ArtifactGameEntity>();

                foreach(var artifact in artifactsInPartition){
                    artifact.ResetSeenState();
                    artifact.ClearVisibilityInformation();
                }

                var doors = Entity.GetConnectedDoors();

                for(int i = 0; i < doors.Length; i++){
                    doors[i].ResetSeenState();
                    doors[i].ClearVisibilityInformation();
                }
                Renderer.enabled = false;
                UpdateOverlayTextVisibility();

                break;

            // Partial exploration changes nothing here.
            case PartitionGameEntity.ExplorationStates.PartiallyExplored:
                break;

            case PartitionGameEntity.ExplorationStates.Explored:

                // Explored turns on the partition renderer, reveals its walls, marks the network
                // node visible, and shows the connectors registered for the partition. It then
                // updates the location's discovered points for this partition.
                PlayUISpecialEffect(new PartitionRevealUISpecialEffect(this), false);

                Renderer.enabled = true;

                var walls = Entity.GetEntitiesInPartition<WallGameEntity>();
                walls.ForEach(x => x.GetUserInterfaceObject<WallUserInterfaceObject>().RevealWall());

                UpdateOverlayTextVisibility();

                NodeGameEntity.Node<Point> networkNode = NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>(Entity);
                if(networkNode != null){
                    networkNode.Entity.GetUserInterfaceObject<NetworkNodeUserInterfaceObject>().MarkAsVisible();
                }

                NodeGameEntity.Node<Point> powerNode = NodeGameEntity.GetNodeByPartition<PowerNodeGameEntity>(Entity);

                // A power node of type Connection stays hidden even when its partition is
                // explored.
                if(powerNode != null && powerNode.NodeType != NodeGameEntity.Node<Point>.NodeTypes.Connection){
                    powerNode.Entity.GetUserInterfaceObject().Renderer.enabled = true;
                }

                NodeConnectorGameEntity[] connectors = NodeConnectorGameEntity.GetConnectorsForPartition(Entity);
                connectors.ForEach(x => x.GetUserInterfaceObject().Renderer.enabled = true);

                LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>().UpdateDiscoveredShipPoints(Entity);

                break;
        }
    }

    /// <summary>
    /// Only a plain right-click counts. Holding Shift, having the cursor over a view control, or
    /// clicking an Unexplored partition each cancels the order.
    /// </summary>
    protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState){
        if(!inputState.RightMouseButton){
            return;
        }

        if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
            return;
        }

        if (ViewControl.IsMouseOverViewControl)
            return;

        if(Entity.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored){
            return;
        }

        // All selected deadnauts are sent to the clicked world point. With none selected, nothing
        // happens and no click sound plays.
        var deadnauts = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();

        if(deadnauts.Count > 0 && inputState.RightMouseButton && deadnauts.Count > 0){
            Entity.OrderDeadnautsToPosition(deadnauts, inputState.WorldInputPosition);
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
        }
    }
}
