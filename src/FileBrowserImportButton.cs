/*
 * Left-click handler that imports the file browser's chosen image as the current character's
 * portrait, when the browser reports a valid file. It swaps back to the character generation
 * window, decodes the file into a texture, shows it in the portrait preview and crew box, saves it
 * as a user resource, and finally assigns the saved filename to the character. The old portrait is
 * looked up before that assignment, so it can still be compared and deleted.
 */
using UnityEngine;
using System.Linq;

public class FileBrowserImportButton : ViewControlInputHandler
{
    // Fields
    [SerializeField]
    private ViewControl fileBrowserWindow;

    [SerializeField]
    private ViewControl charGenWindow;

    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            if (CharacterGenerationDataDelegate.FileBrowserHasValidFile())
            {
                this.fileBrowserWindow.gameObject.SetActive(false);
                this.charGenWindow.gameObject.SetActive(true);

                // Read the file
                string filePath = CharacterGenerationDataDelegate.FileBrowserCurrentFile;
                byte[] pngBytes = System.IO.File.ReadAllBytes(filePath);

                // Apply image
                Texture2D picImage = new Texture2D(2, 2);
                // LoadImage replaces the 2x2 placeholder's size and content with the decoded PNG
                // or JPEG data.
                picImage.LoadImage(pngBytes);
                CharacterGenerationWorldControl.PortraitPreviewViewControl.LoadImage(picImage);

                // Update Box
                CrewBoxContainerViewControl.UpdateCrewBox(CharacterGenerationGameState.CurrentCharacter, picImage, new Vector4(1, 1, 0, 0));

                // Save the picture in the player's folder
                bool isDuplicate = false;
                string portraitFilename = UserResourcesManager.SaveResource(picImage, out isDuplicate);
                string oldFilenameCrop;
                Vector4 oldFilenameRect = new Vector4();
                // Only the file part of the stored name is used below; the crop rectangle is
                // discarded.
                CharacterGenerationGameState.ParsePortraitFilename(CharacterGenerationGameState.CurrentCharacter.GetPortraitFilename(), out oldFilenameCrop, out oldFilenameRect);

                // The old portrait file is deleted only when the new save did not land on an
                // existing file and no other character uses it.
                if (!isDuplicate && !string.IsNullOrEmpty(oldFilenameCrop) && !CrewBoxContainerViewControl.LinkedGenerators.Any(x => { CharacterGenerationGameState.ParsePortraitFilename(x.GetPortraitFilename(), out string file, out Vector4 edit); return x != CharacterGenerationGameState.CurrentCharacter && file == oldFilenameCrop; }))
                {
                    UserResourcesManager.DeleteResource(oldFilenameCrop);
                }

                CharacterGenerationGameState.CurrentCharacter.AssignPortraitFilename(portraitFilename);
            }

            // The click sound plays even when there is no valid file and nothing is imported.
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
        }
    }
    #endregion
}
