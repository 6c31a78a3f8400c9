using UnityEngine;

/// <summary>
/// Holds how dark and how noisy the virtual screens are. The passive noise dies away by itself.
/// </summary>
public sealed class VirtualScreenManager : Singleton<VirtualScreenManager>
{
	/// <summary>
	/// The passive noise dies away by this much per second of game time, so what a watcher adds
	/// fades once it moves away.
	/// </summary>
	private const float PassiveNoiseDecay = 0.1f;

	private float blackLevel;
	private float passiveNoiseLevel;

	/// <summary>
	/// 0 shows the screens as they are; 1 blacks them out.
	/// </summary>
	public static float BlackLevel
	{
		get
		{
			return Instance.blackLevel;
		}
		set
		{
			Instance.blackLevel = Mathf.Clamp01(value);
		}
	}

	/// <summary>
	/// The screens' background noise, from 0 for none.
	/// </summary>
	public static float PassiveNoiseLevel
	{
		get
		{
			return Instance.passiveNoiseLevel;
		}
		set
		{
			Instance.passiveNoiseLevel = Mathf.Max(0f, value);
		}
	}

	private void Update()
	{
		if (passiveNoiseLevel > 0f)
		{
			passiveNoiseLevel = Mathf.MoveTowards(passiveNoiseLevel, 0f, PassiveNoiseDecay * TimeManager.DeltaTime);
		}
	}
}
