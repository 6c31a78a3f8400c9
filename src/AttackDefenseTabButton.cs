/*
 * Switches tab panels on a left click by deactivating every control in one inspector-set list and
 * activating every control in another.
 */
using UnityEngine;

public class AttackDefenseTabButton : ViewControlInputHandler
{
	[SerializeField]
	private ViewControl[] elementsToHide;
	[SerializeField]
	private ViewControl[] elementsToShow;
	
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if (inputState.LeftMouseButton)
		{
			// Hiding runs first, so a control listed in both arrays ends up shown.
			for (int i = 0; i < elementsToHide.Length; i++)
				elementsToHide[i].gameObject.SetActive(false);
			
			for (int i = 0; i < elementsToShow.Length; i++)
				elementsToShow[i].gameObject.SetActive(true);			
		}
	}
}
