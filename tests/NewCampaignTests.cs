/*
 * Gives MissionTests the five campaign stories as theory rows and checks each story's new-campaign
 * start and event deck. The first test starts a campaign from the main menu and checks the
 * MidMission state: three crew docked and two missions, each with a ship log and a bridge clue.
 * The second builds every chain of the story's deck its threat allows and generates each card's
 * text on every ship template, then on missions with set numbers of living crew. Each test ends
 * with EngineLoop.Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[EnginePart.NoExceptionLogged]
public class NewCampaignTests
{
	/// <summary>
	/// Each story becomes a one-element object array, the row shape MemberData passes as the
	/// theory's single argument.
	/// </summary>
	public static IEnumerable<object[]> Stories()
	{
		return new[] { DebugManager.CampaignConfigs.ENHANCED, DebugManager.CampaignConfigs.DISEASED, DebugManager.CampaignConfigs.PORTAL,
			DebugManager.CampaignConfigs.HORROR, DebugManager.CampaignConfigs.SPECTRE }.Select(story => new object[] { story });
	}

	[Theory]
	[MemberData(nameof(Stories))]
	public void TheNewCampaignButtonBuildsTheCampaignAndGoesOnToMidMission(DebugManager.CampaignConfigs story)
	{
		// Five full starts from the main menu, each checked the same way, so one lucky start is
		// not enough to pass.
		for (int start = 0; start < 5; start++)
		{
			EnginePart.StartAtMainMenu();
			EnginePart.StartNewCampaign(story);

			Assert.Contains(Singleton<GameStateManager>.Instance.GetGameStateStack(), state => state is MidMissionGameState);
			SectorGameModel sector = SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>();
			// Crew cards are found by the "Cards" tag, and only those with a docked object are
			// counted.
			List<GameObject> docked = GameObject.FindGameObjectsWithTag("Cards").Select(card => card.GetComponent<CardViewControl>())
				.Where(card => card.DockedGameObject != null).Select(card => card.DockedGameObject).ToList();
			Assert.Equal(3, docked.Count);
			Assert.All(docked, crew => Assert.Contains(crew.GetComponent<DeadnautAgentGameEntity>().GetGameModel<AgentGameModel>(), sector.AllDeadnauts));
			Assert.NotNull(DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker);

			List<Mission> missions = DomainGameEntity.CurrentDomain.CurrentCampaign.Missions;
			// Levels are sorted before comparing, so the missions may be listed in either order
			// but must be exactly levels 1 and 2.
			Assert.Equal(new[] { 1, 2 }, missions.Select(mission => mission.Level).OrderBy(level => level));
			Assert.All(missions, mission =>
			{
				Assert.NotEmpty(mission.ShipLog);
				Assert.Contains(mission.Location.ArtifactPositions.Values, artifact => artifact.GetClues().Any(clue => clue is BridgeClue));
			});
		}
		EngineLoop.Reset();
	}

	/// <summary>
	/// Each chain of a story's deck the campaign's threat allows, from a card that follows none to
	/// one that nothing follows, told on a ship of every kind.
	/// </summary>
	[Theory]
	[MemberData(nameof(Stories))]
	public void EveryChainOfTheStoryDeckTellsItsCards(DebugManager.CampaignConfigs story)
	{
		EnginePart.StartAtMainMenu();
		EnginePart.StartNewCampaign(story);
		Campaign campaign = DomainGameEntity.CurrentDomain.CurrentCampaign;
		SectorGameModel sector = SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>();
		HashSet<EventCardTemplate> deck = campaign.template.eventCardTemplateDeck;

		// Every chain starts as a one-card list holding a card that follows no event.
		List<List<EventCardTemplate>> chains = deck.Where(card => card.FollowsFromEvents.Count == 0).Select(card => new List<EventCardTemplate> { card }).ToList();
		for (int i = 0; i < chains.Count; i++)
		{
			List<EventCardTemplate> next = deck.Where(card => card.FollowsFromEvents.Contains(chains[i].Last()) && card.AllowableThreatVectors.Contains(campaign.PrimaryThreatVector)).ToList();
			if (next.Any())
			{
				// Forks are copied from the chain before next[0] is added, so a chain ending in X
				// with followers A and B becomes X,A, and X,B is appended to be walked later as
				// Count grows.
				chains.AddRange(next.Skip(1).Select(card => chains[i].Append(card).ToList()));
				chains[i].Add(next[0]);
				// Steps back so the same chain is extended again, until its last card has no
				// allowed follower.
				i--;
			}
		}
		Assert.NotEmpty(chains);

		foreach (List<EventCardTemplate> chain in chains)
		{
			foreach (LocationTemplate ship in Singleton<RootTemplateManager>.Instance.places.LocationIDLookup.Values)
			{
				Mission mission = new Mission { Campaign = campaign, Level = 1, HistoricalStartDate = DateTime.Now, Location = new LocationGameModel(ship, sector, 0.5f) };
				EventCard card = null;
				foreach (EventCardTemplate template in chain)
				{
					// Each card is generated from the card before it, starting from null on a
					// fresh mission for this ship.
					card = template.GenerateEvent(mission, card);
					Assert.Same(template, card.EventCardTemplate);
					Assert.False(string.IsNullOrEmpty(card.EventCardText), template.GetType().Name);
					// Rejects text where a framework type's default ToString, such as a
					// collection's type name, was printed.
					Assert.DoesNotContain("System.", card.EventCardText);
				}
			}
		}

		// A mission on the first ship where the captain and that many other crew members are alive.
		Mission Aboard(int othersAlive)
		{
			Mission mission = new Mission { Campaign = campaign, Level = 1, HistoricalStartDate = DateTime.Now, Location = new LocationGameModel(Singleton<RootTemplateManager>.Instance.places.LocationIDLookup.Values.First(), sector, 0.5f) };
			// Members whose rank reports to another rank are all but the captain; those past the
			// first othersAlive are marked dead, and int.MaxValue leaves everyone alive.
			foreach (AlienAgentGameModel member in mission.Location.Crew.Where(c => c.Rank.reportsTo != c.Rank).Skip(othersAlive))
				member.IsDead = true;
			return mission;
		}

		// Cards told when only the captain, their author, and one other crew member are alive.
		Mission few = Aboard(1);
		foreach (EventCardTemplate template in new EventCardTemplate[] { new GraveRob1AA(), new GraveRob2A(), new KillCat1AA(), new Trans3() })
			Assert.False(string.IsNullOrEmpty(template.GenerateEvent(few, null).EventCardText), template.GetType().Name);

		// And with two other crew members alive.
		Mission pair = Aboard(2);
		foreach (EventCardTemplate template in new EventCardTemplate[] { new VectorPortal0(), new VectorPortal1B() })
			Assert.False(string.IsNullOrEmpty(template.GenerateEvent(pair, null).EventCardText), template.GetType().Name);

		// The two crew members a card tells of as dead are left as bodies.
		Mission dumped = Aboard(int.MaxValue);
		int alive = dumped.Location.CrewAvailable.Count;
		new VectorArtifact2B().GenerateEvent(dumped, null);
		// Generating this card must take exactly two crew out of CrewAvailable.
		Assert.Equal(alive - 2, dumped.Location.CrewAvailable.Count);
		EngineLoop.Reset();
	}
}
