using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.ComponentModel;
using UnityEngine;


public partial class RootTemplateManager : Singleton<RootTemplateManager>
{

    SQLiteConnection con;
    BackgroundWorker databaseWorker;
    public event System.Action OnTemplateInitialisationComplete;
    HashSet<int> activePackages = new HashSet<int>();
    HashSet<int> validPackages = new HashSet<int>();
    public ActionManager actions = new ActionManager();
    public BackstoryManager backstory = new BackstoryManager();
    public AgentManager agents = new AgentManager();
    public CultureManager cultures = new CultureManager();
    public CharacteristicsManager characteristics = new CharacteristicsManager();
    public ArtifactTemplateManager artifacts = new ArtifactTemplateManager();
    public PlacesTemplateManager places = new PlacesTemplateManager();
    public CampaignTemplateManager campaigns = new CampaignTemplateManager();
    public RosterManager rosterManager = new RosterManager();

    public Dictionary<int, HashSet<string>> wordFamilies = new Dictionary<int, HashSet<string>>();
    public Dictionary<int, TextGenerator.ThemedWords> themedWordGenerators = new Dictionary<int, TextGenerator.ThemedWords>();

    /// <summary>
    /// used to initialise a new game, loads a seelected set of packages from the database
    /// workload can be quite big so we set up a new thread and raise OnTemplateInitialisationComplete when it finishes
    /// any places or agent classes that need to pull data from DBs should do so from this point forwards
    /// </summary>
    public void Initialise(params int[] packageIds)
    {
        // Duplicate ids collapse here, so a package passed twice is activated once.
        Initialise(new HashSet<int>(packageIds));
    }

    void databaseWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        if (e.Error != null)
        {
            Debug.LogError(e.Error.ToString());
        }
        // Raised even when DoWork threw, so listeners run after a failed load too and must not
        // assume the templates are complete. It fires on the thread that started the worker, and
        // with no subscriber this call throws.
        OnTemplateInitialisationComplete();
        // The worker is unhooked and dropped so the next Initialise builds a fresh one; while it
        // is still running, a second Initialise reaches RunWorkerAsync on the busy worker, which
        // throws.
        databaseWorker.DoWork -= databaseWorker_DoWork;
        databaseWorker.RunWorkerCompleted -= databaseWorker_RunWorkerCompleted;
        databaseWorker.Dispose();
        databaseWorker = null;
    }

    /// <summary>
    /// called when the BGworker is executed on a separate thread
    /// all the database initialisation should take place here during the load screen wait
    /// </summary>
    void databaseWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        // The argument is the set handed to RunWorkerAsync, so it can be empty but not null.
        IEnumerable<int> packageIds = (IEnumerable<int>)e.Argument;
        con.Open();
        // The valid set has to be read before AddPackages, which checks every requested id against
        // it.
        validPackages = GetValidPackageIDs();
        activePackages.Clear();
        AddPackages(packageIds);
        // Reached only when no ids were requested, because an unknown id already threw inside
        // AddPackages. Any exception here ends the worker and shows up in e.Error.
        if (activePackages.Count() == 0)
        {
            throw new Exception("Could not activate a package ID");
        }

        // The order matters: the partition step looks up artifact templates and skips links to any
        // artifact not yet loaded, locations need partitions and forms, sectors need locations,
        // and domains need sectors.
        InitialiseActions();
        Debug.Log("RTM: actions initialised");

        InitialiseCultures();
        Debug.Log("RTM: cultures initialised");

        InitialiseCharacteristics();
        Debug.Log("RTM: characteristics initialised");

        InitialiseArtifactProperties();
        Debug.Log("RTM: artifact properties initialised");

        InitialiseArtifactComponents();
        Debug.Log("RTM: artifact components initialised");

        InitialiseArtifacts();
        Debug.Log("RTM: artifacts initialised");

        InitialiseBackstory();
        Debug.Log("RTM: back stories initialised");

        InitialiseAgents();
        Debug.Log("RTM: agents initialised");

        InitialiseChatter();
        Debug.Log("RTM: chatter initialised");

        InitialisePartitions();
        Debug.Log("RTM: partitions initialised");

        InitialiseLocations();
        Debug.Log("RTM: locations initialised");

        InitialiseSectors();
        Debug.Log("RTM: sectors initialised");

        InitialiseDomains();
        Debug.Log("RTM: domains initialised");

        InitialiseCampaigns();
        Debug.Log("RTM: campaigns initialised");

        InitialiseWords();
        Debug.Log("RTM: words initialised");

        // The roster comes from the user database, so the connection is swapped for the duration
        // of LoadRoster.
        con.Close();
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.User);
        con.Open();
        LoadRoster();
        Debug.Log("RTM: roster loaded");
        con.Close();

        // The worker leaves an open Core connection in con, which GetConnectionTemplates then
        // uses.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Core);
        con.Open();
    }

    /// <summary>
    /// use to initialise a game, spins up a backfround worker thread and runs the database initialisation procs there
    /// </summary>
    public void Initialise(IEnumerable<int> packageIds)
    {
        // A fresh connection is taken on each call and opened later on the worker thread.
        con = DatabaseManager.GetDatabaseConnection();

        if (databaseWorker == null)
        {
            databaseWorker = new BackgroundWorker();
            databaseWorker.DoWork += databaseWorker_DoWork;
            databaseWorker.RunWorkerCompleted += databaseWorker_RunWorkerCompleted;
        }
        databaseWorker.RunWorkerAsync(packageIds);
    }

    private DataTable PullDataFromView(string viewName)
    {
        return PullDataFromView(viewName, null, null);
    }

    /// <summary>
    /// simple handler for pulling data from the DB through a SQL call
    /// the call is to a view in the DB
    /// </summary>
    private DataTable PullDataFromView(string viewName, IEnumerable<int> withIDs, string idColName)
    {
        // This only rejects a Closed connection; every caller must open con first.
        if (con.State == ConnectionState.Closed)
        {
            throw new Exception("Cannot pull data from a closed connection");
        }
        DataTable result;
        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // viewName and idColName go straight into the SQL text, so they must be fixed view and
            // column names and never outside input.
            cmd.CommandText = string.Format("Select * FROM {0}", viewName);
            // With both a list and a column, a clause such as " WHERE package IN (1,3)" is
            // appended; with either null, every row of the view is returned.
            if (withIDs != null && idColName != null)
            {
                cmd.CommandText += String.Format(" WHERE {0} IN (" + StringUtilities.JoinAsString(withIDs, ",", true) + ")", idColName);
            }
            // The using disposes the table after Fill and the same reference is still returned;
            // callers read Rows from it at once.
            using (result = new DataTable())
            {
                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(result);
                }
            }
        }

        return result;
    }

    void AddPackage(int packageId)
    {
        // An id outside the valid set throws and stops the whole load rather than being skipped.
        if (validPackages.Contains(packageId))
        {
            activePackages.Add(packageId);
        }
        else
        {
            throw new Exception("Could not find package ID: " + packageId);
        }
    }

    void AddPackages(IEnumerable<int> packageIds)
    {
        foreach (int packageId in packageIds)
        {
            AddPackage(packageId);
        }
    }

    private HashSet<int> GetValidPackageIDs()
    {
        HashSet<int> results = new HashSet<int>();
        using (SQLiteCommand cmd = con.CreateCommand())
        {
            cmd.CommandText = "SELECT id FROM vwPackages";
            // SELECT id assumes every id fits in a 32-bit integer for GetInt32.
            SQLiteDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                results.Add(dr.GetInt32(0));
            }
            dr.Close();
        }
        return results;
    }

    /// <summary>
    /// loads chunks of the DB relating to partitions. Partitions are the individual parts that make up a ship/other place in the game
    /// </summary>
    public void InitialisePartitions()
    {
        // add basic partition type data
        foreach (DataRow row in PullDataFromView("vwPlacesPartitions", activePackages, "package").Rows)
        {
            PartitionTemplate newTemplate = new PartitionTemplate();
            newTemplate.id = Convert.ToInt32(row["id"]);
            newTemplate.name = (string)row["name"];
            // short_name must match a PartitionTypes member, compared case-insensitively; an
            // unknown name makes Enum.Parse throw and aborts the load.
            newTemplate.partitionType = (PlacesTemplateManager.PartitionTypes)System.Enum.Parse(typeof(PlacesTemplateManager.PartitionTypes), (string)row["short_name"], true);
            newTemplate.desc = (string)row["desc"];
            places.RegisterTemplate(newTemplate);
        }

        // add partition layouts
        foreach (DataRow row in PullDataFromView("vwPlacesLayouts").Rows)
        {
            PartitionLayout newLayout = new PartitionLayout();
            newLayout.id = Convert.ToInt32(row["id"]);
            newLayout.name = (string)row["name"];
            newLayout.desc = (string)row["desc"];
            newLayout.layoutType = (PlacesTemplateManager.PartitionLayouts)System.Enum.Parse(typeof(PlacesTemplateManager.PartitionLayouts), (string)row["short_name"], true);
            newLayout.LoadRawPlan((string)row["pattern"]);
            // Add throws on a duplicate, so each layout short_name and id must be unique within
            // the view.
            places.PartitionLayoutTypeLookup.Add(newLayout.layoutType, newLayout);
            places.PartitionLayoutIDLookup.Add(newLayout.id, newLayout);
        }

        // add the different form types a partition can take
        foreach (DataRow row in PullDataFromView("vwPlacesPartitionFormTypes").Rows)
        {
            PartitionForm partitionForm = new PartitionForm();
            partitionForm.id = Convert.ToInt32(row["id"]);
            partitionForm.name = (string)row["name"];
            partitionForm.desc = (string)row["desc"];
            partitionForm.width = Convert.ToInt32(row["width"]);
            partitionForm.height = Convert.ToInt32(row["height"]);
            
            partitionForm.partitionFormType = (PlacesTemplateManager.PartitionForms)System.Enum.Parse(typeof(PlacesTemplateManager.PartitionForms), (string)row["short_name"], true);
            partitionForm.IsJoiningPartition = Convert.ToBoolean(row["joining_partition"]);
            // Add throws here too, so form short_names and ids must be unique.
            places.PartitionFormTypeLookup.Add(partitionForm.partitionFormType, partitionForm);
            places.PartitionFormIDLookup.Add(partitionForm.id, partitionForm);
        }

        // add partition's layout possibilities
        foreach (DataRow row in PullDataFromView("vwPlacesFormLayouts").Rows)
        {
            PlacesTemplateManager.PartitionForms formType = (PlacesTemplateManager.PartitionForms)System.Enum.Parse(typeof(PlacesTemplateManager.PartitionForms), (string)row["form_short_name"], true);
            PlacesTemplateManager.PartitionLayouts layoutType = (PlacesTemplateManager.PartitionLayouts)System.Enum.Parse(typeof(PlacesTemplateManager.PartitionLayouts), (string)row["layout_short_name"], true);
            int weight = Convert.ToInt32(row["weight"]);
            PartitionForm partition;
            // A form or layout that is not registered is skipped quietly rather than treated as an
            // error.
            if (!places.PartitionFormTypeLookup.TryGetValue(formType, out partition))
            {
                continue;
            }
            PartitionLayout layout;
            if (!places.PartitionLayoutTypeLookup.TryGetValue(layoutType, out layout))
            {
                continue;
            }
            // If layouts is a dictionary, the same form and layout appearing twice would throw
            // here.
            partition.layouts.Add(layout, weight);
        }

        // add partitions' artifact definitions - how many artifacts (components) can exist on each partition
        foreach (DataRow row in PullDataFromView("vwTemplateArtifactsPartitions",activePackages, "package_id").Rows)
        {
            int partitionID = Convert.ToInt32(row["partition_id"]);
            int artifactID = Convert.ToInt32(row["artifact_id"]);
            int min = Convert.ToInt32(row["min"]);
            int max = Convert.ToInt32(row["max"]);
            ArtifactTemplate artifactTemplate;
            if (!artifacts.ArtifactTemplateIDLookup.TryGetValue(artifactID, out artifactTemplate))
            {
                continue;
            }
            PartitionTemplate partition;
            if (!places.PartitionIDLookup.TryGetValue(partitionID, out partition))
            {
                continue;
            }
            // Only the first min/max row for a partition and artifact pair is kept; later
            // duplicates are ignored.
            if (!partition.artifactsMinMax.ContainsKey(artifactTemplate))
            {
                // The array is stored as {min, max}, for example {1, 3} for one to three of that
                // artifact.
                partition.artifactsMinMax.Add(artifactTemplate, new int[] { min, max });
            }
        }
    }

    /// <summary>
    /// load the DB data relating to locations (i.e., a post-generation distribution of partitions such that not _every_ possible combination is created for a given location)
    /// </summary>
    public void InitialiseLocations()
    {
        // get the location data
        foreach (DataRow row in PullDataFromView("vwPlacesLocationsAndFamilies", activePackages, "package").Rows)
        {
            int id = Convert.ToInt32(row["id"]);
            LocationTemplate location;
            // The view repeats a location once per family, so the template is built from the first
            // row and later rows only add families.
            if (!places.LocationIDLookup.TryGetValue(id, out location))
            {
                location = new LocationTemplate();
                location.id = Convert.ToInt32(row["id"]);
                location.name = (string)row["name"];
                location.locationType = (PlacesTemplateManager.LocationTypes)System.Enum.Parse(typeof(PlacesTemplateManager.LocationTypes), (string)row["short_name"], true);
                location.desc = (string)row["desc"];
                location.minPartitions = Convert.ToInt32(row["partitions_min"]);
                location.maxPartitions = Convert.ToInt32(row["partitions_max"]);
                places.RegisterTemplate(location);
            }

            // create the location family that this location is part of
            string locationFamilyName = (string)row["family_name"];
            PlacesTemplateManager.LocationFamilies LocationFamilyEnum = (PlacesTemplateManager.LocationFamilies)System.Enum.Parse(typeof(PlacesTemplateManager.LocationFamilies), locationFamilyName, true);
            LocationFamily family;
            // A new family is built when none is found, but it is not added to
            // LocationFamilyLookup here, so each later row for the same family builds another
            // object.
            if (!places.LocationFamilyLookup.TryGetValue(LocationFamilyEnum, out family))
            {
                family = new LocationFamily();
                family.name = locationFamilyName;
                family.desc = (string)row["family_desc"];
                family.familyType = LocationFamilyEnum;
            }
            location.families.Add(family);
        }

        // link up the partitions that can exist on each location template and assign those partitions weights
        foreach (DataRow row in PullDataFromView("vwPlacesLocationsPartitions").Rows)
        {
            // find the partition that it's linked to
            int partitionId = Convert.ToInt32(row["partition_id"]);
            PartitionTemplate partition;
            if (!places.PartitionIDLookup.TryGetValue(partitionId, out partition))
            {
                continue;
            }
            int locationId = Convert.ToInt32(row["location_id"]);
            LocationTemplate location;
            if (!places.LocationIDLookup.TryGetValue(locationId, out location))
            {
                continue;
            }
            // Unlike the lookups above, an unknown form name makes Parse throw and a missing form
            // makes the indexer throw.
            PlacesTemplateManager.PartitionForms partitionEnum = (PlacesTemplateManager.PartitionForms)System.Enum.Parse(typeof(PlacesTemplateManager.PartitionForms), (string)row["partition_type_name"], true);
            PartitionForm formType = places.PartitionFormTypeLookup[partitionEnum];
            int weight = Convert.ToInt32(row["weight"]);
            int min = Convert.ToInt32(row["min_partitions"]);
            int max = Convert.ToInt32(row["max_partitions"]);
            location.RegisterPartitionRule(partition, formType, weight, min, max);
        }


        // add crew ranks
        foreach (DataRow row in PullDataFromView("vwPlacesCrewRanks").Rows)
        {
            CrewRank rank = new CrewRank();
            rank.id = Convert.ToInt32(row["rank_id"]);
            rank.name = (string)row["name"];
            rank.desc = (string)row["desc"];
            rank.minCrewSizeRequired = Convert.ToInt32(row["min_crew_size_required"]);
            rank.maxSubordinates = Convert.ToInt32(row["max_subordinates"]);
            places.CrewRanks.Add(rank.id, rank);
        }

        // add crew rank hierarchy
        foreach (DataRow row in PullDataFromView("vwPlacesCrewRanksHierarchy").Rows)
        {
            // Both ranks must already be in CrewRanks, or the indexer throws a
            // KeyNotFoundException.
            CrewRank rank_reporting = places.CrewRanks[Convert.ToInt32(row["rank_id"])];
            CrewRank rank_reporting_to = places.CrewRanks[Convert.ToInt32(row["reports_to"])];
            // A second hierarchy row for the same rank overwrites reportsTo, so only the last one
            // counts.
            rank_reporting.reportsTo = rank_reporting_to;
        }

        // add crew branches
        foreach (DataRow row in PullDataFromView("vwPlacesCrewBranches").Rows)
        {
            CrewBranch branch = new CrewBranch();
            branch.id = Convert.ToInt32(row["id"]);
            branch.name = (string)row["name"];
            branch.desc = (string)row["desc"];
            branch.layoutProgression = Convert.ToInt32(row["layout_progression"]);
            places.CrewBranches.Add(branch.id, branch);
        }

        // add crew branch/rank associations
        foreach (DataRow row in PullDataFromView("vwPlacesCrewBranchRanks").Rows)
        {
            // Ranks and branches must load before this step, since both are found by indexer.
            CrewRank rank = places.CrewRanks[Convert.ToInt32(row["rank"])];
            CrewBranch branch = places.CrewBranches[Convert.ToInt32(row["branch"])];
            rank.appropriateBranches.Add(branch);
        }

        // add partition crew branch association
        foreach (DataRow row in PullDataFromView("vwPlacesPartitionBranches").Rows)
        {
            CrewBranch branch = places.CrewBranches[Convert.ToInt32(row["branch"])];
            // Only partitions of the active packages were registered, so rows for other
            // partitions are skipped.
            PartitionTemplate partition;
            if (!places.PartitionIDLookup.TryGetValue(Convert.ToInt32(row["partition"]), out partition))
            {
                continue;
            }
            // Add throws if the same branch and partition pair appears twice, should
            // crewBranchWeight be a dictionary.
            partition.crewBranchWeight.Add(branch, Convert.ToInt32(row["weight"]));
        }
    }

    /// <summary>
    /// load the DB data relating to sectors (i.e., a distribution of locations to create a single sector)
    /// </summary>
    public void InitialiseSectors()
    {
        // get the basic data
        foreach (DataRow row in PullDataFromView("vwPlacesSectors", activePackages, "package").Rows)
        {
            SectorTemplate template = new SectorTemplate();
            template.id = Convert.ToInt32(row["id"]);
            template.name = (string)row["name"];
            template.desc = (string)row["desc"];
            places.RegisterTemplate(template);
        }

        // link up the locations that can exist on each sector template
        foreach (DataRow row in PullDataFromView("vwPlacesSectorsLocations").Rows)
        {
            // find the location that it's linked to
            int locationId = Convert.ToInt32(row["location_id"]);
            LocationTemplate location;
            // Links whose location or sector was not registered, for example from an inactive
            // package, are skipped.
            if (!places.LocationIDLookup.TryGetValue(locationId, out location))
            {
                continue;
            }
            int sectorId = Convert.ToInt32(row["sector_id"]);
            SectorTemplate sector;
            if (!places.SectorIDLookup.TryGetValue(sectorId, out sector))
            {
                continue;
            }
            sector.RegisterLocationRule(location, Convert.ToInt32(row["weight"]));
        }
    }
    
    /// <summary>
    /// load the DB data relating to domains (i.e., a distribution of sectors to create a single player's empire section with a theme)
    /// </summary>
    public void InitialiseDomains()
    {
        // get the basic data
        foreach (DataRow row in PullDataFromView("vwPlacesDomains", activePackages, "package").Rows)
        {
            DomainTemplate template = new DomainTemplate();
            template.id = Convert.ToInt32(row["id"]);
            template.name = (string)row["name"];
            template.desc = (string)row["desc"];
            places.RegisterTemplate(template);
        }

        // link up the sectors that can exist on each domain template
        foreach (DataRow row in PullDataFromView("vwPlacesDomainsSectors").Rows)
        {
            // find the domain that it's linked to
            int domainId = Convert.ToInt32(row["domain_id"]);
            DomainTemplate domain;
            // Domains or sectors that are not registered are skipped in the same way.
            if (!places.DomainIDLookup.TryGetValue(domainId, out domain))
            {
                continue;
            }
            int sectorId = Convert.ToInt32(row["sector_id"]);
            SectorTemplate sector;
            if (!places.SectorIDLookup.TryGetValue(sectorId, out sector))
            {
                continue;
            }
            domain.RegisterSectorRule(sector, Convert.ToInt32(row["weight"]));
        }
    }

    
    // location template methods

    /// <summary>
    /// generate partition build orders for a specific location
    /// </summary>
    public HashSet<PartitionTemplate> GetConnectionTemplates(int location_id)
    {
        HashSet<PartitionTemplate> partitions = new HashSet<PartitionTemplate>();
        // DatabaseManager hands out one shared Core connection, which the worker leaves open; it
        // is opened here only if it was closed, and never disposed, as other callers reuse it.
        SQLiteConnection con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Core);
        if (con.State == ConnectionState.Closed)
        {
            con.Open();
        }
        using (SQLiteCommand cmd = con.CreateCommand())
        {
            List<string> packageParams = new List<string>();
            // Each active package gets its own parameter, @package_0, @package_1 and so on, so
            // the ids stay out of the SQL text.
            foreach (int packageId in activePackages)
            {
                string paramName = "@package_" + packageParams.Count;
                packageParams.Add(paramName);
                cmd.Parameters.AddWithValue(paramName, packageId);
            }
            // With no active packages the clause becomes IN (), which SQLite accepts and which
            // matches no rows.
            cmd.CommandText = "select * from vwTemplateLocationPartitionsConnections WHERE location_id = @location_id AND (partition_package_id IN (" + string.Join(",", packageParams.ToArray()) + "))";
            // Passed without the @ prefix; System.Data.SQLite matches it to @location_id.
            cmd.Parameters.AddWithValue("location_id", location_id);
            using (DataTable result = new DataTable())
            {
                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(result);
                    foreach (DataRow row in result.Rows)
                    {
                        // The rows are fresh PartitionTemplate objects rather than the ones
                        // registered in places. Unless PartitionTemplate overrides equality,
                        // repeated rows are not merged.
                        partitions.Add(GetPartitionTemplate(row));
                    }
                }
            }
        }
        return partitions;
    }

    /// <summary>
    /// Builds a detached template from a joined row using the partition_ and layout_ column names;
    /// important defaults to false.
    /// </summary>
    PartitionTemplate GetPartitionTemplate(DataRow partitionData, bool important=false)
    {
        return new PartitionTemplate()
        {
            id = Convert.ToInt32(partitionData["partition_id"]),
            name = (string)partitionData["partition_name"],
            desc = (string)partitionData["partition_desc"],
            important = important,
            layoutId = Convert.ToInt32(partitionData["layout_id"]),
            layoutName = (string)partitionData["layout_name"],
            width = Convert.ToInt32(partitionData["partition_width"]),
            height = Convert.ToInt32(partitionData["partition_height"])
        };
    }

}
