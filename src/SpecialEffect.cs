/*
 * Base for special effects. Play registers the effect with SpecialEffectsManager, and Render
 * counts down an optional lifetime, then either calls the subclass's RenderEffect or destroys the
 * effect. Destroy runs the subclass's CleanUp once before deregistering. An effect can be played
 * only once; after Destroy, Play throws.
 */
using UnityEngine;
using System;

public abstract class SpecialEffect
{
    public Vector3 Origin;
    public Vector3 Position;
    public Vector3 Target;
    private float lifetime = float.PositiveInfinity;
    private bool hasExpired;
    private bool isPlaying;
    private bool isDestroyed;
    private bool dontRenderThisFrame;
    
	public SpecialEffect()
    {
        // This runs before any derived constructor body, so fields set in that body are still
        // unassigned; the subclasses shown here call Initialise again themselves.
        Initialise();
    }

	protected abstract void Initialise();
	protected abstract void RenderEffect(float deltaTime);
	protected abstract void CleanUp();

    public float Lifetime
    {
        get
        {
            return (lifetime);
        }
    }

    public bool IsDestroyed
    {
	    get
	    {
		    return isDestroyed;
	    }
    }

	public bool IsPlaying
	{
		get
		{
			return isPlaying;
		}
	}
	public bool HasExpired
	{
		get
		{
			return hasExpired;
		}
	}
	public void SetLifetime (float time)
	{
		lifetime = time;
	}
	public void Play()
	{
        if(hasExpired)
        {
            throw (new Exception("SFX has expired. Create a new one and play that instead."));
        }
		if(isPlaying)
		{
			Debug.Log("SFX is already playing!");
			return;
		}

		isPlaying = true;

		SpecialEffectsManager.RegisterSFX(this);
	}
	
	public void Render(float deltaTime)
	{
		if(hasExpired || !isPlaying)
		{
			return;
		}

		bool keepRendering = true;

		if(!float.IsInfinity(lifetime))
		{
			// With a lifetime of 0.5 and steps of 0.2, it falls to 0.3, then 0.1, then clamps to
			// 0, and that third call destroys the effect without rendering.
			lifetime = Mathf.Max(0, lifetime - (1.0f * deltaTime));

			if(lifetime <= 0.0f)
			{
				keepRendering = false;
			}
		}

		if(keepRendering)
		{
			RenderEffect(deltaTime);
		}
		else
		{
			Destroy();
		}
	}

	protected bool DontRenderThisFrame
	{
		get
		{
			return dontRenderThisFrame;
		}
	}
	public void RenderThisFrameHint()
	{
		dontRenderThisFrame = true;
	}

	public void Destroy()
	{
		if(isDestroyed)
		{
			return;
		}

		isPlaying = false;
		hasExpired = true;

		// Make our subclass clean up any unmanaged resources it's using.
		CleanUp();

		SpecialEffectsManager.DestroySFX(this);

        isDestroyed = true;
	}
}
