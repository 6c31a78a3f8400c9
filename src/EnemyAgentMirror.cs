/*
 * Wraps an enemy agent model for a knowledge manager, registering the mirror's readable public
 * properties as knowables before storing both.
 */
using System.Reflection;
using System.Linq;

public class EnemyAgentMirror : Mirror, IKnowledgeMirror
{
    private EnemyAgentGameModel referenceModel;

    public EnemyAgentMirror(EnemyAgentGameModel model, KnowledgeManager km)
    {
        // Inherited public properties count too; each starts with value 0.
        foreach (var p in typeof(EnemyAgentMirror).GetProperties().Where(p => p.CanRead == true).Shuffle())
        {
            knowables.Add(p, 0);
        }

        referenceModel = model;
        this.KnowledgeManager = km;
    }
}
