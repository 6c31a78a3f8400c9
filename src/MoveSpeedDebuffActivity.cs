/// <summary>
/// Carries a speed multiplier that MoveActivity applies while this activity is performing; it does
/// not block, and its update finishes at once, held back by a startDelay of the given duration.
/// </summary>
public class MoveSpeedDebuffActivity : Activity<AgentGameEntity>
{
    public readonly float SpeedReduction = 1f;

    public MoveSpeedDebuffActivity(float duration, float speedModifier)
    {
        this.SpeedReduction = speedModifier;
        this.debuffDuration = duration;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = this.debuffDuration;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }

    private readonly float debuffDuration;
}
