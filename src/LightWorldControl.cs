using UnityEngine;
using System.Collections;

/// <summary>
/// Panel light that glows through the _Lerp material value, where 0 is off and 1 is fully lit, and
/// fades between the two over a given time.
/// </summary>
public class LightWorldControl : WorldControl
{
	[SerializeField]
	private bool startsOn;

	private float lerpValue;
	private float lerpTarget;
	private float fadeSpeed;
	private bool animating;
	private bool lightSet;

	/// <summary>
	/// A light already switched by the time it starts keeps that state.
	/// </summary>
	protected override void OnWorldControlStart()
	{
		if (lightSet)
		{
			return;
		}

		lerpValue = startsOn ? 1f : 0f;
		lerpTarget = lerpValue;
		ApplyPerMaterialProperty("_Lerp", lerpValue);
	}

	public void TurnLightOn(float fadeTime)
	{
		SetLightTarget(1f, fadeTime);
	}

	public void TurnLightOff(float fadeTime)
	{
		SetLightTarget(0f, fadeTime);
	}

	/// <summary>
	/// A fade time of zero or less, or a light that cannot run a coroutine, switches at once. A new
	/// target while fading redirects the running fade.
	/// </summary>
	private void SetLightTarget(float target, float fadeTime)
	{
		lightSet = true;
		lerpTarget = target;

		if (fadeTime <= 0f || !Application.isPlaying || !gameObject.activeInHierarchy)
		{
			lerpValue = target;
			ApplyPerMaterialProperty("_Lerp", lerpValue);
			return;
		}

		fadeSpeed = 1f / fadeTime;

		if (!animating && lerpValue != lerpTarget)
		{
			animating = true;
			StartCoroutine(AnimateLight());
		}
	}

	private IEnumerator AnimateLight()
	{
		while (lerpValue != lerpTarget)
		{
			lerpValue = Mathf.MoveTowards(lerpValue, lerpTarget, fadeSpeed * Time.deltaTime);
			ApplyPerMaterialProperty("_Lerp", lerpValue);

			yield return null;
		}

		animating = false;
	}

	/// <summary>
	/// A light switched off mid-fade loses its coroutine, so it lands on its target when it comes
	/// back.
	/// </summary>
	protected override void OnUserInterfaceEnable()
	{
		if (animating)
		{
			animating = false;
			lerpValue = lerpTarget;
			ApplyPerMaterialProperty("_Lerp", lerpValue);
		}
	}
}
