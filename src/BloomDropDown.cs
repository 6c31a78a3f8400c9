/// <summary>
/// On a left click, turns bloom off or on when the drop-down's lowercased selection reads
/// "disabled" or "enabled". Any other text changes nothing.
/// </summary>
public class BloomDropDown : ViewControlInputHandler
{
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if (inputState.LeftMouseButton)
		{
			DropDownButtonViewControl dropDown = GetComponent<DropDownButtonViewControl>();
			switch (dropDown.SelectedOption.ToLower())
			{
				case "disabled":
						OptionsMenuGameState.VideoSettings.SetBloomEffect(false);
						break;
				case "enabled":
						OptionsMenuGameState.VideoSettings.SetBloomEffect(true);
						break;
			}
		}			
	}
}
