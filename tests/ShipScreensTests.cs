using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The ship's screens between missions, from a new campaign at MidMission: the library's market and
/// cloning, the crew's equipment, the signals panel, the crew panel's inspect controls, a library
/// section with its drop-down and an MFD mode, each through its handlers.
/// </summary>
[EnginePart.NoExceptionLogged]
public class ShipScreensTests
{
	static KnowledgeManager StartCampaign()
	{
		EnginePart.StartAtMainMenu();
		EnginePart.ShipScreens();
		EnginePart.StartNewCampaign(DebugManager.CampaignConfigs.ENHANCED);
		// A new user's first help popup, closed.
		EnginePart.ClosePopup();
		return DomainGameEntity.CurrentDomain.KnowledgeManager;
	}

	/// <summary>A left click on the control, then a second of frames as its screen changes.</summary>
	static void Click(UserInterfaceObject control)
	{
		EnginePart.Click(control);
		RunFrames(1f);
	}

	static void RunFrames(float seconds)
	{
		EnginePart.RunGameTime(() => false, seconds);
	}

	[Fact]
	public void AnOrderToggledInTheMarketListIsTransmittedIntoTheArsenalForItsPrice()
	{
		KnowledgeManager knowledge = StartCampaign();
		// The restock after a mission.
		knowledge.GenerateNewItems();
		RunFrames(0.5f);
		ArtifactGameModel suit = knowledge.GetMarketItems().Single(item => item.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT));
		Func<object, bool> suitEntry = entry => ((LibraryDataDelegate.MarketItem)entry).Item == suit;

		// A new campaign's balance does not cover it: it is not ordered.
		Assert.True(knowledge.KnowledgeAvailable < suit.Cost);
		EnginePart.Hover(EnginePart.MarketList, suitEntry, click: true);
		Assert.Empty(LibraryWorldControl.OrderedMarketItems);

		// With the knowledge of a ship's log read, it is ordered, taken off the order and ordered
		// again, and the order sent.
		knowledge.ReceiveIncidentalKnowledge(suit.Cost + 500);
		int balance = knowledge.KnowledgeAvailable;
		EnginePart.Hover(EnginePart.MarketList, suitEntry, click: true);
		Assert.Equal(new[] { suit }, LibraryWorldControl.OrderedMarketItems);
		EnginePart.Hover(EnginePart.OrderList, suitEntry, click: true);
		Assert.Empty(LibraryWorldControl.OrderedMarketItems);
		EnginePart.Hover(EnginePart.MarketList, suitEntry, click: true);
		EnginePart.Click<TransmitOrderButton>();
		RunFrames(3f);

		Assert.Contains(suit, knowledge.GetKnownItems());
		Assert.DoesNotContain(suit, knowledge.GetMarketItems());
		Assert.Equal(balance - suit.Cost, knowledge.KnowledgeAvailable);
		Assert.Empty(LibraryWorldControl.OrderedMarketItems);
		EngineLoop.Reset();
	}

	[Fact]
	public void ADeadCrewMemberIsClonedForTheCloneCostAndDockedOnACardAgain()
	{
		KnowledgeManager knowledge = StartCampaign();
		// A crew member dies aboard the mission's ship.
		CardViewControl card = GameObject.FindGameObjectsWithTag("Cards").Select(x => x.GetComponent<CardViewControl>()).First(x => x.HasLivingDeadnaut);
		GameObject dead = card.DockedGameObject;
		DeadnautAgentGameModel crewMember = dead.GetComponent<DeadnautAgentGameEntity>().GetGameModel<DeadnautAgentGameModel>();
		LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().UpdateAgentPosition(crewMember, Point.Empty);
		crewMember.Kill();
		knowledge.ReceiveIncidentalKnowledge(KnowledgeManager.CloneCost);
		RunFrames(0.5f);
		int balance = knowledge.KnowledgeAvailable;

		EnginePart.Hover(EnginePart.DeadCrewList, entry => entry == crewMember, click: true);
		EnginePart.Click<InitiateCloneButton>();
		RunFrames(4f);

		Assert.False(crewMember.IsDead);
		Assert.True(crewMember.Mutation > 0f);
		Assert.Equal(balance - KnowledgeManager.CloneCost, knowledge.KnowledgeAvailable);
		Assert.NotSame(dead, card.DockedGameObject);
		Assert.Same(crewMember, card.DockedGameObject.GetComponent<DeadnautAgentGameEntity>().GetGameModel<DeadnautAgentGameModel>());
		Assert.True(card.HasLivingDeadnaut);
		Assert.Empty(knowledge.GetDeadDeadnauts());
		EngineLoop.Reset();
	}

	[Fact]
	public void AnItemOfTheListIsEquippedInTheSelectedSlotAndUnequipped()
	{
		StartCampaign();
		CardViewControl card = GameObject.FindGameObjectsWithTag("Cards").Select(x => x.GetComponent<CardViewControl>()).First(x => x.HasLivingDeadnaut);
		EnginePart.Click(card);
		DeadnautAgentGameModel crewMember = card.DockedGameObject.GetComponent<DeadnautAgentGameEntity>().GetGameModel<DeadnautAgentGameModel>();
		ChangeEquipmentSlotButton slot = EnginePart.EquipmentSlotButton;

		// The primary slot selected and emptied, and the blaster picked from the list of primaries.
		EnginePart.Click(slot);
		EnginePart.Click(slot, 1);
		Assert.True(crewMember.IsSlotFree(ArtifactTemplateManager.EquipTypes.PRIMARY));
		RunFrames(0.5f);
		EnginePart.Hover(EnginePart.EquipmentList, entry => ((ArtifactGameModel)entry).name == "Blaster", click: true);
		Assert.Equal("Blaster", crewMember.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY].name);
		// The crew member's power use is that of the new loadout.
		Assert.Equal(Mathf.Clamp(crewMember.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY].GetPowerUseActive(), 0, 50), card.DockedGameObject.GetComponent<DeadnautAgentGameEntity>().ActivePower);

		EnginePart.Click(slot, 1);
		Assert.True(crewMember.IsSlotFree(ArtifactTemplateManager.EquipTypes.PRIMARY));
		EngineLoop.Reset();
	}

	[Fact]
	public void TheDirectSignalButtonBoostsItsSignal()
	{
		StartCampaign();
		// The dial starts on audio, which is boosted.
		Assert.True(GlitchManager.GetBoostModifierForSignalType(GlitchManager.SignalTypes.Audio) > 0f);

		Click(EnginePart.DirectSignalButton(GlitchManager.SignalTypes.Video));

		Assert.Equal(1, EnginePart.SignalsDial.CurrentDialPosition);
		Assert.True(GlitchManager.GetBoostModifierForSignalType(GlitchManager.SignalTypes.Video) > 0f);
		Assert.Equal(0f, GlitchManager.GetBoostModifierForSignalType(GlitchManager.SignalTypes.Audio));
		EngineLoop.Reset();
	}

	[Fact]
	public void TheInspectControlsALibrarySectionsDropDownAndAnMFDModeButtonChangeWhatTheScreensShow()
	{
		string log = EnginePart.Logged(() =>
		{
			StartCampaign();
			DeadnautAgentGameModel crewMember = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>().GetGameModel<DeadnautAgentGameModel>();

			// The gauge turns over and brings the relationships panel to the front.
			Click(EnginePart.PanelGauge);
			RunFrames(4f);
			Assert.True(EnginePart.RelationshipsPanel.activeSelf && !EnginePart.PhysicalMentalPanel.activeSelf);
			Assert.Equal(1f, EnginePart.PanelGauge.CurrentValue);
			// The dial turns to the skills, and back to the selected crew member's history.
			Click(EnginePart.HistoryDial);
			Assert.True(EnginePart.SkillsView.activeSelf && !EnginePart.HistoryView.activeSelf);
			Click(EnginePart.HistoryDial);
			Assert.True(EnginePart.HistoryView.activeSelf && !EnginePart.SkillsView.activeSelf);
			Assert.Equal(crewMember.Backstory, EnginePart.HistoryText.Text);
			// The bio switch turns the cards over.
			Click(EnginePart.BioSwitch);
			Assert.All(GameObject.FindGameObjectsWithTag("Cards"), card => Assert.True(card.transform.forward.z < -0.99f));

			// The comms section shown, its category drop-down opened and the primary weapons picked:
			// the market lists the primary weapons.
			Click(EnginePart.CommsSectionButton);
			Assert.True(EnginePart.CommsSection.activeSelf && !EnginePart.CampaignSection.activeSelf);
			EnginePart.Click(EnginePart.MarketCategories, stay: true);
			Click(EnginePart.MarketCategories.GetComponentsInChildren<LabelViewControl>().Single(option => option.Text == "Primary weapons"));
			Assert.Equal("Primary weapons", EnginePart.MarketCategories.SelectedOption);
			Assert.NotEmpty(EnginePart.MarketList.ControlsToObjects);
			Assert.All(EnginePart.MarketList.ControlsToObjects.Values, entry => Assert.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY, ((LibraryDataDelegate.MarketItem)entry).Item.EquippableTypes));

			// The MFD's sector button shows the sector panel with the sector's name.
			Click(EnginePart.SectorModeButton);
			Assert.True(EnginePart.SectorPanel.activeSelf && !EnginePart.MissionPanel.activeSelf);
			Assert.Equal(SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().Name, EnginePart.SectorName.Text);
			EngineLoop.Reset();
		});
		Assert.DoesNotContain("Exception: ", log);
	}
}
