/*
 * Shows an agent game entity in the user interface: it turns the critical-effect particle systems
 * on and off, draws a flat selection ring under the agent while it is selected, and flashes the
 * agent on request. The sealed start, update, late-update and mouse-down overrides do their shared
 * work first and then call the virtual OnAgent hooks, so subclasses add behaviour only through
 * those hooks. Start loads the selection material and quad once per closed type T. For enemy
 * subclasses, it also starts a coroutine that shows or hides the particle objects every 0.2
 * seconds, depending on whether deadnauts can see the agent. The string and integer properties
 * pass values straight through from the typed Entity.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

	/// <summary>
	/// T narrows the base's AgentGameEntity, so Entity and the properties below are typed for the
	/// concrete agent class.
	/// </summary>
	public class AgentUserInterfaceObject<T> : GameEntityUserInterfaceObject<AgentGameEntity> where T : AgentGameEntity
	{
        /// <summary>
        /// Each of the four particle systems is optional; every use checks it for null, so a prefab
        /// may leave any of them unassigned.
        /// </summary>
        [SerializeField]
        private ParticleSystem coldParticleEffect;

        [SerializeField]
        private ParticleSystem flameParticleEffect;

        [SerializeField]
        private ParticleSystem toxicParticleEffect;

        [SerializeField]
        private ParticleSystem mentalParticleEffect;

        /// <summary>
        /// Static fields of a generic class exist once per closed type T, so each agent kind loads
        /// and scales its own selection material and mesh, and all instances of that kind share
        /// them.
        /// </summary>
        private static Material agentSelectionMaterial;
        private static Mesh agentSelectionMesh;


        /// <summary>
        /// Maps SLOW to cold, FLAMING to flame, DISSOLVE to toxic, and CONFUSION, PANIC or STUN to
        /// mental; true plays the system and false stops it. The null check is part of each
        /// else-if, so a SLOW critical with no cold effect falls through to the last branch, whose
        /// inner check then ignores it.
        /// </summary>
        public void SetCriticalEffect(ArtifactTemplateManager.DamageCriticals critical, bool enabled)
        {
            if(critical == ArtifactTemplateManager.DamageCriticals.SLOW && coldParticleEffect != null)
            {
                if(enabled)
                {
                    coldParticleEffect.Play();
                }
                else
                {
                    coldParticleEffect.Stop();
                }
            }
            else if(critical == ArtifactTemplateManager.DamageCriticals.FLAMING && flameParticleEffect != null)
            {
                if(enabled)
                {
                    flameParticleEffect.Play();
                }
                else
                {
                    flameParticleEffect.Stop();
                }
            }
            else if(critical == ArtifactTemplateManager.DamageCriticals.DISSOLVE && toxicParticleEffect != null)
            {
                if(enabled)
                {
                    toxicParticleEffect.Play();
                }
                else
                {
                    toxicParticleEffect.Stop();
                }
            }
            else if(mentalParticleEffect != null)
            {
                if(critical == ArtifactTemplateManager.DamageCriticals.CONFUSION || critical == ArtifactTemplateManager.DamageCriticals.PANIC || critical == ArtifactTemplateManager.DamageCriticals.STUN)
                {
                    if(enabled)
                    {
                        mentalParticleEffect.Play();
                    }
                    else
                    {
                        mentalParticleEffect.Stop();
                    }
                }
            }
        }

        public T Entity
        {
            get
            {
                // Uses 'as', so this returns null rather than throwing when the base entity is not
                // a T.
                return (base.Entity as T);
            }
        }

        /// <summary>
        /// Final start callback. Do not override.
        /// </summary>
        protected sealed override void OnGameEntityUserInterfaceObjectStart()
        {
            if(AgentUserInterfaceObject<T>.agentSelectionMaterial == null)
            {
                AgentUserInterfaceObject<T>.agentSelectionMaterial = SpecialEffectsManager.GetMaterial("AgentSelectionMaterial");
            }

            // The 0.15 scale is applied only when the static mesh is still null, so later
            // instances of the same T reuse the already scaled mesh.
            if(AgentUserInterfaceObject<T>.agentSelectionMesh == null)
            {
                AgentUserInterfaceObject<T>.agentSelectionMesh = SpecialEffectsManager.GetQuadMesh();
                MeshUtilities.ScaleMesh(ref AgentUserInterfaceObject<T>.agentSelectionMesh, null, (0.15f));
            }

            // check critical states periodically
            if(this is EnemyAgentUserInterfaceObject)
            {
                // Only enemy agents get the visibility loop; other agents' particle objects keep
                // the active state they already have.
                Entity.StartEntityLifetimeCoroutine(CheckCriticalEffectVisibility());
            }

            OnAgentUserInterfaceObjectStart();
        }

        /// <summary>
        /// Every 0.2 seconds it activates all assigned particle objects while the agent is Visible
        /// to deadnaut agents, and deactivates them otherwise. It toggles the GameObjects and
        /// leaves Play and Stop to SetCriticalEffect.
        /// </summary>
        private IEnumerator CheckCriticalEffectVisibility()
        {
            WaitForSeconds wfs = new WaitForSeconds(0.2f);

            // The loop has no exit condition, so it runs until the coroutine is stopped from
            // outside.
            while(true)
            {
                // reveal the effects if you can see the agent
                if(Entity.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.Visible)
                {
                    if(coldParticleEffect != null)
                    {
                        coldParticleEffect.gameObject.SetActive(true);
                    }

                    if(flameParticleEffect != null)
                    {
                        flameParticleEffect.gameObject.SetActive(true);
                    }

                    if(toxicParticleEffect != null)
                    {
                        toxicParticleEffect.gameObject.SetActive(true);
                    }
                    
                    if(mentalParticleEffect != null)
                    {
                        mentalParticleEffect.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // otherwise hide them
                    if(coldParticleEffect != null)
                    {
                        coldParticleEffect.gameObject.SetActive(false);
                    }

                    if(flameParticleEffect != null)
                    {
                        flameParticleEffect.gameObject.SetActive(false);
                    }

                    if(toxicParticleEffect != null)
                    {
                        toxicParticleEffect.gameObject.SetActive(false);
                    }

                    if(mentalParticleEffect != null)
                    {
                        mentalParticleEffect.gameObject.SetActive(false);
                    }
                }

                yield return(wfs);
            }
        }

		/// <summary>
		/// Final mouse button down callback. Do not override.
		/// </summary>
		protected sealed override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
        {
            OnAgentUserInterfaceObjectMouseDown(inputState);
        }

		/// <summary>
		/// Final update callback. Do not override.
		/// </summary>
		protected sealed override void OnUserInterfaceObjectUpdate()
        {
            // Render selection highlights
            if(UserInterfaceManager.IsGameObjectSelected(this.gameObject))
            {
                // Graphics.DrawMesh draws for a single frame, so the ring is submitted again on
                // every update while the object stays selected. The position is dropped to y = 0
                // and the quad is rotated 90 degrees about X, so it lies flat under the agent. It
                // is drawn on layer 0 and only for CameraManager.Camera.
                Vector3 position = transform.position;
                position.y = 0.0f;
                Graphics.DrawMesh(AgentUserInterfaceObject<T>.agentSelectionMesh, position, Quaternion.Euler(90,0,0), AgentUserInterfaceObject<T>.agentSelectionMaterial, 0, CameraManager.Camera);
            }

            OnAgentUserInterfaceObjectUpdate();
        }

		/// <summary>
		/// Final late update callback. Do not override.
		/// </summary>
		protected sealed override void OnUserInterfaceObjectLateUpdate()
        {
            OnAgentUserInterfaceObjectLateUpdate();
        }

        /// <summary>
        /// This is called from the Start function.
        /// </summary>
        protected virtual void OnAgentUserInterfaceObjectStart()
        {
        }

        /// <summary>
        /// This is called from the LateUpdate function.
        /// </summary>
        protected virtual void OnAgentUserInterfaceObjectLateUpdate()
        {
        }

        /// <summary>
        /// This is called from the OnMouseDown function.
        /// </summary>
        protected virtual void OnAgentUserInterfaceObjectMouseDown(UserInterfaceObject.MouseInputState inputState)
        {
        }

        /// <summary>
        /// This is called from the Update function.
        /// </summary>
        protected virtual void OnAgentUserInterfaceObjectUpdate()
        {
        }

        /// <summary>
        /// Flash the agent in the given color.
        /// </summary>
        public void DoFlashSpecialEffect(Color flashColour)
        {
	        // A running flash is reused by restarting its timer, so repeated calls keep one flash
	        // instead of stacking several; while a flash is running, the new colour passed in is
	        // not applied.
	        FlashColourUISpecialEffect flashColour2 = this.GetUISpecialEffect<FlashColourUISpecialEffect>();

	        if(flashColour2 == null)
	        {
		        flashColour2 = new FlashColourUISpecialEffect(flashColour);
		        PlayUISpecialEffect(flashColour2);
	        }
	        else
	        {
                flashColour2.ResetFlashTime();
	        }
        }

        public string SuitType
        {
            get
            {
                return Entity.SuitType;
            }
        }
        public string Name
        {
            get
            {
                return Entity.FullName;
            }
        }
        public string FirstName
        {
            get
            {
                return Entity.FirstName;
            }
        }
        public string Surname
        {
            get
            {
                return Entity.Surname;
            }
        }
        public string PrimaryItemName
        {
            get
            {
                return Entity.PrimaryItemName;
            }
        }
        public string PassiveItemName
        {
            get
            {
                return Entity.PassiveItemName;
            }
        }
        public string SideArmItemName
        {
            get
            {
                return Entity.SideArmItemName;
            }
        }

        public int AttackReactionState
        {
            get
            {
                return Entity.GetAttackReactionAsInteger();
            }
        }

        public int ActivityStanceState
        {
            get
            {
                return Entity.GetActivityStanceAsInteger();
            }
        }
	}
