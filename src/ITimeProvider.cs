/// <summary>
/// A clock that activity lists, sound emitters and the combat log run on: the engine's time
/// through UnityEvents, or the game clock through TimeManager.
/// </summary>
public interface ITimeProvider
{
	/// <summary>
	/// Seconds since the clock started.
	/// </summary>
	float GetTime();

	/// <summary>
	/// Seconds the clock moved on during the last frame.
	/// </summary>
	float GetDeltaTime();

	bool Paused { get; }
}
