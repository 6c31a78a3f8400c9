/*
 * Builds the event card in which a security detail corners a creature at a portal and is
 * overwhelmed, and marks crew as dead. The author's first subordinate leads and two shuffled crew
 * join, and those three make up the victim set. The enemy's strongest body part and its top damage
 * method describe the attack. A Coin.Toss() decides whether the third member is dragged through
 * the portal or kills it, and a bystander then logs the news.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class WH2BB : EventCardTemplate
{
    public WH2BB()
    {
        // TimeToAdd is one hour and twenty minutes.
        TimeToAdd = new TimeSpan(0, 1, 20, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard card = new EventCard(mission, this, predecessorEvent);

        PartitionGameModel portalPartition = NumericUtilities.Random(mission.Location.Partitions
            .Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM));

        StringBuilder builder = new StringBuilder();

        // Who gets to lead?
        AlienAgentGameModel cOfficer = card.Author.GetSubordinates(true).First();
        // The author and the leader are excluded before Take(2), so the set holds three distinct
        // crew only when at least two others are available; the ElementAt(2) calls below need all
        // three.
        IEnumerable<AlienAgentGameModel> huntingTeam = mission.Location.CrewAvailable
            .Where(c => c != card.Author && c != cOfficer)
            .Shuffle()
            .ToList()
            .Take(2);

        // Add some tension on who actually got the kill
        HashSet<AlienAgentGameModel> deadCrew = new HashSet<AlienAgentGameModel>(huntingTeam);
        deadCrew.Add(cOfficer);

        // Picks the last favourite subordinate outside the detail. The result is null when there
        // are no favourites or all of them are in the detail, and then the opening sentence is
        // left out.
        AlienAgentGameModel hunter = card.Author.GetFavouriteSubordinates(true).Except(deadCrew.ToList()).LastOrDefault();

        if (hunter != null)
        {
            builder.Append(string.Format("I sent {0} to form a security detail and hunt it down. {1} wanted to study it, but the crew is already panicked enough as it is. ", cOfficer.SecondNameAndRank, hunter.SecondNameAndRank));
        }

        AgentTemplate enemyTemplate = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;
        string bodySize = enemyTemplate.bodySizeWeights.First().Key.name;

        EnemyAgentGameModel enemy = new EnemyAgentGameModel(enemyTemplate);

        // Picks the body part whose damage bonuses sum highest: parts with {A:3, B:2} and {C:4}
        // sum to 5 and 4, so the first part is chosen.
        ArtifactGameModel bestWeapon = enemy.bodyParts
            .Where(bp => bp.GetOffensiveDamageMethodBonuses() != null)
            .OrderByDescending(bp => bp.GetOffensiveDamageMethodBonuses().Values.Sum())
            .FirstOrDefault();

        if (bestWeapon == null)
        {
            throw new Exception("Could not find a damage dealing part on " + enemyTemplate.name);
        }

        IOrderedEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> damageMethods = bestWeapon
            .GetOffensiveDamageMethodBonuses()
            .OrderByDescending(kvp => kvp.Value);

        // A part with a non-null but empty bonus map passes the filter above; in that case this
        // block is skipped, no one is marked dead and no log is written.
        if (damageMethods.Any())
        {
            string damageMethod = EventCardHelpers.GetDamageMethodDescription(damageMethods.First().Key);
            bool dragThrough = Coin.Toss();

            // The earlier Append added no line break, so this sentence continues on the same line
            // as the hunter sentence.
            builder.AppendLine(string.Format("They tracked it back to the portal and cornered it. But the team was quickly overwhelmed. It {0} {1} and {2} with {3}. {4}.",
                damageMethod,
                deadCrew.ElementAt(0).SecondNameAndRank,
                deadCrew.ElementAt(1).SecondNameAndRank,
                enemy.HisHerIts() + " " + bestWeapon.name.ToLower(),
                (dragThrough) ?
                    "It then dragged " + deadCrew.ElementAt(2).SecondNameAndRank + " back through the portal"
                    : deadCrew.ElementAt(2).SecondNameAndRank + " finally took it down"));

            // The first two members in the set's enumeration order always die; the third dies only
            // when dragThrough is true.
            deadCrew.ElementAt(0).IsDead = true;
            deadCrew.ElementAt(1).IsDead = true;

            if (dragThrough)
            {
                deadCrew.ElementAt(2).IsDead = true;
            }

            // The bystander is the first available crew member who is neither in the detail nor
            // the author; if there is none, no log is written.
            AlienAgentGameModel otherCrew = mission.Location.CrewAvailable.Except(deadCrew).Where(c => c != card.Author).FirstOrDefault();

            if (otherCrew != null)
            {
                // Explain why the bridge crew wasn't involved. For drama
                CrewLog crewLog = otherCrew.OpenCrewLog(card.Date.AddMinutes(1));
                // The entry is stamped twenty minutes after the card's date, inside a log opened
                // at one minute.
                crewLog.LoadLogEvent(card.Date.AddMinutes(20),
                    string.Format("Everyone's talking about the security team. {0} and {1} were killed. {2}.",
                    deadCrew.ElementAt(0).SecondName,
                    deadCrew.ElementAt(1).SecondName,
                    (dragThrough) ? "But " + deadCrew.ElementAt(2).SecondName + " was dragged through the portal"
                    : "Lucky that " + deadCrew.ElementAt(2).SecondName + " survived"));
            }
        }

        card.EventCardText = builder.ToString();
        return card;
    }
}
