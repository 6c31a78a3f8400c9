/*
 * Shows alien agents with a pulsing highlight that runs only while deadnauts can see them, and
 * switches to a fixed faint look once the entity is investigated. The pulse starts at start-up on
 * a per-object material copy and is then driven by a coroutine that checks every 0.2 seconds.
 */
using UnityEngine;
using System.Collections;

	public class AlienAgentUserInterfaceObject : AgentUserInterfaceObject<AlienAgentGameEntity>
	{
        private PulseUISpecialEffect pulseEffect;

        protected override void OnAgentUserInterfaceObjectStart()
        {
            // The shared material is copied first, so per-object effects do not change every other
            // renderer that uses it.
            Renderer.material = Instantiate(Renderer.sharedMaterial);
            pulseEffect = new PulseUISpecialEffect(0.05f);
            PlayUISpecialEffect(pulseEffect);

            Entity.StartEntityLifetimeCoroutine(CheckVisibility());
        }

        private IEnumerator CheckVisibility()
        {
            WaitForSeconds wfs = new WaitForSeconds(0.2f);
            while(true)
            {
                // Investigation is final: the pulse is removed, alpha is fixed at 0.4 and the loop
                // ends.
                if(Entity.Investigated)
                {
                    StopUISpecialEffect<PulseUISpecialEffect>();
                    ApplyPerMaterialProperty("_Alpha", 0.4f);
                    break;
                }
                else
                {
                    if(Entity.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible)
                    {
                        pulseEffect.Stop();
                    }
                    else
                    {
                        pulseEffect.Start();
                    }
                }

                yield return(wfs);
            }
            
        }

        protected override void OnUserInterfaceDrawGizmos ()
        {
            Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
            Gizmos.DrawCube(transform.position, new Vector3(0.1f, 0.1f, 0.1f));
        }
    }
