/*
 * Drives a character equipment screen and an animated stack of character info panels. Three
 * statics are shared by all the static methods: the equip slot being edited, its STIM sub-slot,
 * and the item shown for that slot. Selecting a slot reads the selected agent's equipped item and
 * passes it to UpdateDescriptionWithItem, which lights the attachment icons and refreshes the
 * available-items container. Equip and unequip calls change the agent and then repaint the
 * container. Switching panels plays a bolt-release, panel-swap, bolt-return animation as a
 * coroutine, and a flag blocks new switches until it ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Static entry points reach serialized scene objects through Instance, so those calls need the
/// single instance to exist and be initialised.
/// </summary>
public class CharacterBezelWorldControl : WorldControlDataDelegate< CharacterBezelWorldControl, CharacterDataDelegate >
{
    /// <summary>
    /// Each entry in the panels array pairs one of these modes with the scene object that shows it.
    /// </summary>
    public enum CharacterPanelModes
    {
        PhysicalMental,
        Relationships,
        AttackStats,
        DefenseStats
    }

    /// <summary>
    /// The four slot icons are all reset, then tinted by UpdateDescriptionWithItem from the
    /// attachment points the current item requires.
    /// </summary>
    [SerializeField]
    private TextureViewControl shieldSlotsTexture;

    [SerializeField]
    private TextureViewControl techSlotsTexture;

    [SerializeField]
    private TextureViewControl sensorSlotsTexture;

    [SerializeField]
    private TextureViewControl weaponSlotsTexture;

    /// <summary>
    /// Set to the target mode as soon as a switch starts, not when its animation finishes.
    /// </summary>
    private CharacterBezelWorldControl.CharacterPanelModes currentPanelMode = CharacterBezelWorldControl.CharacterPanelModes.PhysicalMental;
    /// <summary>
    /// Written only by UpdateDescriptionWithItem, so comparing against it tells whether the icons
    /// already show an item.
    /// </summary>
    private static ArtifactGameModel currentItem;
    
    /// <summary>
    /// This frame and availableItemsFrame are shown together in mid-mission mode and hidden
    /// together on the map.
    /// </summary>
    [SerializeField]
    private GameObject equipItemFrameMidMission;

    [SerializeField]
    private GameObject equipItemFrameOnMission;

    [SerializeField]
    private GameObject availableItemsFrame;

    [SerializeField]
    private ContainerViewControl availableItemsContainer;

    /// <summary>
    /// Starts at SUIT; CanEquip and UpdateContainer read it to choose which attachable items are
    /// allowed.
    /// </summary>
    private static ArtifactTemplateManager.EquipTypes currentEquipSlot  = ArtifactTemplateManager.EquipTypes.SUIT;
    /// <summary>
    /// Stays -1 until a STIM slot is chosen, because only the STIM branch of SetCurrentEquipSlot
    /// writes it.
    /// </summary>
    private static int currentEquipSubSlot = -1;

    public static ArtifactGameModel CurrentEquipItem
    {
        get
        {
            return currentItem;
        }
    }

    public static ArtifactTemplateManager.EquipTypes CurrentEquipSlot
    {
        get
        {
            return currentEquipSlot;
        }
    }

    /// <summary>
    /// Records the slot and shows the selected agent's item in it. It refreshes data and the
    /// container even when no agent is selected, so the screen still follows the slot change.
    /// </summary>
    public static void SetCurrentEquipSlot( ArtifactTemplateManager.EquipTypes equipSlot, int subSlot )
    {
        currentEquipSlot = equipSlot;
        DeadnautAgentGameEntity deadnautAgent = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
        if( deadnautAgent != null )
        {
            ArtifactGameModel currentEquippedItem = null;
            DeadnautAgentGameModel deadnautModel = deadnautAgent.GetGameModel<DeadnautAgentGameModel>();
            if( equipSlot == ArtifactTemplateManager.EquipTypes.STIM )
            {
                // STIM items are held in an indexed collection, so the sub-slot picks which one is
                // shown.
                currentEquippedItem = deadnautModel.EquippedStimItems[ subSlot ];
                currentEquipSubSlot = subSlot;
            }
            else
            {
                // The ContainsKey check leaves currentEquippedItem null for a slot with no entry,
                // and an empty slot then clears the description.
                if( deadnautAgent.GetGameModel<DeadnautAgentGameModel>().EquippedItems.ContainsKey( equipSlot ) )
                {
                    currentEquippedItem = deadnautModel.EquippedItems[ equipSlot ];
                }
            }

            // Stored through the description, so the attachment icons follow the slot's item.
            UpdateDescriptionWithItem(currentEquippedItem);
          
            //If the item we want to select is null clear everything currently placed onto this.
            if( currentItem == null )
            {
                // currentItem was just set from the slot, so null here means the slot is empty and
                // the camera should show nothing.
                EquipmentCamera.ClearActiveEquipment();
            }
        }

        DataDelegate.Update();
        Instance.UpdateContainer();
    }

    public static void UpdateEquipmentView()
    {
        // Reading the slot again from the agent's model lets the view pick up an equip or unequip
        // made since the last selection.
        SetCurrentEquipSlot(CurrentEquipSlot, currentEquipSubSlot);
        EquipmentCamera.SetActiveEquipmentBasedOnArtifact(CurrentEquipItem);
        // After SetCurrentEquipSlot has stored this same item, this call returns at once.
        UpdateDescriptionWithItem(CurrentEquipItem);
    }

    /// <summary>
    /// Sets the shown item, recolours the four attachment icons and refreshes the item container.
    /// Passing null clears the item and leaves all icons dimmed.
    /// </summary>
    public static void UpdateDescriptionWithItem( ArtifactGameModel item )
    {
        // Returning early when the item is unchanged also skips the container refresh; the icons
        // already show that item, since every change of currentItem comes through here.
        if (currentItem == item)
        {
            return;
        }
        currentItem = item;

        // Data is refreshed before the icons so that bound values read the new currentItem.
        DataDelegate.Update();

        //Clear troop attach description icons data.
        Instance.weaponSlotsTexture.BeginMaterialPropertyQueue();
        Instance.sensorSlotsTexture.BeginMaterialPropertyQueue();
        Instance.techSlotsTexture.BeginMaterialPropertyQueue();
        Instance.shieldSlotsTexture.BeginMaterialPropertyQueue();

        Instance.weaponSlotsTexture.ApplyPerMaterialProperty("_Alpha", 0.75f);
        Instance.weaponSlotsTexture.ApplyPerMaterialProperty("_Color", Color.white);

        Instance.sensorSlotsTexture.ApplyPerMaterialProperty("_Alpha", 0.75f);
        Instance.sensorSlotsTexture.ApplyPerMaterialProperty("_Color", Color.white);

        Instance.techSlotsTexture.ApplyPerMaterialProperty("_Alpha", 0.75f);
        Instance.techSlotsTexture.ApplyPerMaterialProperty("_Color", Color.white);

        Instance.shieldSlotsTexture.ApplyPerMaterialProperty("_Alpha", 0.75f);
        Instance.shieldSlotsTexture.ApplyPerMaterialProperty("_Color", Color.white);
       
        if (item != null)
        {
            // For example, an item requiring WEAPONS 2 and DEFENSE 0 lights only the weapon icon,
            // at alpha 1 in cyan. A type that is missing from the dictionary or has a count of
            // zero stays dimmed.
            Dictionary<ArtifactTemplateManager.AttachmentTypes, int> attachmentDictionary = item.GetAttachPointsRequired();

            if (attachmentDictionary.ContainsKey(ArtifactTemplateManager.AttachmentTypes.DEFENSE) && attachmentDictionary[ArtifactTemplateManager.AttachmentTypes.DEFENSE] > 0)
            {
                Instance.shieldSlotsTexture.ApplyPerMaterialProperty("_Alpha", 1f);
                Instance.shieldSlotsTexture.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
            }
            if (attachmentDictionary.ContainsKey(ArtifactTemplateManager.AttachmentTypes.SENSORS) && attachmentDictionary[ArtifactTemplateManager.AttachmentTypes.SENSORS] > 0)
            {
                Instance.sensorSlotsTexture.ApplyPerMaterialProperty("_Alpha", 1f);
                Instance.sensorSlotsTexture.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
            }
            if (attachmentDictionary.ContainsKey(ArtifactTemplateManager.AttachmentTypes.TECH) && attachmentDictionary[ArtifactTemplateManager.AttachmentTypes.TECH] > 0)
            {
                Instance.techSlotsTexture.ApplyPerMaterialProperty("_Alpha", 1f);
                Instance.techSlotsTexture.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
            }
            if (attachmentDictionary.ContainsKey(ArtifactTemplateManager.AttachmentTypes.WEAPONS) && attachmentDictionary[ArtifactTemplateManager.AttachmentTypes.WEAPONS] > 0)
            {
                Instance.weaponSlotsTexture.ApplyPerMaterialProperty("_Alpha", 1f);
                Instance.weaponSlotsTexture.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
            }
        }
        // Each queue is closed only after all of its properties are set, default and override
        // alike.
        Instance.weaponSlotsTexture.EndMaterialPropertyQueue();
        Instance.sensorSlotsTexture.EndMaterialPropertyQueue();
        Instance.techSlotsTexture.EndMaterialPropertyQueue();
        Instance.shieldSlotsTexture.EndMaterialPropertyQueue();

        Instance.UpdateContainer();
    }

    /*
        Use this to quickly EQUIP or UNEQUIP something in the game.
        We look at the item passed in - if it is already equipped then lets unequip it.
        If otherwise then we want to unequip whatever is currently in the slot we are hovering over and equip this item.
    */
    public static void EquipItemForSelectedDeadnaut(ArtifactGameModel item)
    {
        DeadnautAgentGameEntity deadnautAgent = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
        if (deadnautAgent != null)
        {
            if (!CanEquip(item, CurrentEquipSlot))
            {
                return;
            }

            // Removes whatever is in the current slot, or does nothing if it is empty.
            UnequipItemAtSlotForSelectedDeadnaut(CurrentEquipSlot, currentEquipSubSlot);

            if (CurrentEquipSlot == ArtifactTemplateManager.EquipTypes.STIM)
            {
                deadnautAgent.EquipItem(CurrentEquipSlot, item, currentEquipSubSlot);
            } else
            {
                deadnautAgent.EquipItem(CurrentEquipSlot, item);
            }
            // Data is refreshed only when an agent was found. The container below is repainted
            // either way.
            DataDelegate.Update();
        }

        Instance.UpdateContainer();
    }

    /// <summary>
    /// Removes the item held in the given slot or STIM sub-slot. When the slot is empty nothing
    /// changes except the container repaint.
    /// </summary>
    public static void UnequipItemAtSlotForSelectedDeadnaut( ArtifactTemplateManager.EquipTypes equipSlot, int subSlot )
    {
        DeadnautAgentGameEntity deadnautAgent = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
        if( deadnautAgent != null )
        {
            ArtifactGameModel currentEquippedItem = null;
            if( equipSlot == ArtifactTemplateManager.EquipTypes.STIM )
            {
                DeadnautAgentGameModel deadnautModel = deadnautAgent.GetGameModel<DeadnautAgentGameModel>();
                currentEquippedItem = deadnautModel.EquippedStimItems[ subSlot ];
            }
            else
            {
                DeadnautAgentGameModel deadnautModel = deadnautAgent.GetGameModel<DeadnautAgentGameModel>();
                // TryGetValue leaves currentEquippedItem null when the slot has no entry, which
                // skips the unequip.
                deadnautModel.EquippedItems.TryGetValue(equipSlot, out currentEquippedItem);
            }
            
            if(currentEquippedItem != null)
            {
                deadnautAgent.UnEquipItem(currentEquippedItem);

                // Data is refreshed only after a real removal.
                DataDelegate.Update();
            }
        }

        Instance.UpdateContainer();
    }

    /// <summary>
    /// Map layout hides the editable frames and the item list, then focuses the view on the agent's
    /// suit.
    /// </summary>
    public static void ConfigureEquipScreenForMap()
    {
        Instance.equipItemFrameMidMission.gameObject.SetActive(false);
        Instance.availableItemsFrame.gameObject.SetActive(false);

        Instance.equipItemFrameOnMission.gameObject.SetActive(true);
        
        DeadnautAgentGameEntity deadnautAgent = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
        if (deadnautAgent != null)
        {
            // Reads the suit through the base AgentGameModel. The suit focus is skipped when none
            // is equipped.
            ArtifactGameModel currentEquippedSuitItem = deadnautAgent.GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
            if(currentEquippedSuitItem != null)
            {
                // The sub-slot of 0 is not stored for SUIT. The following UpdateEquipmentView
                // calls SetCurrentEquipSlot again with whatever sub-slot was last stored.
                SetCurrentEquipSlot(ArtifactTemplateManager.EquipTypes.SUIT, 0);
                EquipmentCamera.SetActiveEquipmentBasedOnArtifact(currentEquippedSuitItem);
                UpdateEquipmentView();
            }
        }

        // This runs whether or not an agent is selected, so the frame toggles above are still
        // reflected.
        DataDelegate.Update();
    }

    /// <summary>
    /// Mirrors ConfigureEquipScreenForMap with the frame visibility reversed.
    /// </summary>
    public static void ConfigureEquipScreenForMidMission()
    {
        Instance.equipItemFrameMidMission.gameObject.SetActive(true);
        Instance.availableItemsFrame.gameObject.SetActive(true);

        Instance.equipItemFrameOnMission.gameObject.SetActive(false);

        DeadnautAgentGameEntity deadnautAgent = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
        if( deadnautAgent != null )
        {
            ArtifactGameModel currentEquippedSuitItem = deadnautAgent.GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
            if( currentEquippedSuitItem != null )
            {
                SetCurrentEquipSlot( ArtifactTemplateManager.EquipTypes.SUIT, 0 );
                EquipmentCamera.SetActiveEquipmentBasedOnArtifact( currentEquippedSuitItem );
                UpdateEquipmentView();
            }
        }

        DataDelegate.Update();
    }

    [SerializeField]
    private Panel[] panels;

    [System.Serializable]
    private class Panel
    {
        [SerializeField]
        private CharacterPanelModes panelMode;
        [SerializeField]
        private GameObject panelObject;

        public CharacterPanelModes PanelMode
        {
            get
            {
                return panelMode;
            }
        }

        public GameObject PanelObject
        {
            get
            {
                return panelObject;
            }
        }
    }

    /// <summary>
    /// The route of a panel switch: the new panel starts at back and ends at front, and the old
    /// panel goes through mid to down.
    /// </summary>
    [SerializeField]
    private Transform frontPosition;
    [SerializeField]
    private Transform backPosition;
    [SerializeField]
    private Transform midPosition;
    [SerializeField]
    private Transform downPosition;
    
    /// <summary>
    /// Bolts slide out before the panels move and return afterwards. Left and right sets move in
    /// opposite directions along their own forward axes.
    /// </summary>
    [SerializeField]
    private Transform[] leftBolts;
    [SerializeField]
    private Transform[] rightBolts;

    [SerializeField]
    private AudioClip panelSwitchSoundClip;
    
    /// <summary>
    /// Built once from panels. It stays null until initialisation, and SetPanelMode checks for
    /// that.
    /// </summary>
    private Dictionary<CharacterPanelModes, GameObject> panelDictionary;
    /// <summary>
    /// The selection seen at the last check, used to trigger an update only when the selection
    /// changes.
    /// </summary>
    private GameObject lastSelectedGameObject;

    /// <summary>
    /// Set by SetPanelMode and cleared only at the end of DoPanelSwitchAnimation, so at most one
    /// switch runs at a time.
    /// </summary>
    private bool panelsAnimating;

    public override void ConfigureDelegate(ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
    {
        // Passes the update interval in seconds, the state after which initialisation happens and
        // the states that suspend this delegate back to the base class.
        updateRate = 0.1f;
        initialiseAfterGameState = typeof(UniverseGameState);
        suspendOnGameState = new System.Type[] { typeof(GameOverGameState), typeof(GameWinGameState), typeof(MainMenuGameState) };
    }

    public override void OnPostDataDelegateInitialisation()
    {
        // The null check builds the dictionary only once. Calling Add again would throw on keys
        // already present, as it would for two panels with the same mode.
        if (panelDictionary == null)
        {
            panelDictionary = new Dictionary<CharacterPanelModes, GameObject>(EnumComparer<CharacterPanelModes>.Comparer);
            foreach (Panel panel in panels)
            {
                panelDictionary.Add(panel.PanelMode, panel.PanelObject);
            }
        }

        if(availableItemsContainer != null)
        {
            // The polling coroutine starts only when a container is assigned, which
            // UpdateContainer also needs.
            StartSelfEnablingCoroutine(UpdateAvailableItemsContainer());
        }
    }

    /// <summary>
    /// Returns true once per change of the selected object. Caching the new selection makes later
    /// calls return false until it changes again.
    /// </summary>
    public override bool DataDelegateUpdateRequired()
    {
        bool updateRequired = false;
        if (lastSelectedGameObject != UserInterfaceManager.SelectedGameObject)
        {
            lastSelectedGameObject = UserInterfaceManager.SelectedGameObject;
            updateRequired = true;
        }
        return updateRequired;
    }

    /// <summary>
    /// Ignored before initialisation, during an animation, or when the mode is already current.
    /// Otherwise it hides stray panels, plays the switch sound and starts the animation.
    /// </summary>
    public static void SetPanelMode(CharacterPanelModes mode)
    {
        if(Instance.panelDictionary == null)
        {
            return;
        }

        if(Instance.panelsAnimating)
        {
            return;
        }

        if(mode == Instance.currentPanelMode)
        {
            return;
        }

        //Turn off every panel except the current one.
        foreach(KeyValuePair<CharacterPanelModes, GameObject> pair in Instance.panelDictionary)
        {
            // The current panel stays visible because the animation moves it out. Every other
            // panel is hidden so only the old and new panels show.
            if (pair.Key != Instance.currentPanelMode)
            {
                pair.Value.SetActive(false);
            }
        }

        GameObject currentPanel = Instance.panelDictionary[ Instance.currentPanelMode ];
        GameObject newPanel = Instance.panelDictionary[ mode ];
        
        // Set before the coroutine starts, so a second call in the same frame is already rejected.
        Instance.panelsAnimating = true;

        //Before we begin animating play a fun sound
        CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.panelSwitchSoundClip, 0.4f);

        //Start the animation.
        Instance.StartCoroutine( Instance.DoPanelSwitchAnimation(currentPanel, newPanel) );

        // Setting the mode now makes a repeat request for the same target return early.
        Instance.currentPanelMode = mode;
    }

    public static bool ArePanelsAnimating
    {
        get
        {
            return Instance.panelsAnimating;
        }
    }

    /// <summary>
    /// Runs in four phases, each a frame-by-frame loop: bolts out, old panel through mid to down,
    /// new panel to front, bolts back. Each phase waits for the one before it.
    /// </summary>
    private IEnumerator DoPanelSwitchAnimation(GameObject currentPanel, GameObject newPanel)
    {
        // Smooth times in seconds for Vector3.SmoothDamp, which are roughly how long each move
        // takes to settle.
        float boltSpeed = 0.04f;
        float panelSpeed = 0.09f;

        //new panel appears to the back
        newPanel.gameObject.transform.position = backPosition.transform.position;
        // The new panel is activated at the back position so it is hidden behind the current one
        // until it moves forward.
        newPanel.gameObject.SetActive(true);

        // The 6 is only an initial capacity. Any number of bolts in the two arrays is handled.
        List<Transform> allBolts = new List<Transform>(6);

        allBolts.AddRange(leftBolts);
        allBolts.AddRange(rightBolts);

        List<Vector3> allBoltStartPositions = new List<Vector3>(6);
        List<Vector3> allBoltEndPositions = new List<Vector3>(6);
        List<Vector3> allBoltVelocities = new List<Vector3>(6);

        for (int index = 0; index < allBolts.Count; ++index)
        {
            allBoltStartPositions.Add(allBolts[index].transform.position);
            // Right bolts move 0.075 units back along their forward axis and left bolts move 0.075
            // forward. Their start positions are kept for the return phase.
            if (System.Linq.Enumerable.Contains(rightBolts, allBolts[index]))
            {
                allBoltEndPositions.Add(allBolts[index].transform.position - allBolts[index].transform.forward * 0.075f);
            } else
            {
                allBoltEndPositions.Add(allBolts[index].transform.position + allBolts[index].transform.forward * 0.075f);
            }
            

            allBoltVelocities.Add(Vector3.zero);
        }

        // Holds the indices of bolts that have arrived. The loop ends when its size equals the
        // bolt count.
        HashSet<int> finishedBolts = new HashSet<int>();

        //Move the bolts to the end.
        while( true )
        {
            if(finishedBolts.Count == allBolts.Count)
            {
                break;
            }

            for (int index = 0; index < allBolts.Count; ++index)
            {
                if (finishedBolts.Contains(index))
                {
                    continue;
                }

                Transform bolt = allBolts[index];
                Vector3 boltVelocity = allBoltVelocities[index];

                // Velocity is read from and written back to the list because SmoothDamp updates it
                // by ref each frame.
                bolt.transform.position = Vector3.SmoothDamp(bolt.transform.position, allBoltEndPositions[index], ref boltVelocity, boltSpeed);
                allBoltVelocities[index] = boltVelocity;

                // A bolt within 0.005 units is snapped exactly onto its target. Without the snap
                // it would only approach the target and never reach it.
                if (Vector3.Distance(bolt.transform.position, allBoltEndPositions[index]) < 0.005f)
                {
                    bolt.transform.position = allBoltEndPositions[index];
                    finishedBolts.Add(index);
                }
            }

            yield return null;
        }
        // Emptied so the same set can track arrivals in the return phase.
        finishedBolts.Clear();

        //Move the current panel to the mid position.
        Vector3 velocity = Vector3.zero;
        // One velocity is shared by all three panel moves, so each move starts with whatever speed
        // the previous move left.
        while (Vector3.Distance(currentPanel.transform.position, midPosition.position) > 0.0075f)
        {
            currentPanel.transform.position = Vector3.SmoothDamp(currentPanel.transform.position, midPosition.position, ref velocity, panelSpeed);
            yield return null;
        }
        // Snapping to mid gives the next move an exact starting point.
        currentPanel.transform.position = midPosition.transform.position;

        //Move the current panel to the down position.
        while (Vector3.Distance(currentPanel.transform.position, downPosition.position) > 0.0075f)
        {
            currentPanel.transform.position = Vector3.SmoothDamp(currentPanel.transform.position, downPosition.position, ref velocity, panelSpeed);
            yield return null;
        }

        // The old panel is hidden once it is within 0.0075 units of down, without being snapped
        // there.
        currentPanel.gameObject.SetActive(false);
        
        //Move the new panel towards the front position.
        while (Vector3.Distance(newPanel.transform.position, frontPosition.position) > 0.0075f)
        {
            newPanel.transform.position = Vector3.SmoothDamp(newPanel.transform.position, frontPosition.position, ref velocity, panelSpeed);
            yield return null;
        }
        // The new panel is snapped exactly onto front, where the next switch will treat it as the
        // current panel.
        newPanel.transform.position = frontPosition.position;



        //Move the bolts back.
        while (true)
        {
            if (finishedBolts.Count == allBolts.Count)
            {
                break;
            }

            for (int index = 0; index < allBolts.Count; ++index)
            {
                if (finishedBolts.Contains(index))
                {
                    continue;
                }

                Transform bolt = allBolts[index];
                Vector3 boltVelocity = allBoltVelocities[index];

                // Reuses each bolt's velocity from the outward phase, which is near zero after
                // that phase settled.
                bolt.transform.position = Vector3.SmoothDamp(bolt.transform.position, allBoltStartPositions[index], ref boltVelocity, boltSpeed);
                allBoltVelocities[index] = boltVelocity;

                if (Vector3.Distance(bolt.transform.position, allBoltStartPositions[index]) < 0.005f)
                {
                    bolt.transform.position = allBoltStartPositions[index];
                    finishedBolts.Add(index);
                }
            }

            yield return null;
        }


        // Cleared only here, after every phase has completed, which allows SetPanelMode to run
        // again.
        panelsAnimating = false;
    }

    /// <summary>
    /// Repaints the container every 0.1 seconds, so item colours catch up with inventory changes
    /// made elsewhere.
    /// </summary>
    private IEnumerator UpdateAvailableItemsContainer()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        while (true)
        {
            UpdateContainer();
            yield return wfs;
        }
    }

    /// <summary>
    /// Returns false when no agent is selected, when a slot other than SUIT has no suit to attach
    /// to, or when the item is not among the attachable items the agent reports for the current
    /// equip slot.
    /// </summary>
    private static bool CanEquip(ArtifactGameModel item, ArtifactTemplateManager.EquipTypes slot)
    {
        DeadnautAgentGameEntity deadnautAgent = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();

        if (deadnautAgent == null)
        {
            return false;
        }

        //Only allow this stuff to be equipped if the deadnaut has a suit equipped.
        if (slot != ArtifactTemplateManager.EquipTypes.SUIT)
        {
            // A suit is needed first because every other slot attaches to it.
            ArtifactGameModel equippedSuit = deadnautAgent.GetGameModel<DeadnautAgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
            if (equippedSuit == null)
            {
                return false;
            }
        }

        HashSet<ArtifactGameModel> attachableInventoryItems = deadnautAgent.GetKnownAttachableItemsForEquipSlot(CurrentEquipSlot, true);
        if (!attachableInventoryItems.Contains(item))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tints each listed item white if it can go in the current slot and grey if not. It does
    /// nothing outside mid-mission unless map equipping is enabled for debugging.
    /// </summary>
    private void UpdateContainer()
    {
        if(!GameStateManager.IsGameStateActive<MidMissionGameState>() && !DebugManager.EnableMapEquipping )
        {
            return;
        }

        if (availableItemsContainer == null)
        {
            return;
        }
        
        DeadnautAgentGameEntity deadnautAgent = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
        
        if (deadnautAgent == null)
        {
            return;
        }

        ArtifactGameModel equippedSuit = deadnautAgent.GetGameModel<DeadnautAgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
        HashSet<ArtifactGameModel> attachableInventoryItems;
        // With no suit equipped, only the SUIT slot lists attachable items. For any other slot the
        // empty set below greys out every entry.
        if (equippedSuit != null ||
            CurrentEquipSlot == ArtifactTemplateManager.EquipTypes.SUIT)
        {
            attachableInventoryItems = deadnautAgent.GetKnownAttachableItemsForEquipSlot(CurrentEquipSlot, true);
        }
        else
        {
            attachableInventoryItems = new HashSet<ArtifactGameModel>();
        }
        foreach (KeyValuePair<ViewControl, object> activeInventoryViewControls in availableItemsContainer.ControlsToObjects)
        {
            ViewControl viewControl                 = activeInventoryViewControls.Key;
            // Entries whose object is not an ArtifactGameModel become null here and are greyed
            // unless the set contains null.
            ArtifactGameModel inventoryItemGameModel= activeInventoryViewControls.Value as ArtifactGameModel;
            
            if (attachableInventoryItems.Contains(inventoryItemGameModel))
            {
                //Set the color white, GREEN THUMBS UP
                viewControl.ApplyPerMaterialProperty("_FaceColor", Color.white);
            }
            else
            {
                //Apply color gray
                viewControl.ApplyPerMaterialProperty("_FaceColor", Color.gray);
            }
        }
    }
}
