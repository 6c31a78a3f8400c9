/*
 * Greys out a power controller whose partition is inaccessible. Accessible controllers run a loop
 * tied to the entity's lifetime: every 0.1 s it sets the material's _PowerLevel to 6 while
 * interactables are highlighted and the controller is interactable, and to 1 otherwise.
 */
using UnityEngine;
using System.Collections;

public class PowerControllerUserInterfaceObject : GameEntityUserInterfaceObject<PowerControllerGameEntity>
{
	bool inaccessible;

	protected override void OnGameEntityUserInterfaceObjectStart()
	{
		PartitionGameEntity entity = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);

		if (!entity.IsAccessible)
		{
			ApplyPerMaterialProperty("_Color", new Color(0.4f, 0.4f, 0.4f, 0.5f));
			inaccessible = true;
		}

		// The loop is skipped for inaccessible controllers, so their power level is never changed.
		if (!inaccessible)
		{
			Entity.StartEntityLifetimeCoroutine(CheckInteractableVisibility());
		}
	}

	private IEnumerator CheckInteractableVisibility(){
		IGameEntityInteractable interactor = Entity;
		WaitForSeconds wfs = new WaitForSeconds(0.1f);

		while(true){
			if(ArtifactUserInterfaceObject.ShowIncreasedVisibilityForInteractables && interactor.IsInteractable){
				ApplyPerMaterialProperty("_PowerLevel", 6f);
			}
			else{
				ApplyPerMaterialProperty("_PowerLevel", 1f);
			}

			yield return wfs;
		}
	}

    public void Reveal(){
        PartitionRevealUISpecialEffect reveal = new PartitionRevealUISpecialEffect(this);
        PlayUISpecialEffect(reveal, false);
    }


}
