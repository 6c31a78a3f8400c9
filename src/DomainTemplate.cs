/*
 * Holds a domain's id, name and description, with a weight for each sector template.
 * RegisterSectorRule stores one weight per template and throws if a second rule is registered for
 * the same template.
 */
using System;
using System.Collections.Generic;


public class DomainTemplate : ModelTemplate
{
    public int id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }

    /// <summary>
    /// RegisterSectorRule does not touch this set; it fills only DomainSectorWeights.
    /// </summary>
    public HashSet<SectorTemplate> sectors = new HashSet<SectorTemplate>();
    public Dictionary<SectorTemplate, int> DomainSectorWeights = new Dictionary<SectorTemplate, int>();


    public void RegisterSectorRule( SectorTemplate sectorTemplate, int weight )
    {
        if( DomainSectorWeights.ContainsKey( sectorTemplate ) )
        {
            throw new Exception( "Rule already exists for this template." );
        }

        DomainSectorWeights.Add( sectorTemplate, weight );

        // add to existing DomainSectorWeights
    }
}
