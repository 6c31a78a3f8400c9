/// <summary>
/// On a left click, reads the drop-down on the same object, lowercases its selected option text and
/// maps it to an anti-aliasing mode in the video settings. Matching ignores letter case, so "MSAA
/// 4x" and "msaa 4x" both select MSAA4x, and any other text leaves the mode as it was.
/// </summary>
public class AntiAliasingDropDown : ViewControlInputHandler
{
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if (inputState.LeftMouseButton)
		{
			DropDownButtonViewControl dropDown = GetComponent<DropDownButtonViewControl>();
			switch (dropDown.SelectedOption.ToLower())
			{
				case "disabled":
						OptionsMenuGameState.VideoSettings.SetAntiAliasingMode(OptionsMenuGameState.VideoSettings.AntiAliasingModes.Disabled);
						break;
				case "msaa 2x":
						OptionsMenuGameState.VideoSettings.SetAntiAliasingMode(OptionsMenuGameState.VideoSettings.AntiAliasingModes.MSAA2x);
						break;
				case "msaa 4x":
						OptionsMenuGameState.VideoSettings.SetAntiAliasingMode(OptionsMenuGameState.VideoSettings.AntiAliasingModes.MSAA4x);
						break;
				case "msaa 8x":
						OptionsMenuGameState.VideoSettings.SetAntiAliasingMode(OptionsMenuGameState.VideoSettings.AntiAliasingModes.MSAA8x);
						break;
			}
		}		
	}
}
