/*
 * Holds one named animation of a ViewControl and runs it on that control. PlayAnimation records
 * the control and starts coroutines on it, because this serializable class cannot run coroutines
 * itself. The resize coroutine eases the control's width and height toward the target and fades
 * child controls in or out according to VisibleViewControls. It clears IsAnimating when the size
 * is reached. DrawAnimationDebug separately draws a gizmo preview of the target size.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// NOTE: Fadeout views must also be part of the fade-in-animation views in order to get faded in correctly when
// toggling fade state back and forth!

[Serializable]
public class ViewControlAnimationState {

#region Fields

    public string Name = "Untitled animation";
    public bool UsePreviousAnchoring = true;
    [Range(0f, 10f)]
    public float Speed = 1f;
    public Color Color = new Color(0f, 1f, 0f, 0.06f);
    
    private ViewControl parentViewControl;

    public bool DebugDraw;
    
    private bool isAnimating;
    /// <summary>
    /// GameObjects whose ViewControls should be visible in this state; every other visible child of
    /// the parent is faded out during a resize.
    /// </summary>
    public GameObject[] VisibleViewControls;

    #region Animation objects

    public bool Resize;

    public bool Reposition;
    
    [Range(1f, 200f)]
    public float Width;
    [Range(1f, 200f)]
    public float Height;

    public ViewControl.AnchorTypes NewAnchoring;
    [Range(0f, 200f)]
    public float X;
    [Range(0f, 200f)]
    public float Y;

    #endregion

    #endregion


    /// <summary>
    /// SmoothDamp velocity shared across frames of one resize: x tracks width and y tracks height,
    /// reset when a resize starts.
    /// </summary>
    private Vector3 animationVelocity;


    public ViewControlAnimationState() {
        this.Color = new Color(0f, 1f, 0f, 0.06f);
        this.Speed = 1f;
    }

    public bool IsAnimating {
        get { return this.isAnimating; }
    }

    public void PlayAnimation(ViewControl viewControl) {
        
        if (viewControl == null) {
            throw new ArgumentNullException("View control cannot be null!");
        }

        this.parentViewControl = viewControl;
        
        this.InitialiseAnimationCoroutines();
        // Only the resize coroutine sets this back to false, once the target size is reached.
        this.isAnimating = true;

        if (this.Resize) { this.parentViewControl.StartCoroutine(this.Animation_Resize()); }
        if (this.Reposition) { this.parentViewControl.StartCoroutine(this.Animation_Reposition()); }

    }

    public void DrawAnimationDebug(ViewControl viewControl) {
        if (this.DebugDraw) {
            
            if (viewControl == null) {
                throw new ArgumentNullException("View control cannot be null!");
            }
            
            this.parentViewControl = viewControl;
            
            // At this scale a Width of 50 and a Height of 20 draw a 5 by 2 cube.
            float debugScale = 0.1f;

            Vector3 debugPosition = this.parentViewControl.transform.position;
            Vector3 debugSize = this.parentViewControl.ViewBounds.size;

            Gizmos.color = this.Color;
            
            if (this.Resize) {
                debugSize = new Vector3(this.Width * debugScale, this.Height * debugScale, 0f);
            }
            
            Gizmos.DrawCube(debugPosition, debugSize);

        }
    }

    private void InitialiseAnimationCoroutines() {
        
    }

#region Inclusive coroutines

    private IEnumerator Animation_Reposition() {
        yield break;
    }

    private IEnumerator Animation_Resize() {

        this.animationVelocity = Vector3.zero;
        // Width and height are rounded so the end check compares against whole numbers, e.g. Width
        // 37.6 targets 38.
        Vector3 targetSize = new Vector3(Mathf.Round(this.Width), Mathf.Round(this.Height), 0f);
        float smoothing = 0.04f;
        float maxSpeed = 10f;

        // Starts with every child, then keeps only those that are not listed in
        // VisibleViewControls and are currently visible.
        List<ViewControl> fadeOutChildren = this.parentViewControl.GetChildViewControls();
        List<ViewControl> fadeInChildren = new List<ViewControl>();
        // Remove all children that are not visible
        foreach (GameObject child in this.VisibleViewControls) {
            if (child != null) {
                ViewControl viewControl = child.GetComponent<ViewControl>();
                if (viewControl != null) {
                    fadeOutChildren.Remove(viewControl);

                    if (!viewControl.IsVisible) {
                        fadeInChildren.Add(viewControl);
                    }
                }
            }
        }

        foreach (ViewControl child in fadeOutChildren.ToArray()) {
            if (!child.IsVisible) {
                fadeOutChildren.Remove(child);
            }
        }
        
        while (true) {
            
            // The time step is scaled by Speed, so Speed 2 eases twice as fast, while Speed 0
            // leaves the size unchanged and the loop keeps running.
            this.parentViewControl.Width = Mathf.SmoothDamp(
                this.parentViewControl.Width, targetSize.x, ref this.animationVelocity.x, smoothing, maxSpeed, Time.deltaTime * this.Speed);
            this.parentViewControl.Height = Mathf.SmoothDamp(
                this.parentViewControl.Height, targetSize.y, ref this.animationVelocity.y, smoothing, maxSpeed, Time.deltaTime * this.Speed);

            Bounds viewBounds = this.parentViewControl.ViewBounds;
            // Bounds is a struct, so this widens only the local copy used for the reveal test, not
            // the parent's bounds.
            viewBounds.size += this.parentViewControl.VisualBoundsModifier;

            // Check to see if any of the children need to reveal themselves
            foreach (ViewControl child in fadeInChildren.ToArray()) {
                // Children still animating are skipped this frame and retried on the next one.
                if (!child.IsAnimating) {
                    // The child's centre is taken into the parent's local space before it is
                    // tested against the widened bounds.
                    Vector3 childPosition =
                        this.parentViewControl.transform.InverseTransformPoint(child.ViewPosition + child.ViewBounds.center);
                    if (viewBounds.Contains(childPosition)) {
                        child.SetVisibility(ViewControl.VisibilityStates.FadeIn);
                        fadeInChildren.Remove(child);
                    }
                }
            }

            // Check to see if any of the children need to hide themselves
            foreach (ViewControl child in fadeOutChildren.ToArray()) {
                if (!child.IsAnimating) {
                    // Children to hide are faded out as soon as they are not animating, whatever
                    // the current size.
                    child.SetVisibility(ViewControl.VisibilityStates.FadeOut);
                    fadeOutChildren.Remove(child);
                }
            }
            
            // Check if we've reached our destination size
            if (Mathf.Approximately(this.parentViewControl.Width, targetSize.x) &&
                Mathf.Approximately(this.parentViewControl.Height, targetSize.y)) {
                
                this.isAnimating = false;
                
                yield break;
            }

            yield return null;

        }

    }

#endregion

}
