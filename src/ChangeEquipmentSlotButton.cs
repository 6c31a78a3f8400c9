/*
 * Handles clicks and hover on one equipment slot of the selected deadnaut, which is picked by an
 * inspector-set slot type and number. A left click on a normal slot makes it the current equip
 * slot. For a stim slot, while the map or map-hacking state is active, the same click also tries
 * to use the stim. A right click, or a left click on the unequip variant, removes the item in the
 * slot, but only mid-mission outside deployment or when map equipping is enabled for debugging.
 * Hovering shows the slot's item in the description panel and on the equipment camera, or clears
 * both when the slot is empty.
 */
using System;

using UnityEngine;

//Change Equipment Slot (Artifact Type) Button
public class ChangeEquipmentSlotButton : ViewControlInputHandler
{
	[SerializeField]
	private ArtifactTemplateManager.EquipTypes slotType;
	[SerializeField]
	private int slotNumber;
	[SerializeField]
	private bool isUnEquip;
		
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		//Select an item to equip
		if (inputState.LeftMouseButton && !isUnEquip)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
			
			CharacterBezelWorldControl.SetCurrentEquipSlot(slotType, slotNumber);
			
			//Use stim if slot type is stim.
			if (slotType == ArtifactTemplateManager.EquipTypes.STIM)
			{
				if (GameStateManager.IsGameStateActive<MapGameState>() || GameStateManager.IsGameStateActive<MapHackingGameState>())
				{
					DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
					// The null check skips empty stim slots, and the sound plays only when
					// ActivateStim reports success.
					if (deadnaut != null && deadnaut.GetGameModel<DeadnautAgentGameModel>().EquippedStimItems[slotNumber] != null && deadnaut.ActivateStim(slotNumber, DateTime.Now))
						UserInterfaceManager.PlayUseStimSound();
				}
			}		
		}
		//Right-Click or Click on UnEquip (Top Region) button will Unequip current Item at slot
		else if (inputState.RightMouseButton || (inputState.LeftMouseButton && isUnEquip))
		{
			//Only allow unequipping during a mission or if debugging
			if (GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment || DebugManager.EnableMapEquipping)
			{
				// The condition above groups as (mid-mission and not deploying) or the debug flag,
				// so the debug flag alone allows unequipping in any state.
				UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
				CharacterBezelWorldControl.UnequipItemAtSlotForSelectedDeadnaut(slotType, slotNumber);
				EquipmentCamera.ClearActiveEquipment();
			}
		}
	}

	public override void ProcessMouseOver()
	{
		DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		if (deadnaut != null)
		{
			ArtifactGameModel artifact;
			//Show Stim Description
			if (slotType == ArtifactTemplateManager.EquipTypes.STIM)
			{
				artifact = deadnaut.GetGameModel<DeadnautAgentGameModel>().EquippedStimItems[slotNumber];
				
				if (artifact != null)
				{
					CharacterBezelWorldControl.UpdateDescriptionWithItem(artifact);
					EquipmentCamera.SetActiveEquipmentBasedOnArtifact(artifact);
				}
				else
				{
					CharacterBezelWorldControl.UpdateDescriptionWithItem(null);
					EquipmentCamera.ClearActiveEquipment();
				}
			}
			//Show Equipment Description
			else 
			if (deadnaut.GetGameModel<DeadnautAgentGameModel>().EquippedItems.TryGetValue(slotType, out artifact))
			{
				CharacterBezelWorldControl.UpdateDescriptionWithItem(artifact);
				EquipmentCamera.SetActiveEquipmentBasedOnArtifact(artifact);
			}
			//Unequipping - Clear current Description
			if (artifact == null)
			{
				// Reached for a stim slot whose entry is empty, and for an equipment slot that
				// TryGetValue did not find, which leaves artifact null.
				CharacterBezelWorldControl.UpdateDescriptionWithItem(null);
				EquipmentCamera.ClearActiveEquipment();
			}
		}
	}
}
