/*
 * Pulses an agent's UI object by cycling its "_Alpha" between a minimum and 1. At each low point
 * it writes new random "_RandomX" and "_RandomY" offsets. OnStart stores the agent UI, its entity
 * and its renderer. Updates do nothing while game time is paused, while stopped, or while the
 * renderer is disabled. Alpha is held at 1 while an enemy agent is visible to
 * DeadnautAgentGameEntity. The activity never finishes by itself, and other code can read its
 * state with GetPulseValues or reset it.
 */
using UnityEngine;

public class PulseUISpecialEffect : Activity<UserInterfaceObject>
{
    private GameEntityUserInterfaceObject<AgentGameEntity> agentUI;
    private AgentGameEntity agentEntity;

    private Vector2 randomValues;
    private float step;

    private Renderer cachedRenderer;
    private bool stopped;

    private float pulseAlpha = 1f;
    private float pulseAlphaStep = 1.25f;
    private float minPulseAlpha = 0.05f;
    private float maxPulseAlpha = 1.0f;

    /// <summary>
    /// Scales the random offsets; a value of 1 gives offsets of ±1.
    /// </summary>
    private float randomModifier = 1.0f;

    public PulseUISpecialEffect(float minAlpha = 0.05f) : base()
    {
        this.minPulseAlpha = minAlpha;
    }

    public void SetRandomModifier(float modifier)
    {
        this.randomModifier = modifier;
    }

    /// <summary>
    /// Does nothing before OnStart has set agentUI. Step keeps its direction, so a falling pulse
    /// falls again from 1.
    /// </summary>
    public void ResetPulse()
    {
        if (this.agentUI == null)
        {
            return;
        }

        this.pulseAlpha = this.maxPulseAlpha;
        this.agentUI.ApplyPerMaterialProperty("_Alpha", this.pulseAlpha);
    }

    /// <summary>
    /// Leaves the material at full alpha, then freezes updates until Start is called.
    /// </summary>
    public void Stop()
    {
        this.ResetPulse();
        this.stopped = true;
    }

    /// <summary>
    /// Resumes from the current alpha and direction.
    /// </summary>
    public void Start()
    {
        this.stopped = false;
    }

    public void GetPulseValues(out float alpha, out Vector2 random)
    {
        alpha = this.pulseAlpha;
        random = this.randomValues;
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        this.agentUI = activityTarget as GameEntityUserInterfaceObject<AgentGameEntity>;
        this.agentEntity = this.agentUI.Entity;
        this.cachedRenderer = this.agentUI.Renderer;
        // The first movement is upward, at 1.25 per second.
        this.step = this.pulseAlphaStep;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        if (TimeManager.IsTimePaused)
        {
            return false;
        }
        
        if (this.stopped)
        {
            return false;
        }

        if (!this.cachedRenderer.enabled)
        {
            return false;
        }

        bool canSeeAgent;
        // Only enemy agents can be held at full alpha; for any other agent canSeeAgent is false.
        if (this.agentEntity is EnemyAgentGameEntity)
        {
            canSeeAgent = this.agentEntity.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.Visible;
        }
        else
        {
            canSeeAgent = false;
        }

        if (canSeeAgent)
        {
            // Both the field and the material are set to full alpha while the enemy is visible.
            this.pulseAlpha = 1f;
            this.agentUI.ApplyPerMaterialProperty("_Alpha", this.pulseAlpha);
            return false;
        }

        // The step is applied before the turn check, so alpha clamps exactly to the bound that
        // triggers the turn.
        this.pulseAlpha = Mathf.Clamp(this.pulseAlpha + (this.step * deltaTime), this.minPulseAlpha, this.maxPulseAlpha);
        this.agentUI.BeginMaterialPropertyQueue();

        // Turns only when a bound is reached while moving toward it, so a clamped value does not
        // flip direction twice.
        if (this.pulseAlpha <= this.minPulseAlpha && this.step < 0f || this.pulseAlpha >= this.maxPulseAlpha && this.step > 0f)
        {
            if (this.pulseAlpha <= this.minPulseAlpha)
            {
                this.randomValues.x = Random.Range(-1f, 1f) * this.randomModifier;
                this.randomValues.y = Random.Range(-1f, 1f) * this.randomModifier;
                this.agentUI.ApplyPerMaterialProperty("_RandomX", this.randomValues.x);
                this.agentUI.ApplyPerMaterialProperty("_RandomY", this.randomValues.y);
                // The rise is 7.5 times the fall: 9.375 per second against 1.25. Going from 0.05
                // up to 1 takes about 0.1 seconds, and falling back takes about 0.76 seconds.
                this.step = this.pulseAlphaStep * 7.5f;
            }
            else
            {
                this.step = -this.pulseAlphaStep;
            }
        }

        this.agentUI.ApplyPerMaterialProperty("_Alpha", this.pulseAlpha);
        this.agentUI.EndMaterialPropertyQueue();

        return false;
    }
}
