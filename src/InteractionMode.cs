/*
 * Base for the modes passed to SetInteractionMode, which calls OnActivation, then
 * OnInitialisation, then EnableRangeOverlay. OnUpdate runs each map frame, and OnDeactivation runs
 * when the mode is replaced or cleared.
 */
using UnityEngine;
using System;

public abstract class InteractionMode
{
    public abstract void OnInitialisation(out GameEntityInteractionsRenderer.Cursors cursor, out GameEntityInteractionsRenderer.CursorBehaviours cursorBehaviour);

    protected InteractionMode()
    {

    }
    
    public virtual void OnActivation()
    {        
    }

    public virtual void OnDeactivation()
    {
    }

    public virtual void OnUpdate()
    {
    }

    public virtual void EnableRangeOverlay(out Func<float> rangeProvider, out Func<Vector3> overlayOriginProvider)
    {
        // Null providers leave the range overlay off, because the renderer needs both.
        rangeProvider = null;
        overlayOriginProvider = null;
    }
}
