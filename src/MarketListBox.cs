/*
 * Lets the player toggle market items in and out of the pending order by clicking them, and
 * previews hovered items. A click on an ordered item removes it. A click on an available item adds
 * it only if the domain's available knowledge covers the whole order plus this item. Both a click
 * and a hover make the item the library's active market item.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class MarketListBox : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		//Obtain current Container.
		ContainerViewControl container = GetComponent<ContainerViewControl>();
		LibraryDataDelegate.MarketItem marketItem = container.SelectedObject as LibraryDataDelegate.MarketItem;

		if (marketItem != null)
		{
			//Set active market item to selected index.
			LibraryWorldControl.ActiveMarketItem = marketItem.Item;

			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

			//Toggle Order List item.
			if (marketItem.MarketItemType == LibraryDataDelegate.MarketItem.MarketItemTypes.Ordered)
			{
				LibraryWorldControl.RemoveItemFromMarketOrder(marketItem.Item);
			}
			else if (marketItem.MarketItemType == LibraryDataDelegate.MarketItem.MarketItemTypes.Available && CanAfford(marketItem.Item))
			{
				LibraryWorldControl.AddItemToMarketOrder(marketItem.Item);
			}
		}
	}

	public override void ProcessMouseOver()
	{
		//Obtain current Container.
		ContainerViewControl container = GetComponent<ContainerViewControl>();
		LibraryDataDelegate.MarketItem marketItem = container.SelectedObject as LibraryDataDelegate.MarketItem;
		
		if (marketItem != null)
		{
			LibraryWorldControl.ActiveMarketItem = marketItem.Item;
			EquipmentCamera.SetActiveEquipmentBasedOnArtifact(marketItem.Item);
		}
	}

	/// <summary>
	/// Example: with 100 knowledge available and 60 already ordered, a 40-cost item gives 100 - 60
	/// - 40 = 0 and passes, while a 41-cost item fails.
	/// </summary>
	private bool CanAfford(ArtifactGameModel item)
	{
		KnowledgeManager knowledgeManager = DomainGameEntity.CurrentDomain.KnowledgeManager;
		
		int knowledgeAvailable = knowledgeManager.KnowledgeAvailable;

		int costOfOrder =  LibraryWorldControl.OrderedMarketItems.Sum(x => x.Cost);
				
		int adjustedKnowledgeAvailable = knowledgeAvailable - costOfOrder;	

		if (adjustedKnowledgeAvailable - item.Cost >= 0)
			return true;
		
		return false;
	}	
}
