/*
 * Every quarter second, sets this object's AudioSource volume to a base of 0.5 scaled by the music
 * and master settings, e.g. 0.5 × 0.8 × 0.5 = 0.2.
 */
using UnityEngine;
using System.Collections;

public class CheckMusicVolume : MonoBehaviourBase
{
	// Use this for initialization
	void Start()
	{
		StartSelfEnablingCoroutine(CheckVolume());
	}

	private IEnumerator CheckVolume()
	{
		// One cached wait object is reused on every pass of the loop.
		var wfs = new WaitForSeconds(0.25f);

		AudioSource musicSource = GetComponent<AudioSource>();
		var originalVolume = 0.5f;

		while (true)
		{
			musicSource.volume = originalVolume * OptionsMenuGameState.AudioSettings.MusicVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
			yield return wfs;
		}
	}
}
