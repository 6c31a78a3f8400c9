/*
 * Shows a wall entity and reads its length from the rear anchor's local x offset, counted in world
 * grid steps; RevealWall resets the entity's seen state and plays a partition reveal effect.
 */
using UnityEngine;

public class WallUserInterfaceObject : GameEntityUserInterfaceObject<WallGameEntity> {

#region Fields

    [SerializeField]
    private Transform rearAnchor;
    
    [SerializeField]
    private Transform frontAnchor;
    
#endregion

    public int Length {
        
        get {
            // This reads the local x position, which is what the setter writes. An anchor at 0
            // reads as length 0.
            return Mathf.RoundToInt(this.rearAnchor.localPosition.x / LocationGameEntity.GetWorldGridIncrement());
        }
        
        set {
            Vector3 anchorPosition = this.rearAnchor.localPosition;
            // Negative lengths are stored as 0; if the grid increment were 2, Length 3 would put
            // the anchor at x 6.
            int length = Mathf.Max(value, 0);
            anchorPosition.x = LocationGameEntity.GetWorldGridIncrement() * length;
            this.rearAnchor.localPosition = anchorPosition;
        }
        
    }

    public void RevealWall() {
        this.Entity.ResetSeenState(true);
        this.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(this), false);
    }

}
