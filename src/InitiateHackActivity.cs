/*
 * Starts map hacking from an artifact once the agent, after any movement, stands on an accessible
 * cell around the artifact's cell. It ends after one such check, whether the hack started or not,
 * and also ends if the agent is gone or dead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InitiateHackActivity : Activity<AgentGameEntity>
{
    private ArtifactGameEntity artifactToHack;

    public InitiateHackActivity(ArtifactGameEntity hackableArtifact)
    {
        artifactToHack = hackableArtifact;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if(list.IsPerformingActivity<MoveActivity>())
        {
            return false;
        }

        // Checked only after movement stops, so a pending move keeps the activity open even for a
        // dead agent.
        if(MonoBehaviourBase.IsNullOrDestroyed(activityTarget) || activityTarget.IsDead)
        {
            return true;
        }

        Point modelPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(artifactToHack.transform.position);
        IEnumerable<Point> surroundingPoints = LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(modelPosition, true, false);

        if (surroundingPoints.Contains(activityTarget.ModelPosition))
        {
            SoundEmitter artifactEmitter = artifactToHack.GetComponent<SoundEmitter>();
            if (artifactEmitter != null && artifactEmitter.CanPlaySound("HackConsole"))
            {
                artifactEmitter.PlaySound("HackConsole", 0f, 1f);
            }

            // Camera target, source and hacking deadnaut are set before the state switch; the cast
            // requires the agent to be a DeadnautAgentGameEntity, otherwise it throws.
            MapHackingGameState.CentreCameraOnObjectPostActivation(artifactToHack.gameObject);
            MapHackingGameState.SetHackSource(artifactToHack);
            MapHackingGameState.SetHackingDeadnaut((DeadnautAgentGameEntity)activityTarget);
            GameStateManager.SetGameState<MapHackingGameState>(true, true);
        }

        return true;
    }
}
