/*
 * Describes a sector template by id, name and description, and records a weight for each location
 * template that may appear in it.
 */
using System;
using System.Collections.Generic;

public class SectorTemplate : ModelTemplate
{
    public int id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public HashSet<LocationTemplate> locations = new HashSet<LocationTemplate>();
    public Dictionary<LocationTemplate, int> SectorLocationWeights = new Dictionary<LocationTemplate, int>();
    
    public void RegisterLocationRule(LocationTemplate locationTemplate, int weight)
    {
        // Each location may hold only one weight; a second registration throws rather than
        // overwriting the first.
        if(SectorLocationWeights.ContainsKey(locationTemplate))
        {
            throw new Exception("Rule already exists for this template.");
        }
        SectorLocationWeights.Add(locationTemplate, weight);
    }
}
