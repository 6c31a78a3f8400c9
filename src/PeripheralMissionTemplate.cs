/*
 * Holds the data for one peripheral mission: id, name, description, mission type, location
 * templates mapped to int weights, and a set of event card templates.
 */
using UnityEngine;
using System.Collections.Generic;

public class PeripheralMissionTemplate {
    public Dictionary<LocationTemplate, int> LocationWeights = new Dictionary<LocationTemplate, int>();
    public HashSet<EventCardTemplate> eventCardTemplateDeck = new HashSet<EventCardTemplate>();

    public PeripheralMissionTemplate() {}

    public int TemplateId { get;set; }
    public string Name { get; set; }
    public string Desc { get; set; }
    public PeripheralMissionTypes MissionType { get; set; }
}
