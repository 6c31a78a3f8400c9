/*
 * Input handler on the file browser's list box. A click selects the container's selected entry,
 * when that entry is a file wrapper, and plays the click sound. The first mouse-over installs a
 * comparer that treats two entries as equal when their absolute file paths match.
 */
using System.Linq;

public class FileBrowserListBox : ViewControlInputHandler
{
    /// <summary>
    /// Set on the first hover so the comparer is installed only once.
    /// </summary>
    private bool comparerSet;

    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        ContainerViewControl lb = this.GetComponent<ContainerViewControl>();
        CharacterGenerationDataDelegate.FileObjectWrapper wrapper = lb.SelectedObject as CharacterGenerationDataDelegate.FileObjectWrapper;

        if (wrapper != null)
        {
            wrapper.Select();
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
        }
    }

    public override void ProcessMouseOver() 
    {
        if (this.comparerSet == false)
        {
            this.comparerSet = true;
            ContainerViewControl lb = this.GetComponent<ContainerViewControl>();

            lb.SetObjectComparer((x, y) =>
            {
                return (((CharacterGenerationDataDelegate.FileObjectWrapper)x).AbsoluteFileAndPath == ((CharacterGenerationDataDelegate.FileObjectWrapper)y).AbsoluteFileAndPath);
            });
        }
    }
    #endregion
}
