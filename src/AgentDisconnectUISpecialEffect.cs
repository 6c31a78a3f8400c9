using UnityEngine;

/// <summary>
/// Draws a static or drag overlay over an agent's box while the agent cannot take orders or is
/// being dragged. Creates and destroys its own material instances.
/// </summary>
public class AgentDisconnectUISpecialEffect : Activity<UserInterfaceObject>
{
    private Material signalDisconnectMaterial;
    private Material dragMaterial;
    private static Mesh signalDisconnectMesh;

    private bool disconnected;
    private float flashTimer;
    private float randomAlphaTarget = 0.5f;

    public AgentDisconnectUISpecialEffect()
    {
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0;
        startDelay = 0;
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, 
        UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        signalDisconnectMaterial = SpecialEffectsManager.GetMaterial("DisconnectMaterial", true);
        signalDisconnectMaterial.renderQueue = (int)UserInterfaceObject.RenderQueues.Transparent;

        dragMaterial = SpecialEffectsManager.GetMaterial("DragMaterial", true);
        dragMaterial.renderQueue = (int)UserInterfaceObject.RenderQueues.Transparent;

        if (signalDisconnectMesh == null)
        {
            Mesh baseline = SpecialEffectsManager.GetQuadMesh();
            ScalableMesh scalable = new ScalableMesh(baseline, false);
            scalable.Scale(0.25f);
            signalDisconnectMesh = scalable.Mesh;
        }
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, 
        UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        if (activityTarget == null)
        {
            // Returning true ends the effect, which runs OnEnd and destroys both materials.
            return true;
        }

        DeadnautAgentUserInterfaceObject deadnautCrewMemberSelectionBox = activityTarget as DeadnautAgentUserInterfaceObject;
        if (deadnautCrewMemberSelectionBox == null)
        {
            return true;
        }

        if (deadnautCrewMemberSelectionBox.Entity.IsDead)
        {
            return true;
        }

        Material signalDisconnect = signalDisconnectMaterial;
        if (deadnautCrewMemberSelectionBox.Entity.Activities != null && 
            deadnautCrewMemberSelectionBox.Entity.Activities.IsPerformingActivity<TargetOfDragActivity>())
        {
            // Being dragged takes priority over disconnection and skips the disconnect state
            // update.
            signalDisconnect = dragMaterial;
        }
        else
        {
            bool canReceiveOrders = GlitchManager.CanDeadnautReceiveOrders(deadnautCrewMemberSelectionBox.Entity);
            if (disconnected && canReceiveOrders)
            {
                disconnected = false;
            }
            else if (!disconnected && !canReceiveOrders)
            {
                disconnected = true;

                // Added only on the connected-to-disconnected transition. UniqueDontOverwrite
                // keeps an existing cooldown running.
                deadnautCrewMemberSelectionBox.Entity.Activities.Add(new IgnoreOrderCooldownActivity(5f, 3f), 1,
                    ActivityList<AgentGameEntity>.AddActivityRules.UniqueDontOverwrite, -1);
            }

            if (!disconnected)
            {
                return false;
            }
        }

        float alpha = activityTarget.MaterialBlockAlpha;
        Color displayStartColour = Color.white;
        Color displayFinishColour = UserInterfaceManager.Colours.Red;
        float displayLerp = 0;
        if (this.flashTimer > 0)
        {
            // Note: Flash effects use _Colour on disconnect materials to colour the static
            //       as red - do not use other effects that modify colour like RollerAcceptOrderUISpecialEffect on agents
            //       unless you change the mechanism to a %aplha display
            if (this.flashTimer >= 0.5f)
            {
                // flashTimer falls from 1 to 0 at 1.5 per second. The red weight rises 0→1 while
                // the timer goes 1→0.5, then falls back to 0, so the flash peaks at 0.5.
                displayLerp = Mathf.Lerp(0, 1, (1 - this.flashTimer) / 0.5f);
            }
            else if (this.flashTimer < 0.5f)
            {
                displayLerp = Mathf.Lerp(0, 1, this.flashTimer / 0.5f);
            }
            this.flashTimer = Mathf.Max(0, this.flashTimer - 1.5f * deltaTime);
        }

        signalDisconnect.SetFloat("_Alpha", alpha + 0.5f);
        signalDisconnect.SetColor("_Color", Color.Lerp(displayStartColour, displayFinishColour, displayLerp));

        Vector3 uiObjectPosition = CameraManager.Camera.WorldToScreenPoint(activityTarget.transform.position);
        // Converts the agent's screen position into UI camera space so the overlay follows the
        // agent, then puts it on the UI anchor plane.
        Vector3 offscreenMatchedPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(uiObjectPosition);
        offscreenMatchedPosition.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;

        Graphics.DrawMesh(signalDisconnectMesh, offscreenMatchedPosition, Quaternion.identity,
            signalDisconnect, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera);

        return false;
    }

    public void FlashDisconnectIcon()
    {
        UserInterfaceManager.PlayAudioDownSoundEffect();
        // Has no visible effect unless the overlay is being drawn, that is while disconnected or
        // dragged.
        flashTimer = 1.0f;
    }

    public override void OnEnd(ActivityList<UserInterfaceObject> list, 
        UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        this.OnRemove(list, activityTarget);
    }

    public override void OnRemove(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget)
    {
        if (signalDisconnectMaterial != null)
        {
            Object.Destroy(signalDisconnectMaterial);
        }
        if (dragMaterial != null)
        {
            Object.Destroy(dragMaterial);
        }
    }
}
