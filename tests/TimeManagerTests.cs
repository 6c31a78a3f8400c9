using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The game clock as the mission clock reads it: game time stands still while paused, and the
/// mission clock's digits with it.
/// </summary>
public class TimeManagerTests
{
	[Fact]
	public void PausedGameTimeStopsTheMissionClockAndResumes()
	{
		EngineLoop.Reset();
		try
		{
			GameObject digit = new GameObject("Seconds digit");
			TextMeshPro text = digit.AddComponent<TextMeshPro>();
			MissionClock clock = digit.AddComponent<MissionClock>();
			clock.timeType = MissionClock.TimeTypes.Seconds;
			clock.digitOrder = 1;
			MissionClock.ResetMissionClock();
			MissionClock.StartMissionClock();
			TimeManager.StartTime();

			RunSeconds(3.5f);
			float before = TimeManager.Time;
			Assert.InRange(before, 3.4f, 3.6f);
			string shown = text.text;
			Assert.Equal("3", shown);

			TimeManager.PauseTime();
			RunSeconds(3f);
			Assert.True(TimeManager.IsTimePaused);
			Assert.Equal(before, TimeManager.Time);
			Assert.Equal(0f, TimeManager.DeltaTime);
			Assert.Equal(shown, text.text);

			TimeManager.StartTime();
			RunSeconds(3f);
			Assert.InRange(TimeManager.Time, before + 2.9f, before + 3.1f);
			Assert.Equal("6", text.text);
		}
		finally
		{
			MissionClock.PauseMissionClock();
			TimeManager.StartTime();
			EngineLoop.Reset();
		}
	}

	static void RunSeconds(float seconds)
	{
		for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++)
		{
			EngineLoop.RunFrame();
		}
	}
}
