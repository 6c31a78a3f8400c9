/*
 * Base template for event cards. It holds the allowed threat vectors, the templates it follows
 * from and the time offset. Its GenerateEvent returns a bare card, which subclasses override to
 * add text and side effects.
 */
using System;
using System.Collections.Generic;

public class EventCardTemplate
{
    public HashSet<ThreatVectors> AllowableThreatVectors;
    public HashSet<EventCardTemplate> FollowsFromEvents = new HashSet<EventCardTemplate>();

    public EventCardTemplate()
    {
        // Every template starts out allowing all four threat vectors; the shown subclasses keep
        // that set.
        AllowableThreatVectors = new HashSet<ThreatVectors>();
        AllowableThreatVectors.Add(ThreatVectors.ARTIFACTS);
        AllowableThreatVectors.Add(ThreatVectors.INVASION);
        AllowableThreatVectors.Add(ThreatVectors.PATHOGEN);
        AllowableThreatVectors.Add(ThreatVectors.PORTAL);
    }
    public string EventTemplateName { get; set; } // name of event template
    public TimeSpan TimeToAdd { get; set; }
    public string RawEntry { get; set; } // raw
    /// <summary>
    /// Returns a card with no text set.
    /// </summary>
    public virtual EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        return new EventCard(mission, this, predecessorEvent);
    }


}
