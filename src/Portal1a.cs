/*
 * Generates the first portal incident card. It picks a room and a reporting crew member suited to
 * the ship type, writes the author's account, then backs it with crew log entries from the
 * reporter and, when one exists, a scientist. Freighters steer the room and reporter choices
 * toward cargo holds and support staff, and other ships steer them toward labs and research staff.
 */
using System;
using System.Linq;
using System.Text;

using PronounGroups = ChatterBox.PronounGroups;
using PronounPerspectives = ChatterBox.PronounPerspectives;
using PronounTypes = ChatterBox.PronounTypes;

public class Portal1a : EventCardTemplate 
{
    public Portal1a() :
        base()
    {
		TimeToAdd = new TimeSpan(1, 4, 0, 0, 0);
    }

	public override EventCard GenerateEvent ( Mission mission, EventCard predecessorEvent)
	{
		EventCard event_card = new EventCard(mission, this, predecessorEvent);

		bool is_cargo = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;
		// Ordering by a bool in descending order puts matches first and otherwise keeps the
		// original order. On a freighter this yields a cargo hold if one exists, else the first
		// partition; other ships prefer a tech lab, then a weapon lab. The result is null only
		// when there are no partitions.
		PartitionGameModel incident_room = is_cargo
			? mission.Location.Partitions.OrderByDescending(p => 
				p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD).
				FirstOrDefault()
			: mission.Location.Partitions.OrderByDescending(p => 
				p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.TECH_LAB).
				ThenByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.WEAPON_LAB).
				FirstOrDefault();
		// Takes any crew member except the author, preferring one whose branch name contains
		// "support" on freighters or "research" otherwise, compared in lower case.
		AlienAgentGameModel possible_reporter = mission.Location.Crew.Where( c => c != event_card.Author).
			OrderByDescending( c => c.Branch.name.ToLower().Contains(is_cargo ? "support":"research")).FirstOrDefault();

		// Both values are used unguarded in the text below, so generation stops here when either
		// is missing.
		if (possible_reporter == null || incident_room == null)
			throw new Exception("Could not find room or reporter");
		
		System.Text.StringBuilder text = new System.Text.StringBuilder();

		string he_she_onboard = (Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetPronoun( possible_reporter.gender, 
			                        PronounTypes.SUBJECT, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR));
		text.AppendLine( string.Format("We're closing in on {0}. {1} reported something strange going on in {2}. Apparently, {3} saw some {4} just vanish. ",
			mission.Location.sector.Name, possible_reporter.FullNameAndRank, incident_room.FullName, he_she_onboard, is_cargo ? "crates" : "equipment" ));

		// Picks the first of the author's subordinates who isn't the reporter. When there is none,
		// the card says "I" and no scientist log is written.
		AlienAgentGameModel scientist = event_card.Author.GetSubordinates().Where( s => s != possible_reporter ).FirstOrDefault();
		text.AppendLine(string.Format("About the same time, {0} detected a faint energy pulse. This isn't unusual, but it might be connected. Sensors are being recalibrated to try and zero in on the signal. ",
			scientist == null ? "I" : scientist.SecondNameAndRank));

		event_card.EventCardText = text.ToString();

		// Each log here is opened one minute after the card's date, and its entry is stamped at
		// ten minutes.
		CrewLog reporters_log = possible_reporter.OpenCrewLog(event_card.Date.AddMinutes(1));
		reporters_log.LoadLogEvent(event_card.Date.AddMinutes(10), string.Format("Just saw the {0} thing in {1}. {2} {3}. {4}.",
			NumericUtilities.Random( new string[]{"weirdest","strangest","oddest"}), incident_room.FullName, 
			(is_cargo ? "A bunch of crates" : "Some equipment"), 
			NumericUtilities.Random( new string[]{"just... vanished","disappeared into thin air"}), 
			NumericUtilities.Random( new string[]{"Felt like a fool, but I reported it to " + event_card.Author.SecondNameAndRank + " anyway"}) ));
		if (scientist != null) {
			CrewLog scientists_log = scientist.OpenCrewLog(event_card.Date.AddMinutes(1));
			scientists_log.LoadLogEvent(event_card.Date.AddMinutes(10), string.Format("I {0} a {1} {2}. I reported it to {3}. {4} asked me to recalibrate the sensors. ",
				NumericUtilities.Random( new string[]{"detected","picked up","found"} ),
				NumericUtilities.Random( new string[]{"weak","faint"} ),
				NumericUtilities.Random( new string[]{"energy pulse","signal"} ),
				event_card.Author.SecondNameAndRank,
				StringUtilities.StringToTitleCase( event_card.Author.HeSheIt() )));
		}

		return event_card;
	}
}
