/*
 * Presents a sentinel. On start, its turret and base renderers share a static clone of the turret
 * material with NO_XRAY set, and a noise effect plays on that clone unless one is already running.
 * On the first update it finds the sentinel's partition and recycles the entity if there is none.
 * An inaccessible partition gets a grey translucent tint, and an accessible one starts polling
 * that turns the sentinel cyan when hacked. A tracking sound plays while the turret rotates.
 */
using System.Collections;
using UnityEngine;

public class SentinelUserInterfaceObject : GameEntityUserInterfaceObject<SentinelGameEntity>
{
    [SerializeField]
    private GameObject sentinelTurret;

    [SerializeField]
    private Transform leftGun;

    [SerializeField]
    private Transform rightGun;

    [SerializeField]
    private GameObject sentinelBase;

    /// <summary>
    /// Holds the turret then the base, filled at start. Renderers, visibility and the flash all
    /// read it.
    /// </summary>
    private MeshRenderer[] renderers;

    private MaterialPropertyBlock propertyBlock;

    private static Material sentinelMaterial;

    private static NoiseUISpecialEffect noiseEffect;

    private bool initialised;

    private SoundEmitter emitter;

    public GameObject Turret => sentinelTurret;

    public Transform LeftGun => leftGun;

    public Transform RightGun => rightGun;

    public GameObject Base => sentinelBase;

    public MeshRenderer[] Renderers => renderers;

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }
        renderers = new MeshRenderer[2]
        {
            sentinelTurret.renderer as MeshRenderer,
            sentinelBase.renderer as MeshRenderer
        };
        if (sentinelMaterial == null)
        {
            sentinelMaterial = Instantiate(renderers[0].sharedMaterial);
            sentinelMaterial.EnableKeyword("NO_XRAY");
        }
        // The static check allows only one noise effect across all sentinels, replaced only after
        // it finishes.
        if (noiseEffect == null || noiseEffect.HasFinished)
        {
            noiseEffect = new NoiseUISpecialEffect(sentinelMaterial);
            PlayUISpecialEffect(noiseEffect, false);
        }
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sharedMaterial = sentinelMaterial;
        }
    }

    protected override void OnUserInterfaceObjectUpdate()
    {
        // This runs once, deferred to the first update.
        if (!initialised)
        {
            initialised = true;
            PartitionGameEntity partitionForWorldPosition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(base.transform.position);
            if (partitionForWorldPosition == null)
            {
                Debug.LogError("Sentinel not in partition, recycling.");
                Entity.Recycle(false);
                return;
            }
            Color value = sentinelBase.renderer.sharedMaterial.color;
            if (!partitionForWorldPosition.IsAccessible)
            {
                // 40% grey at half alpha marks sentinels in inaccessible partitions. These never
                // start hack polling, so the tint stays.
                value = new Color(0.4f, 0.4f, 0.4f, 0.5f);
            }
            propertyBlock.AddColor("_Color", value);
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].SetPropertyBlock(propertyBlock);
            }
            if (partitionForWorldPosition.IsAccessible)
            {
                // Hack polling is tied to the entity's lifetime, while the tracking sound runs for
                // every sentinel.
                Entity.StartEntityLifetimeCoroutine(CheckHackState());
            }
            StartSelfEnablingCoroutine(PlayTrackingSound());
        }
    }

    private IEnumerator CheckHackState()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.2f);
        IGameEntityHackable hackableEntity = Entity;
        while (true)
        {
            // Skipped while a flash plays so the flash colour isn't overwritten. An unhacked
            // sentinel gets an empty block, which reverts to the material colour.
            if (!IsUISpecialEffectPlaying<SentinelFlashColourUISpecialEffect>())
            {
                propertyBlock.Clear();
                if (hackableEntity.IsHacked)
                {
                    propertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Cyan);
                }
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].SetPropertyBlock(propertyBlock);
                }
            }
            yield return wfs;
        }
    }

    private IEnumerator PlayTrackingSound()
    {
        if (emitter == null)
        {
            emitter = GetComponent<SoundEmitter>();
        }
        // Takes a first sample and waits 1s before comparing.
        Quaternion previousRotation = Turret.transform.rotation;
        yield return new WaitForSeconds(1f);
        while (true)
        {
            Quaternion currentRotation = Turret.transform.rotation;
            // Rotation is compared frame to frame. Each change plays the sound at pitch 0.7 and
            // then waits 0.275s, which spaces out replays.
            if (currentRotation != previousRotation && emitter.CanPlaySound("Tracking"))
            {
                SoundEmitter.PitchSoundEffectModifier soundEffectModifier = emitter.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>();
                soundEffectModifier.Pitch = 0.7f;
                emitter.PlaySound<SoundEmitter.PitchSoundEffectModifier>("Tracking", 0f, 0.1f, false);
                yield return new WaitForSeconds(0.275f);
            }
            previousRotation = Turret.transform.rotation;
            yield return null;
        }
    }

    public override void UpdateGameEntityVisibility()
    {
        // Renderers show only in the Visible state.
        bool enabled = Entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible;
        foreach (MeshRenderer meshRenderer in renderers)
        {
            meshRenderer.enabled = enabled;
        }
    }

    public void RevealSentinel()
    {
        // The turret and the base each reveal through their own UserInterfaceObject.
        UserInterfaceObject component = sentinelTurret.GetComponent<UserInterfaceObject>();
        component.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(component), false);
        component = sentinelBase.GetComponent<UserInterfaceObject>();
        component.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(component), false);
    }

    public void DoTakeDamageFlash()
    {
        // Starts one white flash per renderer entry.
        for (int i = 0; i < renderers.Length; i++)
        {
            SentinelFlashColourUISpecialEffect effect = new SentinelFlashColourUISpecialEffect(Color.white);
            PlayUISpecialEffect(effect, false);
        }
    }

    public void PlayAlertSound()
    {
        // The emitter is looked up lazily and shared with the tracking coroutine.
        if (emitter == null)
        {
            emitter = GetComponent<SoundEmitter>();
        }
        if (emitter.CanPlaySound("Alert"))
        {
            emitter.PlaySound("Alert", 0f, 1f);
        }
    }
}
