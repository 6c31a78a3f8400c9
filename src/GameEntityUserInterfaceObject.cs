/*
 * Links a user-interface object to the entity component of type T on the same game object and
 * drives its renderer from that entity's visibility. Start caches the renderer and entity,
 * optionally starts a repeating visibility poll, and for interactable entities starts a coroutine
 * that waits until the player has seen the entity before tagging it for interaction. Subclasses
 * hook in through OnGameEntityUserInterfaceObjectStart, which runs last.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class GameEntityUserInterfaceObject<T> : UserInterfaceObject where T : GameEntity
{
    [SerializeField] private bool enableVisibilityUpdates;

    private Renderer cachedRenderer;
    private GameEntity cachedGameEntity;
    private T linkedGameEntity;
    
    /// <summary>
    /// Sealed so subclasses extend start-up only through OnGameEntityUserInterfaceObjectStart.
    /// </summary>
    protected sealed override void OnUserInterfaceObjectStart()
    {
        // cache some things
        cachedRenderer = Renderer;
        // Cached before visibility updates are enabled, because UpdateGameEntityVisibility reads
        // cachedGameEntity.
        cachedGameEntity = Entity;

        if(enableVisibilityUpdates == true)
        {
            EnableGameEntityVisibilityUpdates();
        }
        
        // get the interactor
        if(Entity is IGameEntityInteractable)
        {
            StartCoroutine(this.CheckFirstSeenState());
        }

        OnGameEntityUserInterfaceObjectStart();
    }

    public T Entity
    {
        get
        {
            // Looked up once and kept; if no T component exists the lookup is retried on every
            // access.
            if (linkedGameEntity == null)
            {
                linkedGameEntity = GetComponent<T>();
            }

            return (linkedGameEntity);
        }
    }

    #region Special Visibility Processing
    public void EnableGameEntityVisibilityUpdates(float updateRate = 0.05f)
    {
        // Cancelling first means a second call changes the rate instead of stacking another
        // repeat; calls go by method name, so renaming UpdateGameEntityVisibility breaks them.
        CancelInvoke("UpdateGameEntityVisibility");
        // First call has no delay, then one every updateRate seconds, 20 times a second at the
        // default 0.05.
        InvokeRepeating("UpdateGameEntityVisibility", 0.0f, updateRate);
    }

    public void DisableGameEntityVisibilityUpdates()
    {
        CancelInvoke("UpdateGameEntityVisibility");
    }

    public virtual void UpdateGameEntityVisibility()
    {
        bool visible = (cachedGameEntity.Visibility == GameEntity.GameEntityVisibilityStates.Visible);

        // The renderer is only written when its state actually differs.
        if (cachedRenderer.enabled != visible)
        {
            cachedRenderer.enabled = visible;
        }
    }
    #endregion

    #region View Control Tagging Functions
    /// <summary>
    /// Polls every 0.1 seconds until the player has seen the entity once, then tags it if it is
    /// interactable at that moment and stops either way, so an entity not interactable then is
    /// never tagged here.
    /// </summary>
    private IEnumerator CheckFirstSeenState()
    {
        // create a wait for testing the seen flag
        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        // cache it
        T entity = Entity;

        IGameEntityInteractable interactor;

        // test loop
        while (true)
        {
            if (entity != null)
            {
                // retrieve the interactor
                interactor = entity as IGameEntityInteractable;

                // check the flag
                if (entity.SeenOnceByPlayer == true)
                {
                    if (interactor.IsInteractable == true)
                    {
                        // The lambda passes only its third argument on to
                        // ProcessInteractionOption.
                        TagViewControl.TagGameObject(gameObject, interactor.UpdateInteractionText,
                                                                 interactor.InteractorWorldOrigin,
                                                                 (x, y, z) => { return (interactor.ProcessInteractionOption(z)); },
                                                                 interactor.OnInteractionMouseOver,
                                                                 interactor.OnInteractionMouseExit,
                                                                 interactor.GetValidGameStates(),
                                                                 interactor.CheckInteractionVisibility);
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            
            // The same WaitForSeconds instance is reused for every wait.
            yield return wfs;
        }
    }
    #endregion 
    protected virtual void OnGameEntityUserInterfaceObjectStart()
    {
    }
}
