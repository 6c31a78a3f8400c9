/*
 * Registers named getters that feed a ship display with the current location, sector, mission and
 * navigation state. InitialiseDataDelegates builds two local helpers, model and family, that the
 * location getters share. Most location getters first check LocationGameEntity.IsLocationLoaded
 * and return an empty string or 0 rather than touch a missing model. Sector data comes from a
 * model captured once when InitialiseDataDelegates runs, while mission and knowledge data are read
 * again on every call and indexed by the campaign's CurrentMissionIndex. Navigation text and
 * button labels are picked from TransitionManager flags, and the first matching branch wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MFDDataDelegate : DataDelegate
{
    public MFDDataDelegate()
        : base()
    {
    }

    public override void InitialiseDataDelegates()
    {
        // Returns null when no location is loaded; the getters below repeat the IsLocationLoaded
        // check before calling it, so they never dereference that null.
        Func<LocationGameModel> model = () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return null;

            return LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        };

        // Takes the first family of the location's template; LINQ First throws on an empty
        // sequence, so a loaded location's template needs at least one family.
        Func<LocationFamily> family = () =>
        {
            LocationGameModel model2 = model();
            if (model2 != null)
                return model2.template.families.First();
            
            return null;
        };

        CreateDataDelegate<string>("locationName", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return string.Empty;

            // Prefixes the model name with "The ", so a model named Aurora gives "The Aurora".
            return ("The " + model().Name);
        });
        CreateDataDelegate<string>("shipType", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return string.Empty;

            return model().template.name;
        });
        CreateDataDelegate<string>("shipClass", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return string.Empty;

            return family().name;
        });
        CreateDataDelegate<string>("structuralIntegrity", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return string.Empty;

            // Shows the raw integrity with a percent sign, so 75 becomes "75%"; the numeric entry
            // below divides the same value by 100 to give 0.75.
            return ((model().AverageStructuralIntegrity) + "%");
        });
        CreateDataDelegate<float>("structuralIntegrityNumber", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return 0.0f;

            return (((float)model().AverageStructuralIntegrity) / 100.0f);
        });
        CreateDataDelegate<string>("roomCount", () =>
        {
            // Unlike its neighbours this entry has no IsLocationLoaded check, because GetShipRooms
            // reads mission knowledge rather than the location model.
            return GetShipRooms();
        });                    
        CreateDataDelegate<float>("sentinelDefense", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return 0.0f;

            // The security and power factors are treated as percentages, so dividing by 100 turns
            // 40 into 0.4 for a 0 to 1 gauge; each key used must exist in the dictionary.
            return (((float)model().SecurityFactors[PlacesTemplateManager.SecurityFactors.SENTINEL_POWER]) / 100.0f);
        });
        CreateDataDelegate<float>("watcherDefense", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return 0.0f;

            return (((float)model().SecurityFactors[PlacesTemplateManager.SecurityFactors.WATCHER_POWER]) / 100.0f);
        });
        CreateDataDelegate<float>("signalsDefense", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return 0.0f;

            return (((float)model().SecurityFactors[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP]) / 100.0f);
        });
        CreateDataDelegate<float>("doorsDefense", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return 0.0f;

            return (((float)model().SecurityFactors[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS]) / 100.0f);
        });
        CreateDataDelegate<float>("lightsPower", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return 0.0f;

            return (((float)model().PowerFactors[PlacesTemplateManager.PowerFactors.LIGHTS]) / 100.0f);
        });
        CreateDataDelegate<float>("securityPower", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return 0.0f;

            return (((float)model().PowerFactors[PlacesTemplateManager.PowerFactors.SECURITY]) / 100.0f);
        });
        CreateDataDelegate<float>("reservePower", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return 0.0f;

            return (((float)model().PowerFactors[PlacesTemplateManager.PowerFactors.RESERVE]) / 100.0f);
        });
        CreateDataDelegate<float>("atmospherePower", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return 0.0f;

            return (((float)model().PowerFactors[PlacesTemplateManager.PowerFactors.ATMOSPHERE]) / 100.0f);
        });


        // Sector Information
        //

        SectorGameModel sector = SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>();

        // sector was read once when InitialiseDataDelegates ran, so this entry and the navigation
        // text report that model, and CurrentSector must already be set at that point.
        CreateDataDelegate<string>("sectorName", () =>
        {
            return sector.Name;
        });

        // Available knowledge

        CreateDataDelegate<string>("knowledgeAvailable", () =>
        {
            int knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeAvailable;

            // The size tag shrinks the KN suffix, so 120 knowledge renders as "120
            // <size=0.6>KN</size>".
            return string.Format("{0} <size=0.6>KN</size>", knowledge);
        });

        // Mission name

        CreateDataDelegate<string>("missionName", () =>
        {
            // Mission knowledge is indexed by the campaign's CurrentMissionIndex, so that index
            // must lie within the list.
            return  DomainGameEntity.CurrentDomain.KnowledgeManager.GetMissionKnowledge()[DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex].MissionName;
        });


        // Navigation description

        CreateDataDelegate<string>("navMissionPosition", () =>
        {
            int waypoint = 0;
            // With no destination on the first mission there is no waypoint to show yet.
            if (!TransitionManager.HaveDestination && DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex == 0)
            {
                return "Destination: " + "Unavailable";
            }
            else if (TransitionManager.MissionCompleted && !TransitionManager.HaveDestination)
            {
                // After a completed mission with no new destination, the previous mission's
                // waypoint is shown, so index 3 gives waypoint 2.
                waypoint = Mathf.Max(0, DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex - 1);
            }
            else
            {
                waypoint = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex;
            }

            // && binds tighter than ||, so this reads as (course plotted and not yet arrived) or
            // in transit.
            if (TransitionManager.IsCoursePlotted && !TransitionManager.AtDestination || TransitionManager.InTransit)
            {
                return string.Format("Destination: {0}\n{1}", sector.Name, LibraryWorldControl.GetCoordinatesForWaypoint(waypoint));
            }
            else if (TransitionManager.AtDestination || (TransitionManager.MissionCompleted && !TransitionManager.HaveDestination || TransitionManager.DoingDeployment))
            {
                // Arrival, a completed mission with no new destination, or a deployment switch the
                // label from Destination to Location; any other state leaves the text empty.
                return string.Format("Location: {0}\n{1}", sector.Name, LibraryWorldControl.GetCoordinatesForWaypoint(waypoint));
            }

            return string.Empty;
        });

        // Time of arrival

        CreateDataDelegate<string>("navArrivalInSeconds", () =>
        {
            // The arrival time is only shown while travelling.
            if (!TransitionManager.InTransit)
                return string.Empty;

            float secondsUntilArrival = TransitionManager.SecondsUntilArrival;
            // A negative countdown means the arrival time is unknown.
            if (secondsUntilArrival < 0.0f)
                return "Time until arrival: " + "Unavailable";

            // The "#0" format rounds to whole seconds, so 12.6 gives "Time until arrival: 13s".
            return string.Format("Time until arrival: {0}s", secondsUntilArrival.ToString("#0"));
        });

        CreateDataDelegate<string>("navDeployButton", () =>
        {
            // The checks run in order, so extraction, or a deployment past stage 0, hides the
            // button before any other state is tested.
            if (TransitionManager.DoingExtraction || (TransitionManager.DoingDeployment && TransitionManager.DeploymentStage >= 1))
                return string.Empty;
            else if (TransitionManager.MissionCompleted && !TransitionManager.InTransit && !TransitionManager.IsCoursePlotted)
                return "Star Map";
            else if (!TransitionManager.InTransit && !TransitionManager.AtDestination && TransitionManager.IsCoursePlotted)
                return "Execute Jump";
            else if (!TransitionManager.InTransit && TransitionManager.AtDestination && !TransitionManager.PerformingScan && !TransitionManager.DoingDeployment && !TransitionManager.MissionCompleted)
                return "Breach Ship";
            else if(TransitionManager.InTransit || TransitionManager.PerformingScan || TransitionManager.DoingDeployment)
                return "Skip Ahead";

            return string.Empty;
        });

        CreateDataDelegate<string>("navEquipCrewButton", () =>
        {
            // The crew can only be equipped while neither an extraction nor a deployment is
            // running.
            if (TransitionManager.DoingExtraction)
                return string.Empty;
            else if(!TransitionManager.DoingDeployment)
                return "Equip Crew";
            else
                return string.Empty;
        });
        
        CreateDataDelegate<string>("navExtractButton", () =>
        {
            // IsLocationLoaded is tested first, so CurrentMission is only queried with a location
            // loaded; a met goal before extraction is allowed sends the crew to the escape hatch.
            if (LocationGameEntity.IsLocationLoaded && !MapGameState.CanDeadnautsBeExtracted && DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.GoalAchieved())
                return "Reach Escape Hatch";
            else if (!LocationGameEntity.IsLocationLoaded || !MapGameState.CanDeadnautsBeExtracted)
                return string.Empty;
            else
                return "Extract Deadnauts";
        });

        // Mission objectives

        CreateDataDelegate<string>("missionObjectives", () =>
        {
            if (!LocationGameEntity.IsLocationLoaded)
                return (string.Empty);

            LocationGameModel location = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();

            // Reads the objectives from the loaded location's campaign mission and trims
            // surrounding whitespace.
            return location.CampaignMission.Knowledge.Goals.Trim();
        });
    }

    /// <summary>
    /// Builds four uppercased titles from the sector and ship names and returns the entry chosen by
    /// NumericUtilities.Random.
    /// </summary>
    private string RandomMissionText(string sectorName, string shipName)
    {
        string[] text = new string[] {
                        "MISSION: DISTRESS CALL AT " + sectorName.ToUpper(),
                        "MYSTERY OF THE " + shipName.ToUpper(),
                        "TERROR AT " + sectorName.ToUpper(),
                        shipName.ToUpper() + "'S HORROR"};

        return (NumericUtilities.Random<string>(text));
    }

    private string GetShipRooms()
    {
        // Looks up the location knowledge for the current mission and returns its
        // DiscoveredPartitions text; CurrentMissionIndex must be a valid index into that list.
        KnowledgeManager knowledgeManager = DomainGameEntity.CurrentDomain.KnowledgeManager;


        // Partitions
        //

        List<LocationMirror> partitions = knowledgeManager.GetLocationKnowledge();
        LocationMirror partition = partitions[DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex];


        return partition.DiscoveredPartitions;
    }

}
