/*
 * On any mouse button, marks the course as plotted, hides this button and switches the MFD to
 * Mission mode.
 */
using UnityEngine;

public class PlotCourseButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		TransitionManager.MarkCourseAsPlotted();
		
		LibraryWorldControl.HidePlotCourseButton();

		MFDWorldControl.SetActiveMFDMode(MFDWorldControl.MFDModes.Mission, true);

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
