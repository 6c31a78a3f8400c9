using UnityEngine;

public class AgentHealthUIEffect : Activity<UserInterfaceObject>
{
    private float velocity = 0f;
    private float target = -1f;
    private float health = -1f;
    private float checkLifeSupportModTimer = 0;
    
    public AgentHealthUIEffect()
    {
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0;
        startDelay = 0;
    }

	public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		AgentGameEntity entity = activityTarget.GetComponent<AgentGameEntity>();

 		// Assumes the target has an AgentGameEntity. A missing component throws every frame.
 		target = entity.HealthAsPercentage;

		// On the first update the bar snaps to the current health instead of easing in from -1.
		if (health < 0)
		{
			health = target;
		}

		health = Mathf.SmoothDamp(health, target, ref velocity, 0.1f);

		// Snaps once within 0.5% so SmoothDamp stops setting a new value on every frame.
		if (Mathf.Abs(health - target) <= 0.005f)
		{
			health = target;
		}
		
		activityTarget.ApplyPerMaterialProperty("_Health", health);

        EnemyAgentGameEntity enemy = entity as EnemyAgentGameEntity;
        if (time > checkLifeSupportModTimer && !MonoBehaviourBase.IsNullOrDestroyed(enemy))
        {
            // NOTE: 0.5f is max for EnemyDamageModifierForLifeSupport, and we need a 0-1 range
            // so we hard code it at the moment.
            float barrierAmount = Mathf.Lerp(1.0f, 0.0f, 
                Mathf.Max(0, enemy.GetDamageModifierFromLifeSupport() - 1.0f) / 0.5f);

            activityTarget.ApplyPerMaterialProperty("_Barrier", barrierAmount);

            // Throttles the life-support check to once every 0.2 seconds.
            checkLifeSupportModTimer = time + 0.2f;
        }

		return false;
	}
}
