/*
 * Gates read access to an alien agent's game model behind per-property knowledge. Each public
 * getter returns the model's value only once its own PropertyInfo is in knownProps, and otherwise
 * returns null, or -1 for Age. The constructor registers every readable public property of the
 * type in knowables, inherited ones included, passing them through Shuffle, and sets AgentName as
 * initialProp. Species also needs the species mirror to know its name. CrewLog builds text once,
 * from either the mission's ship log or the agent's discovered log entries, and caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Reflection;
using System.Text;

public class AlienAgentMirror : Mirror, IKnowledgeMirror {
    private AlienAgentGameModel referenceModel;

    /// <summary>
    /// Cached CrewLog text. It stays null until a build yields non-null text, so a build that gives
    /// null is tried again on the next read.
    /// </summary>
    private string _crewLog = null;

    public AlienAgentMirror(AlienAgentGameModel model, KnowledgeManager km) {
            // Each property is registered with the value 10, while AlienSpeciesMirror registers
            // its properties with 0.
            foreach (PropertyInfo prop in typeof(AlienAgentMirror).GetProperties().Where(p => p.CanRead).Shuffle()) {
            knowables.Add(prop, 10);
        }
        initialProp = typeof(AlienAgentMirror).GetProperty("AgentName");
            referenceModel = model;
            KnowledgeManager = km;
    }

    /// <summary>
    /// Needs two facts: this agent's Species property must be known, and the template's species
    /// mirror must return a SpeciesName. If the template's Knowledge is not an AlienSpeciesMirror,
    /// the cast throws.
    /// </summary>
    public AgentTemplate Species {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("Species")) &&
                    ((AlienSpeciesMirror)referenceModel.template.Knowledge).SpeciesName != null) {
                return referenceModel.template;
            }
            return null;
        }
    }

    public string CrewLog {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("CrewLog"))) {
                if (_crewLog == null) {
                    StringBuilder sb = new StringBuilder();
                    // A rank that reports to itself marks the captain, whose log is the mission's
                    // ShipLog. That can be null while ShipLog is unknown, which leaves the cache
                    // empty so a later read tries again.
                    if (referenceModel.Rank.reportsTo == referenceModel.Rank) { // is a captain
                        _crewLog = referenceModel.AssignedTo.CampaignMission.Knowledge.ShipLog;
                    } else if (referenceModel.CrewLog != null) {
                        // Each discovered entry is written as its timestamp in brackets, then its
                        // text, then a blank line. An agent with no discovered entries gets an
                        // empty string, and that empty string is cached.
                        foreach (KeyValuePair<DateTime, string> log in referenceModel.CrewLog.GetDiscoveredLog) {
                            sb.AppendFormat("[{0}] {1}\n\n", log.Key.ToString("yyyy.MM.dd HH:mm"), log.Value);
                        }
                        _crewLog = sb.ToString();
                    }
                }
                // After the first successful build the same text is returned, so entries
                // discovered later are not added to it.
                return _crewLog;
            } else {
                return null;
            }
        }
    }

    public string AgentName {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("AgentName"))) {
                return referenceModel.SecondNameAndRank;
            }
            return null;
        }
    }

    public string Gender {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("Gender"))) {
                return referenceModel.gender.ToString();
            }
            return null;
        }
    }

    public Dictionary<AgentGameModel, int> Relationships {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("Relationships"))) {
                return referenceModel.Relationships;
            }
            return null;
        }
    }

    public int Age {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("Age"))) {
                return referenceModel.age;
            }
            // -1 marks an unknown age, because an int cannot be null.
            return -1;
        }
    }

    public string Branch {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("Branch"))) {
                return referenceModel.Branch.name;
            }
            return null;
        }
    }

    public AlienAgentGameModel ReportsTo {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("ReportsTo"))) {
                return referenceModel.ReportingTo;
            }
            return null;
        }
    }

    public LocationGameModel AssignedTo {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("AssignedTo"))) {
                return referenceModel.AssignedTo;
            }
            return null;
        }
    }

    public HashSet<ArtifactGameModel> Inventory {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("Inventory"))) {
                return referenceModel.inventory;
            }
            return null;
        }
    }

    public string HowDied {
        get {
            if (knownProps.Contains(typeof(AlienAgentMirror).GetProperty("HowDied"))) {
                return referenceModel.HowDied;
            }
            return null;
        }
    }
    
    /// <summary>
    /// Returns null until AgentName is known.
    /// </summary>
    public override string ToString() {
        return AgentName;
    }
}
