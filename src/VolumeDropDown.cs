/*
 * Sets the master, sound-effect or music volume, chosen by an inspector field, from the percentage
 * option picked in the drop-down.
 */
using System.Globalization;

using UnityEngine;

public class VolumeDropDown : ViewControlInputHandler
{
	public enum VolumeTypes
	{
		Master, Sound, Music
	}
	
	[SerializeField]
	private VolumeTypes volumeType;
	
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if (inputState.LeftMouseButton)
		{
			DropDownButtonViewControl dropDown = GetComponent<DropDownButtonViewControl>();
			// Strips "%" and parses with the invariant culture, so "75%" becomes 75 / 100 = 0.75
			// whatever the system's decimal separator.
			float selectedVolume = float.Parse(dropDown.SelectedOption.Replace("%", string.Empty), CultureInfo.InvariantCulture) / 100.0f;
			
			switch (volumeType)
			{
				case VolumeTypes.Master:
					OptionsMenuGameState.AudioSettings.MasterVolume = selectedVolume;
					break;
				case VolumeTypes.Sound:
					OptionsMenuGameState.AudioSettings.SoundEffectVolume = selectedVolume;
					break;
				case VolumeTypes.Music:
					OptionsMenuGameState.AudioSettings.MusicVolume = selectedVolume;
					break;
			}
		}		
	}
}
