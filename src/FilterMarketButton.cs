using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class FilterMarketButton : ViewControlInputHandler
{
	private TextureViewControl textureViewControl;
	private string id;
	
	[SerializeField]
	private FilterMarketButton[] allFilterButtons;
	[SerializeField]
	private ArtifactTemplateManager.AttachmentTypes attachmentFilter;
	[SerializeField]
	private ContainerViewControl marketContainerViewControl;

	private Func<object,bool> filter;

	/// <summary>
	/// Static registry, one button per attachment type, used to reset every filter at once.
	/// </summary>
	private static Dictionary<ArtifactTemplateManager.AttachmentTypes,FilterMarketButton> allButtons = new Dictionary<ArtifactTemplateManager.AttachmentTypes,FilterMarketButton>();

	public static void ResetAllButtonsAndClearFilters()
	{
		foreach ( FilterMarketButton button in allButtons.Values )
			button.TurnOffFilter();
	}

	private TextureViewControl icon
	{
		get
		{
			if ( textureViewControl == null )
				textureViewControl = GetComponent<TextureViewControl>();
				
			return textureViewControl;
		}
	}
	
	private string filterID
	{
		get
		{
			if (id == null)
				id = attachmentFilter.ToString();
			
			return id;
		}
	}

	public void TurnOffFilter()
	{
		// Alpha is 0.7 when the filter is off and 0.9 when it is on; hover raises it to 1.
		icon.ApplyPerMaterialProperty("_Alpha", 0.7f);
		icon.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.White);
		marketContainerViewControl.RemoveItemFilter(filterID);
	}
	
	public void TurnOnFilter()
	{
		icon.ApplyPerMaterialProperty("_Alpha", 0.9f);
		icon.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
		marketContainerViewControl.AddItemFilter(filterID, itemFilter);
	}

	private void OnHover()
	{
		icon.ApplyPerMaterialProperty("_Alpha", 1f);
	}
	
	/// <summary>
	/// On exit the alpha returns to 0.9 or 0.7, depending on whether the filter is active.
	/// </summary>
	private void OnExit()
	{
		if (marketContainerViewControl.HasItemFilter(filterID))
		{
			icon.ApplyPerMaterialProperty("_Alpha", 0.9f);
		}
		else
		{
			icon.ApplyPerMaterialProperty("_Alpha", 0.7f);
		}
	}
	
	private Func<object,bool> itemFilter
	{
		get
		{
			// The lambda is built once and cached, so the same delegate is handed to the container
			// each time.
			if (filter == null)
			{
				filter =
					x =>
					{
						//ignores the artifacts if they have none of this attachment type
						if (x == null) return false;
					
						// Assumes every item in the list is a MarketItem; any other type makes the
						// "as" cast null and the access throws.
						ArtifactGameModel item = (x as LibraryDataDelegate.MarketItem).Item; 
						
						Dictionary<ArtifactTemplateManager.AttachmentTypes, int> dict;
						bool isSuit = item.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT);
						
						if (isSuit) // get attach points provided
							dict = item.GetAttachPointsProvided();
						else
							dict = item.GetAttachPointsRequired();
						
						//suits which provide zero points, or weapons which require none aren't included
						if (dict.Count == 0) 
							return false;
						
						//include the item if the right attachment type is included
						if (!dict.ContainsKey(attachmentFilter)) 
							return false;
						
						//additional check; suits need at least one point of this type, more than one for NONE
						if (isSuit) 
						{
							// Example: a suit with NONE=1 fails the NONE filter, while a suit with
							// SIDE_ARM=1 passes the SIDE_ARM filter.
							int value = 0;
							return (
								(attachmentFilter == ArtifactTemplateManager.AttachmentTypes.NONE) ?
								(dict.TryGetValue(attachmentFilter, out value) && value > 1) :
								(dict.TryGetValue(attachmentFilter, out value) && value > 0)									
							);
						}
						else //if it's not a suit, only items with the primary attachment type pass
						{
							// The key with the lowest count wins; on equal counts, OrderBy keeps
							// dictionary enumeration order.
							return dict.OrderBy(y => y.Value).First().Key == attachmentFilter;
						}
					};
			}
			
			return filter;
		}
	}
	
	public override void OnStart()
	{
		// Removed before adding, so a reloaded button replaces the stale entry instead of making
		// Add throw.
		allButtons.Remove(attachmentFilter);
		allButtons.Add(attachmentFilter, this);
	}
	
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if (inputState.LeftMouseButton)
		{
			if ( marketContainerViewControl.HasItemFilter(filterID) )
			{
				TurnOffFilter();
			}
			else
			{
				TurnOnFilter();
				
				//if a suit is selected, the other filters can be combined with it to find items that may fit in its slots
				if (LibraryWorldControl.ActiveMarketCategory != ArtifactTemplateManager.EquipTypes.SUIT)
				{
					//clears the other filters if they're not a suit, since it can't be combined with them 
					foreach (FilterMarketButton button in allFilterButtons)
						if (button != this)
							button.TurnOffFilter();
				}
			}
		}
	}
	
	public override void ProcessMouseOver()
	{
		OnHover();
	}
	
	public override void ProcessMouseExit()
	{
		OnExit();
	}	
}
