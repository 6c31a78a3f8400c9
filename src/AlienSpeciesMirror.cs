/*
 * Exposes an AgentTemplate's name and description only after each has been marked known, and
 * returns null before that. The constructor registers every readable public property with the
 * value 0.
 */
using System;
using System.Linq;
using System.Reflection;

public class AlienSpeciesMirror : Mirror, IKnowledgeMirror {
    private AgentTemplate referenceModel;
    private string _cultureDescription = null;

    public AlienSpeciesMirror(AgentTemplate model, KnowledgeManager km) {
        foreach(PropertyInfo prop in typeof(AlienSpeciesMirror).GetProperties().Where(p => p.CanRead).Shuffle()) {
            knowables.Add(prop, 0);
        }
        referenceModel = model;
        KnowledgeManager = km;
    }

    public string SpeciesName {
        get {
            if (knownProps.Contains(typeof(AlienSpeciesMirror).GetProperty("SpeciesName"))) {
                return referenceModel.name;
            }
            return null;
        }
    }

    public string CultureDescription {
        get {
            if (knownProps.Contains(typeof(AlienSpeciesMirror).GetProperty("CultureDescription"))) {
                // The description is read from the template on the first known access and reused
                // after that. A null desc is read again on the next call.
                if (_cultureDescription == null) {
                    _cultureDescription = referenceModel.desc;
                }
                return _cultureDescription;
            }
            return null;
        }
    }
}
