/*
 * Controls a portal's visuals. At start it keeps the material colour, or greys it when the
 * portal's partition is inaccessible. It keeps the particle system in step with renderer
 * visibility, and plays the spawn sound, reveal effect and damage flash on request.
 */
using UnityEngine;

public class PortalUserInterfaceObject : GameEntityUserInterfaceObject<PortalGameEntity> {
    ParticleSystem particles;
    

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        PartitionGameEntity entity = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);

        Color normalColor = Renderer.sharedMaterial.color;

        if(!entity.IsAccessible){
            normalColor = new Color(0.4f, 0.4f, 0.4f, 0.5f);
        }

        ApplyPerMaterialProperty("_Color", normalColor);

        particles = GetComponent<ParticleSystem>();
    }

	public override void UpdateGameEntityVisibility(){
        bool isCurrentlyVisible = Entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible;

        // Comparing with the renderer's current state means particles start or stop only when
        // visibility changes. Clear removes particles already emitted, so none stay on screen once
        // the portal is hidden.
        if(Renderer.enabled != isCurrentlyVisible){
            if(isCurrentlyVisible){
                particles.Play();
            }
            else{
                particles.Stop();
                particles.Clear();
            }
        }
        
		Renderer.enabled = isCurrentlyVisible;
	}

    public void PlayPortalSpawnSound(){
        SoundEmitter emitter = GetComponent<SoundEmitter>();

        // Playback depends on the emitter's own CanPlaySound check, and the portal must have a
        // SoundEmitter component.
        if (emitter.CanPlaySound("Spawn"))
        {
            emitter.PlaySound("Spawn", UnityEngine.Random.Range(0.025f, 0.1f), 0.5f);
        }
    }

    public void RevealPortal(){
        PlayUISpecialEffect(new PartitionRevealUISpecialEffect(this), false);
    }

    public void DoTakeDamageFlash()
    {
        if (Renderer != null)
        {
            // A flash that is already running is restarted instead of being stacked with a second
            // one.
            FlashColourUISpecialEffect existingEffect = GetUISpecialEffect<FlashColourUISpecialEffect>();
            if (existingEffect != null)
            {
                existingEffect.ResetFlashTime();
            }
            else
            {
                FlashColourUISpecialEffect flashEffect = new FlashColourUISpecialEffect(Color.white);
                PlayUISpecialEffect(flashEffect, false);
            }
        }
    }

}
