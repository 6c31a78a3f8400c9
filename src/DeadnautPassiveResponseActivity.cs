using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Randomly triggers speech patterns - this activity is assigned on the first activity lane so will not interfere with other dynamic activities
/// </summary>
public class DeadnautPassiveResponseActivity : Activity<AgentGameEntity> {
   
    public DeadnautPassiveResponseActivity()
    {
         
    }

    /// <summary>
    /// Shared across all instances so simultaneous starts draw distinct offsets.
    /// </summary>
    private static List<float> startTimeBag = new List<float>(5);

    #region - initialise - 

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        // A small jitter of 0.05 seconds keeps heartbeats from drifting back into step.
        delay = 0.5f + Random.Range(-0.05f, 0.05f); //activity will repeat every heartbeat
        startDelay = Random.Range(0f, 0.5f); //start at a random offset

        //when the game starts, a bunch of activities will start immediately at the same time
        //grab a random number between 0 and 0.5 and remove it from a pre-built list of sufficient values
        if (startTimeBag.Count == 0)
        {
            startTimeBag = new List<float>(5);

            for(int x = 0; x < 5; x++)
            {
                startTimeBag.Add(x * 0.1f);
            }
        } else if (startTimeBag.Count > 0)
        {            
            // Both bounds are passed as indices, taking the bag's last index as the top value.
            int randomIndex = NumericUtilities.Random(0, startTimeBag.Count - 1);
            startDelay = startTimeBag[randomIndex];
            startTimeBag.RemoveAt(randomIndex);
        }
    }

    #endregion

    #region - update -

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget) || activityTarget.IsDead)
        {
            return true;
        }
                
        // This cast yields null for a non-Deadnaut target, so the activity is only for Deadnaut
        // agents.
        DeadnautAgentGameEntity agent = activityTarget as DeadnautAgentGameEntity;

        //lose sanity from proximity to light etc
        agent.HeartBeat();

        return false;
    }

    #endregion

}
