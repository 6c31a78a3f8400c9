/// <summary>
/// Artifact linked both ways with an enemy agent; the constructor sets each side's reference.
/// </summary>
public class EnemyStartMarker : ArtifactGameModel
{
    
    public EnemyStartMarker(EnemyAgentGameModel enemy) {
        AssociatedAgent = enemy;
        enemy.StartMarker = this;
    
    }
    public EnemyAgentGameModel AssociatedAgent { get; set; }
}
