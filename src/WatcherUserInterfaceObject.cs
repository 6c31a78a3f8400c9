/*
 * Animates a watcher entity's skinned mesh and fades it according to the entity's state. In play
 * mode, startup copies the shared mesh, picks out the vertices driven by the points bone and gives
 * each a random scaled target. A coroutine then, about every 0.02 seconds, eases the base anchor
 * between alternating scales and moves those vertices toward their targets, then rewrites the
 * mesh. It fades alpha toward the entity's watcher power while visible, or down otherwise.
 * Aggressiveness, blended from the entity's aggressiveness and signal dampening, makes the motions
 * faster and larger.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WatcherUserInterfaceObject : GameEntityUserInterfaceObject<WatcherGameEntity> {

#region Fields
    
    [SerializeField]
    private Transform pointsAnchor;
    
    [SerializeField]
    private Transform baseAnchor;
    
    [SerializeField, Range(0.1f, 5f)]
    private float speed = 0.1f;
    
    private SkinnedMeshRenderer meshRenderer;
    
    private Mesh mesh;
    
    private Vector3[] meshVerticies;
    private Vector3[] currentVertPositions;
    private Vector3[] vertTargets;
    
    private List<int> points;

    private Vector3 baseAnchorOriginalScale;
    private Vector3 baseAnchorTargetScale;
    
    private bool baseExpanding = false;

    private bool isVisible;
    
#endregion
    
    protected override void OnGameEntityUserInterfaceObjectStart() {
        
        if (Application.isPlaying) {
            this.baseAnchorOriginalScale = this.baseAnchor.localScale;
            
            this.meshRenderer = (SkinnedMeshRenderer) this.renderer;
            
            // The copy is assigned back as the renderer's shared mesh, so vertex edits change only
            // this watcher and not others using the original asset.
            this.mesh = Instantiate(this.meshRenderer.sharedMesh);
            
            this.meshVerticies = this.mesh.vertices;
            this.currentVertPositions = this.mesh.vertices;
            this.vertTargets = this.mesh.vertices;
            
            this.meshRenderer.sharedMesh = this.mesh;
            
            this.points = new List<int>();
            // If the points anchor is not among the bones, index 0 is used.
            int boneIndex = 0;
            for (int i = 0; i < this.meshRenderer.bones.Length; i++) {
                if (this.meshRenderer.bones[i] == this.pointsAnchor) {
                    boneIndex = i;
                    break;
                }
            }
            
            for (int i = 0; i < this.mesh.boneWeights.Length; i++) {
                BoneWeight bone = this.mesh.boneWeights[i];
                // Only the first bone slot is checked, so a vertex counts only when the points
                // bone is in boneIndex0 with a positive weight.
                if (bone.boneIndex0 == boneIndex && bone.weight0 > 0) {
                    this.points.Add(i);
                }
            }
            
            // Set the target positions (currentVertPositions are 0, so it just moves to the current position)
            // to the smallest scalable value, i.e. not the mesh value itself (that induces errors)
            this.currentVertPositions = this.mesh.vertices;
            for (int i = 0; i < this.points.Count; i++) {
                int point = this.points[i];
                this.SetNewVertexTarget(point);
            }
            
        }
        
        this.SetNewBaseTargetScale();
        
        this.StartSelfEnablingCoroutine(this.DoWatcherAnimation());
        
        // Starts fully transparent; the coroutine raises alpha only after SetVisibility(true).
        this.ApplyPerMaterialProperty("_Alpha", 0f);
    }

    public void SetVisibility(bool visible) {
        this.isVisible = visible;
    }
    
#region Inclusive coroutines

    private IEnumerator DoWatcherAnimation() {
        WaitForSeconds wfs = new WaitForSeconds(0.02f);
        
        Vector3 baseScaleVelocity = Vector3.zero;
        
        while (true) {
            
            // Mathf.Lerp clamps its t, so dampening above 8 counts as 1; e.g. aggressiveness 0.5
            // with dampening 4 gives (0.5 + 0.5) / 2 = 0.5.
            float aggressiveness = (this.Entity.Aggressiveness + Mathf.Lerp(0f, 1f, this.Entity.SignalDampeningStrength / 8f)) / 2f;
            
            // Full aggressiveness shortens the smoothing time from 0.5 to 0.35 seconds, so the
            // base pulses faster.
            this.baseAnchor.localScale = Vector3.SmoothDamp(
                this.baseAnchor.localScale, this.baseAnchorTargetScale, ref baseScaleVelocity, 0.5f * Mathf.Lerp(1f, 0.7f, aggressiveness));

            // Within 0.05 of the target the next target is chosen, switching between shrinking and
            // growing.
            if (Vector3.Distance(this.baseAnchor.localScale, this.baseAnchorTargetScale) <= 0.05f) {
                this.SetNewBaseTargetScale();
            }
            
            // Move the object towards the target height
            foreach (int v in this.points) {
                // The step grows with aggressiveness, up to twice speed per second at
                // aggressiveness 1.
                this.currentVertPositions[v] = Vector3.MoveTowards(this.currentVertPositions[v], 
                                                                   this.vertTargets[v],
                                                                   this.speed * Time.deltaTime * Mathf.Lerp(1f, 2f, aggressiveness));
                
                // If we have reached our target, give it a new one
                if (this.currentVertPositions[v] == this.vertTargets[v]) {
                    this.SetNewVertexTarget(v);
                }
            }
            
            this.mesh.vertices = this.currentVertPositions;
            this.mesh.RecalculateBounds();
            this.mesh.RecalculateNormals();

            if (this.isVisible) {
                
                float alpha = this.MaterialBlockAlpha;
                // WatcherPower 0 gives a level of 0.25 and 1 gives full alpha; alpha is pushed
                // toward that level from whichever side it is on.
                float power = Mathf.Lerp(0.25f, 1f, this.Entity.WatcherPower);
                if (alpha > power) {
                    this.Fade(-5f * Time.deltaTime, minAlpha: power);
                }
                else if (alpha < power) {
                    this.Fade(5f * Time.deltaTime, maxAlpha: power);
                }
                
            }
            else {
                this.Fade(-5f * Time.deltaTime);
            }

            yield return wfs;
        }
        
    }

#endregion
    
    private void SetNewVertexTarget(int index) {

        float aggressiveness = (this.Entity.Aggressiveness + Mathf.Lerp(0f, 1f, this.Entity.SignalDampeningStrength / 8f)) / 2f;
        
        // Randomise the scale
        float randomTargetScale = UnityEngine.Random.Range(0.8f, 1.2f) * Mathf.Lerp(1f, 1.5f, aggressiveness);
        
        // Convert it into a vector, since we only need to manipulate in the y-axis,
        // this makes the rest of the implementation easier down the track
        Vector3 targetScale = new Vector3(randomTargetScale, randomTargetScale, randomTargetScale);
        
        // Finally, apply the scale
        // This makes sure all directions are scaled, not just height scaling in the y direction
        this.vertTargets[index] = Vector3.Scale(this.meshVerticies[index], targetScale);
    }

    private void SetNewBaseTargetScale() {

        float aggressiveness = (this.Entity.Aggressiveness + Mathf.Lerp(0f, 1f, this.Entity.SignalDampeningStrength / 8f)) / 2f;
        
        // Determine the target scale
        if (this.baseExpanding) {
            // Targets alternate between 0.9 and 1.1 of the original scale, both lowered by up to
            // 20% by aggressiveness; at 0.5 they are 0.81 and 0.99.
            this.baseAnchorTargetScale = this.baseAnchorOriginalScale * 0.9f; // Mess with original value here.
            this.baseAnchorTargetScale *= Mathf.Lerp(1f, 0.8f, aggressiveness);
        }
        else {
            this.baseAnchorTargetScale = this.baseAnchorOriginalScale * 1.1f; // Mess with original value here.
            this.baseAnchorTargetScale *= Mathf.Lerp(1f, 0.8f, aggressiveness);
        }
        
        // Flip the exapnding boolean value for next iteration...
        this.baseExpanding = !this.baseExpanding;
    }

}
