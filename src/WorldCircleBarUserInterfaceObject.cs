/*
 * Draws a world-space ring on the floor under this object that counts down from full to empty over
 * a given time. ShowRingProgressBar resets the value and starts two coroutines: one lowers the
 * value with TimeManager time and toggles the component's enabled flag, and the other redraws the
 * ring each frame while the component is enabled. The enabled flag is their only link, and the
 * component stays disabled until a bar is shown.
 */
using UnityEngine;
using System;
using System.Collections;

public class WorldCircleBarUserInterfaceObject : UserInterfaceObject {

#region Fields

    [SerializeField]
    private Material CircleBarMaterial;
    
    [SerializeField]
    private Mesh circleMesh;
    
    private Transform selfTransform;
    
    private Camera gameCam;

    private Func<float> mapToAlpha = null;

    private Quaternion lookRotation = Quaternion.Euler(90f, 0f, 0f);
    
    private MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
    
    [SerializeField]
    private Color colour = Color.white;
    
    [SerializeField]
    private Color bgColour = new Color(0.25f, 0.25f, 0.25f, 1f);
    
    [SerializeField, Range(0f, 1f)]
    private float currentValue = 1f;

#endregion
    
#region MonoBehaviourBase methods

    protected override void OnUserInterfaceObjectAwake() {
        this.enabled = false;
    }

#endregion
    
    public void SetAlphaProvider(Func<float> alphaProvider) {
        this.mapToAlpha = alphaProvider;
    }
    
    public void ShowRingProgressBar(float timeToComplete) {
        this.currentValue = 1f;
        // Stops any earlier countdown and draw loop, so a new call restarts the bar instead of
        // running two at once.
        this.StopAllCoroutines();
        
        // Must start before the draw coroutine: it sets enabled to true before its first yield,
        // otherwise the draw loop would find the component disabled and exit at once.
        this.StartCoroutine(this.UpdateRingProgressBar(timeToComplete));
        this.StartCoroutine(this.DrawRingProgressBar());
    }
    
    private IEnumerator DrawRingProgressBar() {
        while (true) {

            if (!this.enabled) { break; }
            
            if (this.circleMesh != null && this.CircleBarMaterial != null) {

                if (this.selfTransform == null) {
                    this.selfTransform = this.transform;
                }

                if (this.gameCam == null) {
                    this.gameCam = CameraManager.Camera;
                }

                this.propertyBlock.Clear();
                
                #region Prepare MaterialPropertyBlock
                
                // Trim to 1 decimal place (for perfect regular radii!)              
                this.propertyBlock.AddFloat("_Value", (float)Math.Round(this.currentValue, 1));
                this.propertyBlock.AddColor("_Color", this.colour);
                this.propertyBlock.AddColor("_BackgroundColor", this.bgColour);

                if (this.mapToAlpha != null) {
                    // The provider's alpha is floored at 0.25, so the ring stays partly visible.
                    this.propertyBlock.AddFloat("_Alpha", Mathf.Max(0.25f, this.mapToAlpha()));
                }
                
                // Increase y position by a smidge so it will always be slightly above the floor and the some
                // entity circles (if applicable).
                Vector3 lookPosition = this.selfTransform.position;
                // The height is fixed in world space, so the ring stays at floor level whatever
                // the object's own height.
                lookPosition.y = 0.01f;
                
                #endregion
                
                // Graphics.DrawMesh renders for a single frame, so the loop issues it again every
                // frame.
                Graphics.DrawMesh(this.circleMesh, lookPosition, this.lookRotation, this.CircleBarMaterial, 
                                  0, this.gameCam, 0, this.propertyBlock);
                
            }
            
            yield return null;
            
        }
        
        yield break;
    }

    private IEnumerator UpdateRingProgressBar(float duration) {
        // A duration of 4 gives a rate of 0.25 per second, so the value falls from 1 to 0 over 4
        // seconds of unpaused time.
        float rate = 1f / duration;
        
        this.enabled = true;
        
        while (true) {
            
            // Have we finished?
            if (this.currentValue == 0f) { break; }
            
            // Update value
            if (!TimeManager.IsTimePaused) {
                float tick = rate * TimeManager.DeltaTime;
                // Clamp01 makes the last tick land exactly on 0, which the exact-equality check
                // above relies on.
                this.currentValue = Mathf.Clamp01(this.currentValue - tick);    
            }
            
            yield return null;
        }
        
        // The empty ring stays drawn for 0.4 seconds before disabling ends the draw loop.
        yield return new WaitForSeconds(0.4f);
        
        this.enabled = false;
    }

#region Getters and setters

    public Color Colour {
        get { return this.colour; }
        set { this.colour = value; }
    }

    public Color BackgroundColour {
        get { return this.bgColour; }
        set { this.bgColour = value; }
    }

    public float CurrentValue {
        get { return this.currentValue; }
        set { this.currentValue = Mathf.Clamp01(value); }
    }

#endregion

}
