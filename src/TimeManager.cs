using UnityEngine;

/// <summary>
/// The game clock that activities, the mission clock and the chaos manager run on. It follows the
/// engine's frame time scaled by TimeRate, and stands still while paused.
/// </summary>
public sealed class TimeManager : Singleton<TimeManager>, ITimeProvider
{
	private float time;
	private float deltaTime;
	private float timeRate = 1f;
	private bool timePaused;

	/// <summary>
	/// The engine time of the frame the clock last moved on in, so it moves once per frame however
	/// often it is read.
	/// </summary>
	private float lastEngineTime = -1f;

	/// <summary>
	/// Seconds of game time since the clock was made.
	/// </summary>
	public static float Time
	{
		get
		{
			Instance.Advance();
			return instance.time;
		}
	}

	/// <summary>
	/// Game seconds passed during this frame; zero while paused.
	/// </summary>
	public static float DeltaTime
	{
		get
		{
			Instance.Advance();
			return instance.timePaused ? 0f : instance.deltaTime;
		}
	}

	public static float TimeInMilliseconds
	{
		get
		{
			return TimeManager.Time * 1000f;
		}
	}

	/// <summary>
	/// Game seconds per engine second: 1 runs at normal speed, 0.05 at a twentieth of it.
	/// </summary>
	public static float TimeRate
	{
		get
		{
			return Instance.timeRate;
		}
		set
		{
			Instance.Advance();
			instance.timeRate = value;
		}
	}

	public static bool IsTimePaused
	{
		get
		{
			return Instance.timePaused;
		}
	}

	public bool TimePaused
	{
		get
		{
			return timePaused;
		}
	}

	public static void PauseTime()
	{
		Instance.Advance();
		instance.timePaused = true;
	}

	public static void StartTime()
	{
		Instance.Advance();
		instance.timePaused = false;
	}

	float ITimeProvider.GetTime()
	{
		return TimeManager.Time;
	}

	float ITimeProvider.GetDeltaTime()
	{
		return TimeManager.DeltaTime;
	}

	bool ITimeProvider.Paused
	{
		get
		{
			return timePaused;
		}
	}

	private void Update()
	{
		Advance();
	}

	private void Advance()
	{
		float engineTime = UnityEngine.Time.time;
		if (engineTime == lastEngineTime)
		{
			return;
		}
		// The clock starts at zero in the frame it is made.
		bool firstFrame = lastEngineTime < 0f;
		lastEngineTime = engineTime;
		if (firstFrame)
		{
			return;
		}
		deltaTime = timePaused ? 0f : UnityEngine.Time.deltaTime * timeRate;
		time += deltaTime;
	}
}
