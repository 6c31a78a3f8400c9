using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

/// <summary>   A mission mirror. </summary>
public class MissionMirror : Mirror, IKnowledgeMirror
{
    /// <summary>   The reference mission. </summary>
    private Mission referenceMission;

    // Note: where the methods that return "constructed" data cannot begin with a lowercase letter,
    // a class-level field with a leading underscore is used to "cache" or store the constructed value

    /// <summary>   Name of the mission. </summary>
    private string _missionName;

    /// <summary>   The briefing text. </summary>
    public string _briefing;

    /// <summary>   The mission goals. </summary>
    private string _goalReport;

    /// <summary>   The ship log. </summary>
    private string _shipLog;

    /// <summary>   Initializes a new instance of the MissionMirror class. </summary>
    /// <param name="mission">  The mission. </param>
    public MissionMirror(Mission mission, KnowledgeManager km)
    {
        // Every readable property, including Created, starts as a zero-point knowable apart from
        // ShipLog.
        foreach (var prop in typeof(MissionMirror).GetProperties().Where(p => p.CanRead).Shuffle())
        {
            // hack ... value for knowables >1000 just forces shipsLog to be last priority to reveal
            if (prop.Name == "ShipLog")
                knowables.Add(prop, 1000);
            else
                knowables.Add(prop, 0);
        }

        referenceMission = mission;
        // Level is known from the start, so it is never revealed or scored by SetKnown and Level
        // never returns -1 unless forgotten.
        this.knownProps.Add(typeof(MissionMirror).GetProperty("Level"));  // level is always known
        this.KnowledgeManager = km;
    }

    /// <summary>   Gets the name of the mission. e.g., "Nexus Recon". </summary>
    public string MissionName
    {
        get
        {
            if (knownProps.Contains(typeof(MissionMirror).GetProperty("MissionName")))
            {
                // The title is built once on first known read and kept even if the property is
                // later forgotten and relearned.
                if (_missionName == null)
                    _missionName = Mission.DNMissionTitle[referenceMission.GetPrimaryMissionTitle()].Replace("%ship_name%", referenceMission.Location.Name);

                return _missionName;
            }
            return null;
        }
    }

    /// <summary>   Gets the discover date of the mission in local datetime format. </summary>
    public DateTime? DeadnautDiscoverDate { get { return (knownProps.Contains(typeof(MissionMirror).GetProperty("DeadnautDiscoverDate"))) ? (DateTime?)referenceMission.DeadnautDiscoveryDate : null; } }

    /// <summary>   Gets the mission briefing message. The mission's story and objectives are described. </summary>
    public string Briefing
    {
        get
        {
            if (knownProps.Contains(typeof(MissionMirror).GetProperty("Briefing")))
            {
                // The briefing is cached after the first known read and never rebuilt.
                if (_briefing == null)
                    _briefing = referenceMission.MissionBriefing();

                return _briefing;
            }
            return null;
        }
    }

    /// <summary>   Gets the goal status. Bulleted list of formatted goals and their success status. </summary>
    public string Goals
    {
        get
        {
            if (knownProps.Contains(typeof(MissionMirror).GetProperty("Goals")))
            {
                // The goal report is rebuilt on every read so that completion status stays
                // current; it is not cached.
                this._goalReport = string.Empty;

                if (referenceMission.EnterRooms.Any())
                {
                    // Room names are joined by the JoinAsString helper before the status tag is
                    // appended.
                    _goalReport += Mission.GoalDescription[MissionGoalTypes.ENTER_ROOMS] + " " + referenceMission.EnterRooms.Select(r => r.FullName).JoinAsString(",", "and", true, true) + " ";
                    // This branch and the portal branch add a leading space to the incomplete tag,
                    // so that text differs from the other goals.
                    _goalReport += (referenceMission.RequiredRoomsEntered()) ? "[COMPLETE]" : " [INCOMPLETE]";
                    _goalReport += "\n";
                }

                if (referenceMission.KillAllPortals)
                {
                    _goalReport += Mission.GoalDescription[MissionGoalTypes.KILL_ALL_PORTALS] + " ";
                    _goalReport += (referenceMission.PortalsDestroyed()) ? "[COMPLETE]" : " [INCOMPLETE]";
                    _goalReport += "\n";
                }

                if (referenceMission.KillAllArtifacts)
                {
                    _goalReport += Mission.GoalDescription[MissionGoalTypes.KILL_ALL_ARTIFACTS] + " ";
                    _goalReport += (referenceMission.ArtifactsDestroyed()) ? "[COMPLETE]" : "[INCOMPLETE]";
                    _goalReport += "\n";
                }

                if (referenceMission.InvestigateAllClues)
                {
                    _goalReport += Mission.GoalDescription[MissionGoalTypes.INVESTIGATE_ALL] + " ";
                    _goalReport += (referenceMission.AllCluesDiscovered()) ? "[COMPLETE]" : "[INCOMPLETE]";
                    _goalReport += "\n";
                }

                if (referenceMission.KillAllThreats)
                {
                    _goalReport += Mission.GoalDescription[MissionGoalTypes.KILL_THREATS] + " ";
                    _goalReport += (referenceMission.AllEnemiesKilled()) ? "[COMPLETE]" : "[INCOMPLETE]";
                    _goalReport += "\n";
                }

                if (referenceMission.KillSpecificEnemy.Any())
                {
                    _goalReport += Mission.GoalDescription[MissionGoalTypes.KILL_SPECIFIC] + " " + referenceMission.KillSpecificEnemy.Select(t => t.template.name).JoinAsString(",", "and", true, true) + " ";
                    _goalReport += (referenceMission.SpecificEnemiesKilled()) ? "[COMPLETE]" : "[INCOMPLETE]";
                    _goalReport += "\n";
                }

                // The knowledge target only appears when it has a value.
                if (referenceMission.KnowledgeTarget.HasValue)
                {
                    _goalReport += Mission.GoalDescription[MissionGoalTypes.ACCUMULATE_KNOWLEDGE] + " " + referenceMission.KnowledgeTarget + " ";
                    _goalReport += (referenceMission.KnowledgeAchieved()) ? "[COMPLETE]" : "[INCOMPLETE]";
                    _goalReport += "\n";
                }

                if (referenceMission.RecoverShipLog)
                {
                    _goalReport += Mission.GoalDescription[MissionGoalTypes.RECOVER_LOG] + " ";
                    _goalReport += (referenceMission.ShipLogRecovered()) ? "[COMPLETE]" : "[INCOMPLETE]";
                    _goalReport += "\n";
                }

                if (referenceMission.Purify)
                {
                    _goalReport += Mission.GoalDescription[MissionGoalTypes.PURIFY] + " ";
                    _goalReport += (referenceMission.IsPurified()) ? "[COMPLETE]" : "[INCOMPLETE]";
                    _goalReport += "\n";
                }

                return this._goalReport;
            }

            return null;
        }
    }

    /// <summary>   Gets the level of the mission. </summary>
    public int Level
    {
        get
        {
            // Returns -1 rather than null because the value type cannot be null.
            if (knownProps.Contains(typeof(MissionMirror).GetProperty("Level")))
                return referenceMission.Level;
            else
                return -1;
        }
    }

    /// <summary>   Gets the conversation transcript. Contains important Madoc backstory, and can give locations to places to explore. </summary>
    public List<string> Transcript
    {
        get
        {
            // Returns the mission's own list, so callers can change the mission transcript through
            // it.
            if (knownProps.Contains(typeof(MissionMirror).GetProperty("Transcript")))
                return referenceMission.Transcript;
            else
                return null;
        }
    }

    /// <summary>   Gets the Ship log containing story information. Low priority for knowledge reveal, and typically contains more of the mission story. </summary>
    public string ShipLog
    {
        get
        {
            if (knownProps.Contains(typeof(MissionMirror).GetProperty("ShipLog")))
            {
                // The log is joined once; later additions to the mission log do not appear.
                if (_shipLog == null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string entry in referenceMission.ShipLog)
                        sb.AppendFormat(entry);

                    _shipLog = sb.ToString();
                }
                return _shipLog;
            }
            return null;
        }
    }
}
