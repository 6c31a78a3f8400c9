/*
 * Generates a portal injury card. A random crew member other than the author loses a limb, eye or
 * ear, which is removed from their body parts, and a third crew member finds them. Room names come
 * from the ship type and from any recovery-type partition, and a coin toss picks whose crew log
 * records the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Portal1ab : EventCardTemplate 
{
    public Portal1ab() :
        base()
    {
		// Five hours, the shortest TimeToAdd among these cards.
		TimeToAdd = new TimeSpan(0, 5, 0, 0, 0);
    }

	public override EventCard GenerateEvent ( Mission mission, EventCard predecessorEvent)
	{
		EventCard event_card = new EventCard(mission, this, predecessorEvent);

		bool is_cargo = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;

		AlienAgentGameModel injuredCrew = NumericUtilities.Random( mission.Location.Crew.Where( c => c != event_card.Author));

		// Uses the same preference as Portal1a: a cargo hold on freighters, otherwise a tech lab
		// then a weapon lab, falling back to the first partition.
		PartitionGameModel incident_room = is_cargo
			? mission.Location.Partitions.OrderByDescending(p => 
				p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD).
				FirstOrDefault()
			: mission.Location.Partitions.OrderByDescending(p => 
				p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.TECH_LAB).
				ThenByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.WEAPON_LAB).
				FirstOrDefault();

		// Only arm, hand, foot, leg, eye and ear parts qualify, so the chosen crew member must
		// have at least one of these.
		ArtifactGameModel lost_bit = NumericUtilities.Random( injuredCrew.bodyParts.Where( p => p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.ARM
			|| p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.HAND
			|| p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.FOOT
			|| p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.LEG
			|| p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.EYE
			|| p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.EAR));
		// Changes the crew member's model as well as the text, so the loss persists past this
		// card.
		injuredCrew.bodyParts.Remove(lost_bit);

		// Excludes both the author and the injured member, so three different people appear in the
		// story.
		AlienAgentGameModel discoverer = NumericUtilities.Random(mission.Location.Crew.Where( c => c != event_card.Author && c != injuredCrew ));
		// Takes whichever medical lab, sick bay, living quarters or dormitory comes first in
		// partition order; these types are not ranked against each other.
		PartitionGameModel recovery_room = mission.Location.Partitions.Where( p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.MEDICAL_LAB || 
			p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.SICK_BAY || p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS || 
			    p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.DORMITORY).FirstOrDefault();

		System.Text.StringBuilder text = new System.Text.StringBuilder();
		text.Append( "This isn't the first crew injury we've had, but it's certainly the most peculiar. ");
		text.Append( string.Format("{0} was in {1} when {2} felt a slight breeze. That was the last {3} remembered before collapsing. {4} discovered {5} only to find {6} was missing {7}. It didn't look like {8} was struck by anything. {9} was just gone. ",
			injuredCrew.SecondNameAndRank, incident_room.FullName, injuredCrew.HeSheIt(), injuredCrew.HeSheIt(), discoverer.SecondNameAndRank, injuredCrew.HimHerIt(), injuredCrew.HeSheIt(), lost_bit.name.ToLower().AorAn(), injuredCrew.HeSheIt(), StringUtilities.StringToTitleCase(injuredCrew.HisHerIts()) + " " + lost_bit.name.ToLower()
			));
		// Without a recovery room, the sentence leaves out the location.
		if ( recovery_room == null )
			text.Append( string.Format("{0} is not critical and slowly recuperating, but no-one has any explanation for this. ",
				StringUtilities.StringToTitleCase(injuredCrew.HeSheIt()) ) );
		else
			text.Append( string.Format("{0} is not critical and slowly recuperating in {1}, but there's no explanation for this. ",
				StringUtilities.StringToTitleCase(injuredCrew.HeSheIt()), recovery_room.FullName ) );

		// Heads gives the injured member's own entry at one minute; tails gives the discoverer's
		// entry at thirty minutes.
		if ( Coin.Toss() ) {
			CrewLog log = injuredCrew.OpenCrewLog(event_card.Date.AddMinutes(1));
			log.LoadLogEvent(event_card.Date.AddMinutes(1), string.Format("It's not every day you lose {0}. People have asked if it hurt, but it didn't, at least not immediately. I guess I passed out when my body figured out what happened. ",
				lost_bit.name.AorAn() ));
		} else {
			CrewLog log = discoverer.OpenCrewLog(event_card.Date.AddMinutes(1));
			log.LoadLogEvent(event_card.Date.AddMinutes(30), string.Format("It's not every day you see someone lose {0}. ", lost_bit.name.AorAn().ToLower() ));
		}

		event_card.EventCardText = text.ToString();

		return event_card;
	}
}
