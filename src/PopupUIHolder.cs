/*
 * Holds named groups of view controls set in the inspector. For a given key it deactivates every
 * control in all groups, then activates the named group's controls.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PopupUIHolder : MonoBehaviourBase
{

	[SerializeField]
	private PopupContainer[] popupContainers = null;
	/// <summary>
	/// Built in Awake, where a duplicate Name throws. An unknown key throws KeyNotFoundException
	/// only after every group has been hidden.
	/// </summary>
	private Dictionary<string, ViewControl[]> popupContainerDict;

	[System.Serializable]
	private class PopupContainer{
		public string Name;
		public ViewControl[] ViewControls;
	}
	
	public void SetupPopupContainer(string popupKey){
		popupContainerDict.ForEach(x => x.Value.ForEach(y => y.gameObject.SetActive(false)));
		popupContainerDict[popupKey].ForEach(x => x.gameObject.SetActive(true));
	}

	private void Awake() {
		popupContainerDict = popupContainers.ToDictionary(x => x.Name, x => x.ViewControls);
	}
}
