/*
 * Builds short text fragments for event cards and crew logs from game data. Word choices come from
 * the Random extension on string arrays, and each method builds its word tables on every call. The
 * two attribute describers compare one attribute's maximum with the rounded-up mean of all maxima.
 * The relationship helpers average relationship values, round them up, and turn them into graded
 * phrases; one helper reuses another's subordinate average.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class EventCardHelpers
{

    public static string GetDamageMethodDescription(ArtifactTemplateManager.DamageMethods meth)
    {
        Dictionary<ArtifactTemplateManager.DamageMethods, string[]> synonyms = new Dictionary<ArtifactTemplateManager.DamageMethods, string[]>()
        {
            {ArtifactTemplateManager.DamageMethods.BALLISTIC, new string[]{"shot"}},
            {ArtifactTemplateManager.DamageMethods.BEAM, new string[]{"zapped"}},
            {ArtifactTemplateManager.DamageMethods.BLAST, new string[]{"blasted"}},
            {ArtifactTemplateManager.DamageMethods.MELEE, new string[]{"eviscerated", "hacked"}},
        };

        // Only the four listed damage methods have words; any other value makes the indexer throw
        // KeyNotFoundException.
        return synonyms[meth].Random();
    }

    public static string GetFormalVAWGBiasDescription(AgentTemplate.Attributes focusAttribute, AgentTemplate template)
    {
        Dictionary<AgentTemplate.Attributes, string[]> synonyms = new Dictionary<AgentTemplate.Attributes, string[]>()
        {
            {AgentTemplate.Attributes.VIGOR, new string[]{ "quick", "fast", "manuoverable" } },
            {AgentTemplate.Attributes.ACUITY, new string[]{ "perceptive" } },
            {AgentTemplate.Attributes.WITS, new string[]{ "intelligent", "smart" } },
            {AgentTemplate.Attributes.GRIT, new string[]{ "brave" } },
        };

        string[] veryWords = { "very", "highly" };
        string[] notVeryWords = { "not very" };
        string[] moderatelyWords = { "moderately", "marginally" };

        // Element 1 of each attribute's pair is taken as its maximum, and the mean of those maxima
        // is rounded up. For example, maxima 4, 6, 5 and 3 average 4.5, which rounds up to 5. A
        // focus maximum of 5 then gives "moderately" or "marginally", 6 gives "very" or "highly",
        // and 4 gives "not very".
        int averageMax = Mathf.CeilToInt((float)template.MinMaxAttributes.Average(a => a.Value[1]));
        if (template.MinMaxAttributes[focusAttribute][1] - averageMax == 0)
        {
            return $"{moderatelyWords.Random()} {synonyms[focusAttribute].Random()}";
        }
        else if (template.MinMaxAttributes[focusAttribute][1] - averageMax > 0)
        {
            return $"{veryWords.Random()} {synonyms[focusAttribute].Random()}";          
        }
        else
        {
            return $"{notVeryWords.Random()} {synonyms[focusAttribute].Random()}";
        }

    }

    public static string GetInFormalVAWGBiasDescription(AgentTemplate.Attributes focusAttribute, AgentTemplate template)
    {
        Dictionary<AgentTemplate.Attributes, string[]> synonyms = new Dictionary<AgentTemplate.Attributes, string[]>()
        {
                {AgentTemplate.Attributes.VIGOR, new string[]{ "fast", "nimble" } },
            {AgentTemplate.Attributes.ACUITY, new string[]{ "sharp", "aware" } },
            {AgentTemplate.Attributes.WITS, new string[]{ "smart" } },
            {AgentTemplate.Attributes.GRIT, new string[]{ "gutsy" } },
        };

        string[] veryWords = { "damn", "very" };
        string[] notVeryWords = { "not very" };
        string[] moderatelyWords = { "fairly" };

        // Same comparison as the formal version with a casual vocabulary. With the same maxima of
        // 4, 6, 5 and 3, a focus maximum of 6 yields "damn" or "very".
        int averageMax = Mathf.CeilToInt((float)template.MinMaxAttributes.Average(a => a.Value[1]));
        if (template.MinMaxAttributes[focusAttribute][1] - averageMax == 0)
        {
            return $"{moderatelyWords.Random()} {synonyms[focusAttribute].Random()}";
        }
        else if (template.MinMaxAttributes[focusAttribute][1] - averageMax > 0)
        {
            return $"{veryWords.Random()} {synonyms[focusAttribute].Random()}";
        }
        else
        {
            return $"{notVeryWords.Random()} {synonyms[focusAttribute].Random()}";
        }

    }

    public static int GetAverageSubordinateRelationships(AlienAgentGameModel author)
    {
        // Subordinates are relationship keys, cast to AlienAgentGameModel, whose rank reports to
        // the author's rank. A key of another type throws InvalidCastException.
        var subordinates = author.Relationships.Where(otherC => ((AlienAgentGameModel)otherC.Key).Rank.reportsTo == author.Rank);
        // Average throws InvalidOperationException when the author has no subordinates. Otherwise,
        // for example, values 2, 3 and 3 average 2.67 and round up to 3.
        return Mathf.CeilToInt((float)subordinates.Average(s => s.Value));
    }

    public static string GetSubordinateRelationshipsComparedToAllCrew(AlienAgentGameModel author, LocationGameModel loc)
    {
        int av = GetAverageSubordinateRelationships(author);
        // Each crew member's relationships are averaged first, and those averages are then
        // averaged and rounded up. A member with no relationships makes the inner Average throw.
        int av2 = Mathf.CeilToInt((float)loc.Crew.Average(c => c.Relationships.Values.Average()));
        int difference = Mathf.Abs(av - av2);

        if (av == av2)
        {
            return "My relationship with my commanding officers is similar. ";
        }
        else if (av > av2)
        {
            // A difference of 1 reads "somewhat" and 2 or more reads "much". For example, 4
            // against 2 yields "much better".
            return $"My relationship with my commanding officers is {(difference < 2 ? "somewhat" : "much")} better, however. ";
        }
        else
        {
            return $"Unfortunately, my relationship with my commanding officers is {(difference < 2 ? "somewhat" : "much")} worse. ";
        }
    }

    public static string GetCrewStatus(LocationGameModel location)
    {
        // For example, member averages of 2.2 and 3.1 give 2.65, which rounds up to 3.
        int av = Mathf.CeilToInt((float)location.Crew.Average(c => c.Relationships.Values.Average()));

        Dictionary<int, string[]> statements = new Dictionary<int, string[]>()
        {
            { 1, new string[]{ "The crew's relationships are terrible", "The crew's relationships couldn't be worse", "The crew is at each other's throats" } },
            { 2, new string[]{ "The crew's relationships are very low", "The crew isn't getting along", "Few in the ship are getting along" } },
            { 3, new string[]{ "The crew is getting along ok", "The crew seem happy enough working together, for the moment", "Relationships among the crew are ok" } },
            { 4, new string[]{ "The crew is generally positive to one another", "The crew seem happy enough working together", "The crew is getting along well with each other" } },
            { 5, new string[]{ "The crew is getting along like a house on fire", "The crew seem to genuinely enjoy each other's company", "Everyone on the ship appears to be getting along" } },
        };

        // The rounded average must fall in 1 to 5, or the lookup throws KeyNotFoundException.
        // Continuing the example, 3 selects one of the "ok" statements.
        return $"{statements[av].Random()}. ";
    }

    public static string GetCrewLogHappyToBeHere(AlienAgentGameModel crewMember, AlienAgentGameModel cOfficer)
    {
        bool happy = Coin.Toss();
        // A relationship value above 3 selects the praising leader text; anything else selects the
        // unflattering one.
        bool knows = crewMember.Relationships[cOfficer] > 3;

        string happyText = $"{(happy ? "I'm" : "I'm not")} {new string[] { "thrilled", "excited", "interested", "motivated" }.Random()} to be here. It's a {(happy ? new string[] { "routine", "run-of-the-mill" }.Random() : new string[] { "dull", "boring" }.Random())} kind of job";
        string familiarityText = $"{(knows ? "Fortunately" : "Unfortunately")} {cOfficer.SecondNameAndRank} {(knows ? $"is {new string[] { "a capable", "a hands-on", "an inspiring" }.Random()} leader. I'm happy to work alongside {cOfficer.HimHerIt()}" : $"isn't the most {new string[] { "inspired", "engaging" }.Random()} leader to work with")}";


        // The two parts are joined by a full stop, and the result ends with ". " so it can be
        // appended to further text.
        return $"{happyText}. {familiarityText}. ";

    }
}
