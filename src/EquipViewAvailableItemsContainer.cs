/*
 * Equips the item clicked in the parent container for the selected deadnaut. On hover, it previews
 * that item in the description panel and on the equipment camera.
 */
using UnityEngine;

public class EquipViewAvailableItemsContainer : ViewControlInputHandler
{
	/// <summary>
	/// Static hint text shared by every instance, and no code in this class assigns it.
	/// </summary>
	private static string currentHoverText = "Hover over an option for more information.";
	public static string CurrentHoverText
	{
		get { return currentHoverText; }
	}

	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		// Equipping is blocked during deployment, but hovering still previews.
		if (TransitionManager.DoingDeployment)
			return;
		
		ArtifactGameModel artifact = ((ContainerViewControl)ParentViewControl).SelectedObject as ArtifactGameModel;
		if (artifact != null)
			CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(artifact);
	}

	public override void ProcessMouseOver()
	{
		ArtifactGameModel artifact = ((ContainerViewControl)ParentViewControl).SelectedObject as ArtifactGameModel;
		if (artifact != null)
		{
			CharacterBezelWorldControl.UpdateDescriptionWithItem(artifact);
			EquipmentCamera.SetActiveEquipmentBasedOnArtifact(artifact);
		}
	}
}
