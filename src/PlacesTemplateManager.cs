using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PlacesTemplateManager
{
    /// <summary>
    /// Like PlaceManager.AtmosphereFactors, except this class uses hard numbers to describe the control object.
    /// </summary>
    public enum AtmosphereFactors
    {
        OXYGEN,/* How much oxygen is present in the air*/
        ARGON,
        NITROGEN,
        CARBON_DIOXIDE
    }
    /// <summary>
    /// //Like PlaceManager.LocationFamilies, except this class uses hard numbers to describe the control object.
    /// </summary>
    public enum LocationFamilies
    {
        CIVILIAN,/* Things like ships for tourism, sporting arenas etc.*/
        MILITARY,/* Regular defence force vessels, stations etc.*/
        EXPLORATION,/* Signals gathering, survey ships etc.*/
        INDUSTRIAL,/* Large stations for mining etc.*/
    }
    /// <summary>
    /// //Like PlaceManager.LocationTypes, except this class uses hard numbers to describe the control object.
    /// </summary>
    public enum LocationTypes
    {
        SHUTTLE, 
        MEDICAL,
        COLONY, /* Representing floating cities, generation ships, etc. In reality these are just regular defence corps ships that serve a secondary role */
        CRUISER, 
        BATTLESHIP,
        CARRIER,
        MINING,
        FREIGHTER,
        RESEARCH
    }
    /// <summary>
    /// //Like PlaceManager.PartitionForms, except this class uses hard numbers to describe the control object.
    /// </summary>
    public enum PartitionForms
    {
        /*PlacePartition formations*/
        SMALL,
        MEDIUM,
        LARGE,
        /*CORRIDORS*/
        SM_CORRIDOR,
        SM_5_CORRIDOR,
        SM_7_CORRIDOR,
        SM_9_CORRIDOR,
        SM_11_CORRIDOR,
        MED_CORRIDOR,
        MED_15_CORRIDOR,
        MED_17_CORRIDOR,
        MED_19_CORRIDOR,
        MED_21_CORRIDOR,
        LG_CORRIDOR,
        LG_25_CORRIDOR,
        LG_27_CORRIDOR,
        LG_29_CORRIDOR,
        ENT_CORRIDOR
    }
    /// <summary>
    /// //Like PlaceManager.PartitionLayouts, except this class uses hard numbers to describe the control object.
    /// </summary>
    public enum PartitionLayouts
    {
        SMALL_SQUARE_A,
        SMALL_SQUARE_B,
        SMALL_SQUARE_C,
        MED_RECT_A,
        MED_RECT_B,
        MED_RECT_C,
        LARGE_SQUARE_A,
        LARGE_SQUARE_B,
        LARGE_SQUARE_C
    }
    /// <summary>
    /// //Like PlaceManager.PartitionTypes, except this class uses hard numbers to describe the control object.
    /// </summary> //Important: changing the order of this enum's constants WILL break any serialized templates
    public enum PartitionTypes
    {
        BRIDGE,
        ENGINE_ROOM,
        SICK_BAY,
        MEDICAL_LAB,
        TECH_LAB,
        WEAPON_LAB,
        LIVING_QUARTERS,
        DORMITORY,
        GALLEY,
        DINING_AREA,
        SOCIAL_ROOM,
        STOREROOM,
        CARGO_HOLD, /*For holding cargo for later delivery, etc*/
        HANGER,
        STORE,/*Like a warehouse*/
        SCHOOL,/*To edumicate people*/
        HALL,/*Like a town hall*/
        ARCHIVES,/*Where all data is stored*/
        MORGUE,
        CORRIDOR,
        CELL
    }
    /// <summary>
    /// //Like PlaceManager.PartitionZones, except this class uses hard numbers to describe the control object.
    /// </summary>
    public enum PartitionZones
    {
        VACANT,
        WALL,
        GENERAL,
        SPECIAL,
        NONE
    }
    /// <summary>
    /// //Like PlaceManager.PowerFactors, except this class uses hard numbers to describe the control object.
    /// </summary>
    public enum PowerFactors
    {
        LIGHTS, /* How bright the corridors will be */
        SECURITY, /* Power available to the security consoles */
        RESERVE, /* how much power is held in reserve; available to the vacant partitions */
        ATMOSPHERE, /* priority and functionality of the atmosphere processors */
    }

    /// <summary>
    /// //Like PlaceManager.SecurityFactors, except this class uses hard numbers to describe the control object.
    /// </summary>
    public enum SecurityFactors
    {
        WATCHER_POWER, /* How powerful surveillance is */
        SENTINEL_POWER, /* How well the security mechanisms run */
        SIGNAL_DAMP, /* How effectively comms are blocked */
        DOOR_LOCKS /* How many doors are in place */
    }

    /// <summary>
    /// //Like PlaceManager.SignalFactors, except this class uses hard numbers to describe the control object.
    /// </summary>
    public enum SignalFactors
    {
        VIDEO, /* CCTV feeds, which in turn drive other monitors, like vitals, alarms etc */
        AUDIO, /* self-explanatory */
        DATA, /* Campus networking; also used to assist ESD management, corpus dispersal, and cellular therapy */
    }

    /// <summary>
    /// Domain templates, kept twice: the set for enumeration and the id lookup for direct access.
    /// RegisterTemplate fills both together.
    /// </summary>
    HashSet<DomainTemplate> _domains = new HashSet<DomainTemplate>();
    Dictionary<int, DomainTemplate> _domainIDLookup = new Dictionary<int, DomainTemplate>();
    public HashSet<DomainTemplate> Domains
    {
        get { return _domains; }
    }
    public Dictionary<int, DomainTemplate> DomainIDLookup
    {
        get { return _domainIDLookup; }
    }



    /// <summary>
    /// Sector templates, filled the same way as the domains.
    /// </summary>
    HashSet<SectorTemplate> _sectors = new HashSet<SectorTemplate>();
    Dictionary<int, SectorTemplate> _sectorIDLookup = new Dictionary<int, SectorTemplate>();
    public HashSet<SectorTemplate> Sectors
    {
        get { return _sectors; }
    }
    public Dictionary<int, SectorTemplate> SectorIDLookup
    {
        get { return _sectorIDLookup; }
    }




    /// <summary>
    /// Location templates, filled the same way as the domains.
    /// </summary>
    HashSet<LocationTemplate> _locations = new HashSet<LocationTemplate>();
    Dictionary<int, LocationTemplate> _locationIDLookup = new Dictionary<int, LocationTemplate>();
    public Dictionary<LocationFamilies, LocationFamily> LocationFamilyLookup = new Dictionary<LocationFamilies, LocationFamily>();
    public HashSet<LocationTemplate> Locations
    {
        get { return _locations; }
    }
    public Dictionary<int, LocationTemplate> LocationIDLookup
    {
        get { return _locationIDLookup; }
    }




    /// <summary>
    /// Partition templates, filled the same way as the domains.
    /// </summary>
    HashSet<PartitionTemplate> _partitions = new HashSet<PartitionTemplate>();
    Dictionary<int, PartitionTemplate> _partitionIDLookup = new Dictionary<int, PartitionTemplate>();


    public Dictionary<PartitionForms, PartitionForm> PartitionFormTypeLookup = new Dictionary<PartitionForms, PartitionForm>();
    public Dictionary<int, PartitionForm> PartitionFormIDLookup = new Dictionary<int, PartitionForm>();


    public HashSet<PartitionTemplate> Partitions
    {
        get { return _partitions; }
    }
    public Dictionary<int, PartitionTemplate> PartitionIDLookup
    {
        get { return _partitionIDLookup; }
    }
    public Dictionary<PartitionLayouts, PartitionLayout> PartitionLayoutTypeLookup = new Dictionary<PartitionLayouts, PartitionLayout>();
    public Dictionary<int, PartitionLayout> PartitionLayoutIDLookup = new Dictionary<int, PartitionLayout>();

    public Dictionary<PartitionZones, PartitionZone> PartitionZoneTypeLookup = new Dictionary<PartitionZones, PartitionZone>();

    /// <summary>
    /// Maps a symbol string to its zone, so zone symbols must be unique strings.
    /// </summary>
    public Dictionary<string, PartitionZones> PartitionZoneSymbolLookup = new Dictionary<string, PartitionZones>();

    public Dictionary<int, CrewBranch> CrewBranches = new Dictionary<int, CrewBranch>();
    public Dictionary<int, CrewRank> CrewRanks = new Dictionary<int, CrewRank>();




    /// <summary>
    /// Files a template by its exact runtime type, so a subclass of one of the four template types
    /// falls through to the exception. Each branch adds to both the set and the id lookup; a second
    /// template with an id already in the lookup makes Dictionary.Add throw after the set has taken
    /// it, so the two collections then disagree.
    /// </summary>
    public void RegisterTemplate(ModelTemplate template)
    {
        Type templateType = template.GetType();
        if (templateType == typeof(DomainTemplate))
        {
            DomainTemplate templateCasted = (DomainTemplate)template;
            _domains.Add(templateCasted);
            _domainIDLookup.Add(templateCasted.id, templateCasted);
        }
        else if (templateType == typeof(SectorTemplate))
        {
            SectorTemplate templateCasted = (SectorTemplate)template;
            _sectors.Add(templateCasted);
            _sectorIDLookup.Add(templateCasted.id, templateCasted);
        }
        else if (templateType == typeof(LocationTemplate))
        {
            LocationTemplate templateCasted = (LocationTemplate)template;
            _locations.Add(templateCasted);
            _locationIDLookup.Add(templateCasted.id, templateCasted);
        }
        else if (templateType == typeof(PartitionTemplate))
        {
            PartitionTemplate templateCasted = (PartitionTemplate)template;
            _partitions.Add(templateCasted);
            _partitionIDLookup.Add(templateCasted.id, templateCasted);
        }
        else
        {
            throw new Exception("Could not register template " + template.ToString() + "; template type not acceptable");
        }
    }
    /// <summary>
    /// Prints one row per template kind with its count and a comma-joined list of names. Column 1
    /// holds the count and column 2 the names, as the widths below assume.
    /// </summary>
    public void OutputStatus()
    {
        StringUtilities.Reporter reporter = new StringUtilities.Reporter("== Place Templates ==", false, 20, " | ", "-");
        reporter.SetColWidth(1, 5);
        reporter.SetColWidth(2, 40);
        reporter.AddRow(new string[] { "Partitions", Partitions.Count.ToString(), StringUtilities.JoinAsString(Partitions.Select(p => p.name).ToList(), ",", true) });
        reporter.AddRow(new string[] { "Locations", Locations.Count.ToString(), StringUtilities.JoinAsString(Locations.Select(p => p.name).ToList(), ",", true) });
        reporter.AddRow(new string[] { "Sectors", Sectors.Count.ToString(), StringUtilities.JoinAsString(Sectors.Select(p => p.name).ToList(), ",", true) });
        reporter.AddRow(new string[] { "Domains", Domains.Count.ToString(), StringUtilities.JoinAsString(Domains.Select(p => p.name).ToList(), ",", true) });
        Watcher.Log(reporter.GetOutput(), Watcher.TextColours.White, false);

    }


    /// <summary>
    /// Returns location templates that pass every filter given. A null name or list, or a zero
    /// count, turns that filter off, so a real bound of zero can't be asked for. The name test is a
    /// case-insensitive substring match.
    /// </summary>
    public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(string locationName, int atLeastThisNumberOfPartitions, int noMoreThanThisNumberPartitions, IEnumerable<PartitionTemplate> includingTheseParticularPartitions)
    {
        return (from t in Locations where
        (
                   /*If no location name specified, don't include this parameter in the filter*/
                   (
                       locationName == null ||
                       t.name.ToLower().Contains(locationName.ToLower())
                   ) 
                   &&
                   /*If no minimum partition number is specified, don't include param in filter*/
                   (
                       atLeastThisNumberOfPartitions == 0 ||
                       t.PartitionFormsWeightsMinMax.SelectMany(tkvp => tkvp.Value).Sum(kvp => kvp.Value[1]) >= atLeastThisNumberOfPartitions
                   )
                   &&
                   /*If no maximum partition number is specified, don't include param in filter*/
                   (
                       noMoreThanThisNumberPartitions == 0 ||
                       t.maxPartitions <= noMoreThanThisNumberPartitions
                   )
               )
                    /*Cross-join the forms since we'll need to use form names etc*/
                    from partitionformsminmax in t.PartitionFormsWeightsMinMax from form in partitionformsminmax.Value where
                    (
                        /*If no particular partitions were specified, don't include this parameter in the filter*/
                        includingTheseParticularPartitions == null ||
                        (
                            includingTheseParticularPartitions.Contains(partitionformsminmax.Key) &&
                            form.Value[0] > 0
                        )
                    )
                    select t
					).ToHashSet();
    }

    /// <summary>
    /// Name-only shortcut, with the other filters off.
    /// </summary>
    public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(string locationName) { return GetLocationTemplateWithCriteria(locationName, 0, 0, null); }
    /// <summary>
    /// Minimum-only shortcut, with the other filters off.
    /// </summary>
    public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(int atLeastThisNumberOfPartitions) { return GetLocationTemplateWithCriteria(null, atLeastThisNumberOfPartitions, 0, null); }
    /// <summary>
    /// Shortcut for both bounds, with the name and partition filters off.
    /// </summary>
    public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(int atLeastThisNumberOfPartitions, int noMoreThanThisNumberPartitions) { return GetLocationTemplateWithCriteria(null, atLeastThisNumberOfPartitions, noMoreThanThisNumberPartitions, null); }
    /// <summary>
    /// Partition-list shortcut, with the name and count filters off.
    /// </summary>
    public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(IEnumerable<PartitionTemplate> includingTheseParticularPartitions) { return GetLocationTemplateWithCriteria(null, 0, 0, includingTheseParticularPartitions); }

}
