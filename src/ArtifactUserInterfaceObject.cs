/*
 * Shows artifacts and hatches, setting their look on the first update rather than at start, once
 * the occupied partition can be read. Artifacts in inaccessible partitions are greyed out and get
 * no effects. Hatches get their own transparent material with a cyan noise effect. Non-dummy
 * objects start polling coroutines that raise a glow while interaction highlighting is on and, for
 * non-hatches, run a clue effect only while deadnauts can see the object.
 */
using UnityEngine;
using System.Collections;



	public class ArtifactUserInterfaceObject : GameEntityUserInterfaceObject<ArtifactGameEntity>
	{
        /// <summary>
        /// Static and shared by all artifacts; every running interactable check reads it every 0.1
        /// seconds, so a change reaches all of them within that interval.
        /// </summary>
        public static bool ShowIncreasedVisibilityForInteractables;

        private bool inaccessible;

        [SerializeField]
        private bool isDummyArtifact;

        [SerializeField]
        private bool isHatch;

        [SerializeField]
        private Mesh[] variants;

        private ClueUISpecialEffect clueEffect;
        private int selectedVariant = -1;
        private bool initialised;

        public bool IsHatch
        {
            get
            {
                return isHatch;
            }
        }

        public void PickVariantMesh()
        {
            if(variants == null || variants.Length == 0)
            {
                return;
            }

            // Random.Range with integers excludes the upper bound, so with three variants it
            // yields 0 to 3. A result of 0 keeps the mesh already on the MeshFilter, and 1 to 3
            // select variants[0] to variants[2].
            selectedVariant = Random.Range(0, variants.Length+1);

            if(selectedVariant > 0)
            {
                selectedVariant--;
                GetComponent<MeshFilter>().sharedMesh = variants[selectedVariant];
            }
        }

        /// <summary>
        /// Initial start callback.
        /// </summary>
        protected override void OnGameEntityUserInterfaceObjectStart()
        {
        }

        /// <summary>
        /// Initial update callback.
        /// </summary>
        protected override void OnUserInterfaceObjectUpdate()
        {
            // The flag makes this block run only once; the empty start callback leaves all setup
            // to this first update.
            if(!initialised)
            {
                initialised = true;
                PartitionGameEntity partition = Entity.OccupiedPartition;
                if(!partition.IsAccessible)
                {
                    ApplyPerMaterialProperty("_Color", new Color(0.4f, 0.4f, 0.4f, 0.5f));
                    inaccessible = true;
                }
                else
                {
                    if(isHatch)
                    {
                        // Order matters here: the keyword and the noise effect both use
                        // Renderer.sharedMaterial as it stands after CreateOwnMaterial.
                        this.CreateOwnMaterial(RenderQueues.Transparent, 0);
                        Renderer.sharedMaterial.EnableKeyword("NO_XRAY");

                        NoiseUISpecialEffect fx = new NoiseUISpecialEffect(Renderer.sharedMaterial);
                        this.PlayUISpecialEffect(fx);
                        
                        ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
                    }

                    if(!isDummyArtifact)
                    {
                        if(!isHatch)
                        {
                            clueEffect = new ClueUISpecialEffect(Entity);
                            PlayUISpecialEffect(clueEffect);
                            Entity.StartEntityLifetimeCoroutine(CheckVisibility());
                        }
                        Entity.StartEntityLifetimeCoroutine(CheckInteractableVisibility());
                    }
                }
            }
        }

        private IEnumerator CheckInteractableVisibility()
        {
            IGameEntityInteractable interactor = this.Entity;
            WaitForSeconds wfs = new WaitForSeconds(0.1f);
            while(true)
            {
                if(ShowIncreasedVisibilityForInteractables && interactor.IsInteractable)
                {
                    // Raises _PowerLevel from 1 to 6 for interactable objects while highlighting
                    // is switched on, and drops it back to 1 otherwise.
                    ApplyPerMaterialProperty("_PowerLevel", 6.0f);
                }
                else
                {
                    ApplyPerMaterialProperty("_PowerLevel", 1.0f);
                }
                yield return (wfs);
            }
        }

        private IEnumerator CheckVisibility()
        {
            WaitForSeconds wfs = new WaitForSeconds(0.2f);

            while(true)
            {
                if(Entity.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible)
                {
                    clueEffect.Stop();
                }
                else
                {
                    clueEffect.Start();
                }

                yield return(wfs);
            }
        }
	}
