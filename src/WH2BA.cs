/*
 * Builds the card in which a security detail traps the creature and describes it from the domain's
 * FinalEnemyTemplate. The description uses body size and composition from the first key of each
 * weights table, the largest body-part count, and attribute biases drawn from a shuffled key list.
 * The author's first subordinate leads the detail and later writes a crew-log entry using a third
 * bias.
 */
using System;
using System.Linq;
using System.Text;

public class WH2BA : EventCardTemplate{

	public WH2BA(){
		TimeToAdd = new TimeSpan(0, 1, 20, 0, 0);
	}
	public override EventCard GenerateEvent (Mission mission, EventCard predecessorEvent){
		EventCard newEventCard = new EventCard (mission, this, predecessorEvent);

		// The sort is followed by Random(), so one of the accessible partitions is drawn.
		var smallestPartition = mission.Location.Partitions.Where (p=>!p.InAccessible).OrderByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending (p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM).Random ();
		var EventCardText = new StringBuilder ();
		// First() throws if the author has no subordinates.
		var cOfficer = newEventCard.Author.GetSubordinates(true).First();
		var witnesses = mission.Location.CrewAvailable.Where(c=>c != newEventCard.Author && c!=cOfficer).Shuffle().ToList().Take(2);
		EventCardText.Append (string.Format ("I sent {0} to form a security detail and, if possible, try to capture the thing. ", cOfficer.SecondNameAndRank));

		var newGuy = mission.Location.CrewAvailable.Where (c => c != newEventCard.Author).Random ();
		var template =EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;
		// Only the first key of each weights table is used, whatever its weight.
		var newGuyBodySizeBias = template.bodySizeWeights.First().Key.name;
		var newGuyBodyCompositionBias = template.bodyCompositionWeights.First().Key.name;
		// The part with the largest count is reported. The evolved final enemy has equal bounds
		// (min = max), so index 1 is that count.
		var newGuyBodyPartsBias = template.bodyPartsMinMax.OrderByDescending (kvp => kvp.Value [1]).First ();
		EventCardText.AppendLine (string.Format ("They tracked it into {0} and trapped it. {1}. {2}.", smallestPartition.FullName, new string[]{"It's a "+newGuyBodySizeBias.ToLower()+", "+newGuyBodyCompositionBias.ToLower()+" creature"}.Random (), new string[]{ "Notably, it has " + newGuyBodyPartsBias.Value [1] + " " + newGuyBodyPartsBias.Key.name.ToLower ()}.Random ()));

		// Indices 0 and 1 go into the card and 2 into the log, so the template needs at least
		// three attribute biases or ElementAt throws.
		var attributeBiases = template.AttributeBiases.Keys.Shuffle ().ToList ();
		var newGuyBias1 = EventCardHelpers.GetFormalVAWGBiasDescription (attributeBiases.ElementAt (0), template);
		var newGuyBias2 = EventCardHelpers.GetFormalVAWGBiasDescription (attributeBiases.ElementAt (1), template);
		EventCardText.AppendLine (string.Format ("Though they didn't have much time to study its behaviour, it seems {0} and {1}. ", newGuyBias1, newGuyBias2));


		newEventCard.EventCardText = EventCardText.ToString ();


		// The log opens at plus two minutes and its entry is stamped at plus twenty.
		var crewlogitem = cOfficer.OpenCrewLog(newEventCard.Date.AddMinutes(2d));
		crewlogitem.LoadLogEvent(newEventCard.Date.AddMinutes(20d), 
		                         string.Format("I guess I'll go down as the first person to see one of those things and live to tell the tale. Didn't get a good look at it, but it seemed {0}. ", EventCardHelpers.GetInFormalVAWGBiasDescription (attributeBiases.ElementAt (2), template)));
		return newEventCard;
		
	}
}
