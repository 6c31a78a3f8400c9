/*
 * Base for per-view input handlers: subclasses implement mouse-down handling and may override the
 * other mouse hooks, and they reach startup through OnStart.
 */
using UnityEngine;

public abstract class ViewControlInputHandler : MonoBehaviourBase {

    private ViewControl parentViewControl;

    /// <summary>
    /// Gets the <see cref="ViewControl"/> that this handler belongs to.
    /// </summary>
    public ViewControl ParentViewControl {
        get {
            // Looked up once from the same GameObject and cached; a null result is looked up again
            // on the next access.
            if (this.parentViewControl == null) {
                this.parentViewControl = this.GetComponent<ViewControl>();
            }
            return this.parentViewControl;
        }
    }
    
#region Unity callbacks

    private void Start() {
        this.OnStart();
    }

#endregion

    public abstract void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null);

    public virtual void ProcessMouseUpInput(UserInterfaceObject.MouseInputState inputState) { }

    public virtual void ProcessMouseOver() { }

    public virtual void ProcessMouseExit() { }

    public virtual void OnStart() { }

}
