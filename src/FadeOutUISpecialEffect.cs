/*
 * Fades an agent's UI object by lowering its "_Alpha" material property on each update. Once the
 * fade floor is reached it hides the renderer and finishes. OnStart stores the target as an agent
 * UI object, and OnUpdate relies on that. The activity is blocking.
 */
using UnityEngine;

public class FadeOutUISpecialEffect : Activity<UserInterfaceObject>
{
    private GameEntityUserInterfaceObject<AgentGameEntity> agentUI;

    private float alpha = 1f;
    private float minFadeAlpha = 0.25f;

    public FadeOutUISpecialEffect() : base()
    {
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        this.agentUI = activityTarget as GameEntityUserInterfaceObject<AgentGameEntity>;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = true;
        delay = 0f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // At 0.75 per second from 1 down to the 0.25 floor, the fade takes about one second. The
        // value written each frame is the one from before this frame's step.
        if (this.alpha > this.minFadeAlpha)
        {
            this.agentUI.ApplyPerMaterialProperty("_Alpha", this.alpha);
            this.alpha = Mathf.Clamp(this.alpha - (0.75f * deltaTime), this.minFadeAlpha, 1f);
        }

        // Exact comparison works because Clamp returns minFadeAlpha itself once a step would pass
        // it. Returning true ends the activity.
        if (this.alpha == this.minFadeAlpha)
        {
            this.agentUI.Renderer.enabled = false;
            return true;
        }

        return false;
    }
}
