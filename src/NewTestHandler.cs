/*
 * Maps mouse buttons on the owning view control to test actions: left switches the game to
 * UniverseGameState, right toggles between the Expand and Shrink animations, and middle fades the
 * view out and back in.
 */
using UnityEngine;

public class NewTestHandler : ViewControlInputHandler {

     public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null) {

        if (inputState.LeftMouseButton) {
            GameStateManager.SetGameState<UniverseGameState>(true, false);
        }
        else if (inputState.RightMouseButton) {
            ViewControl parent = this.ParentViewControl;
            if (parent.GetNameOfLastPlayedAnimation() != "Expand") {
                parent.PlayAnimation("Expand");
            }
            else {
                parent.PlayAnimation("Shrink");
            }
        }
        else if (inputState.MiddleMouseButton) {
            this.ParentViewControl.SetVisibility(ViewControl.VisibilityStates.FadeOut);
            // Invoke finds the method by name, so renaming testfadein stops the fade-in that
            // follows five seconds later.
            this.Invoke("testfadein", 5f);
        }
        
    }

    private void testfadein() {
        this.ParentViewControl.SetVisibility(ViewControl.VisibilityStates.FadeIn);
    }

}
