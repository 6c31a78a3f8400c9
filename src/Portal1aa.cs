/*
 * Follows up the vanishing reports: the author sends a team to search, one member blacks out and
 * wakes elsewhere, and a crew log spreads the story. A coin toss decides whether the log comes
 * from someone outside the team who has a relationship with the vanished member, or from a team
 * onlooker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Portal1aa : EventCardTemplate 
{
    public Portal1aa() :
        base()
    {
		TimeToAdd = new TimeSpan(1, 12, 0, 0, 0);
    }

	public override EventCard GenerateEvent ( Mission mission, EventCard predecessorEvent)
	{
		EventCard event_card = new EventCard(mission, this, predecessorEvent);

		bool is_cargo = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;
		System.Text.StringBuilder text = new System.Text.StringBuilder();
		text.Append( "As strange as it sounded - things don't just vanish - I believed the reports enough to investigate. ");

		// Chooses the subordinate the author rates highest in Relationships; First throws when the
		// author has no subordinates.
		AlienAgentGameModel team_leader = event_card.Author.GetSubordinates().OrderByDescending( s => event_card.Author.Relationships[s]).First();
		// Takes up to three of the leader's favourites. Take is deferred, so each later use of
		// team enumerates the leader's list again.
		IEnumerable<AlienAgentGameModel> team = team_leader.GetFavouriteSubordinates().Take(3);
		text.Append( string.Format("I instructed {0} to form a small team. {1} took {2} to take a look around the {3}. ",
			team_leader.FullNameAndRank, StringUtilities.StringToTitleCase(team_leader.HeSheIt()), 
			team.Select( c => c.SecondNameAndRank).JoinAsString(",", "and"),
			is_cargo ? "cargo holds and storerooms" : "labs" ));

		AlienAgentGameModel vanishingTeamMember = NumericUtilities.Random(team);
		PartitionGameModel startRoom = NumericUtilities.Random(mission.Location.Partitions);
		// Excludes the start room so the blackout spans two different partitions, which needs at
		// least two partitions to choose from.
		PartitionGameModel endRoom = NumericUtilities.Random(mission.Location.Partitions.Where( r => r != startRoom));
		text.Append( string.Format("Though they found nothing, {0} looked rattled. {1} said {2} couldn't explain it, but {3} apparently blacked out while in {4} and woke up in {5}. ",
			vanishingTeamMember.SecondNameAndRank, StringUtilities.StringToTitleCase(vanishingTeamMember.HeSheIt()), 
			vanishingTeamMember.HeSheIt(), vanishingTeamMember.HeSheIt(),
			startRoom.FullName, endRoom.FullName ));

		// Picks any team member other than the vanished one; First throws unless the team has at
		// least two members.
		AlienAgentGameModel onlooker = team.Where( t => t != vanishingTeamMember ).First();
		CrewLog onlookers_log = onlooker.OpenCrewLog(event_card.Date.AddMinutes(1));
		onlookers_log.LoadLogEvent(event_card.Date.AddMinutes(10), string.Format("{0} wants us to go poking around {1} looking for something. Helpfully, {2} hasn't given us any information. ",
			event_card.Author.SecondNameAndRank, is_cargo ? "boxes and cargo crates" : "labs and engine rooms",
			event_card.Author.HeSheIt()));



		if ( Coin.Toss()) {
			// Collects entries in the vanished member's Relationships whose key is not on the
			// team, with keys cast to AlienAgentGameModel. When there are none, this branch writes
			// no log.
			var authorsFriends = vanishingTeamMember.Relationships.Where( kvp => ! team.Contains( (AlienAgentGameModel)kvp.Key ));
			if (authorsFriends.Count() > 0) {
				AlienAgentGameModel noticer = (AlienAgentGameModel) NumericUtilities.Random( authorsFriends).Key;
				// The tone follows the noticer's relationship to the vanished member: for example,
				// 4 gives the happy line, 3 the indifferent one, and 2 or lower the cold one.
				string heart_condition = noticer.Relationships[vanishingTeamMember] > 3 ? "I'm happy " + vanishingTeamMember.HeSheIt() + " is ok" : 
					(noticer.Relationships[vanishingTeamMember] > 2 ? "I didn't have much to do with " + vanishingTeamMember.HimHerIt() : 
				"I couldn't care less about " + vanishingTeamMember.HimHerIt() + ", but it's a worry");
				CrewLog authorsFriendsLog = noticer.OpenCrewLog(event_card.Date.AddMinutes(1));
				authorsFriendsLog.LoadLogEvent(event_card.Date.AddMinutes(30), string.Format("Rumour has it that {0} {1}. {2}. Could happen to any of us. ",
					vanishingTeamMember.SecondNameAndRank, NumericUtilities.Random( new string[]{"just vanished and reappeared","teleported around the ship","went missing for a while - completely off the ship - then came back"}),
					heart_condition));
			}
		} else {
			// Opens a second log for the same onlooker whose entry was already loaded above; this
			// entry is stamped at 30 minutes.
			CrewLog onlookerLog = onlooker.OpenCrewLog(event_card.Date.AddMinutes(1));
			onlookerLog.LoadLogEvent(event_card.Date.AddMinutes(30), string.Format("{0}. While we were investigating, {1} {2}. {3}",
				NumericUtilities.Random( new string[]{"Unbelievable","You won't believe this"}),
				vanishingTeamMember.SecondNameAndRank, NumericUtilities.Random( new string[]{"just vanished and reappeared","teleported around the ship","went missing for a while - completely off the ship - then came back"}),
				NumericUtilities.Random( new string[]{"I know there are some that don't believe us, but something weird is going on. "})
				));
		}

		event_card.EventCardText = text.ToString();

		return event_card;
	}
}
