/*
 * Flashes every renderer of a sentinel UI object to a given colour, then eases them back to the
 * first renderer's shared material colour. While the sentinel entity is hacked, they ease back to
 * cyan instead. One static MaterialPropertyBlock, created on the first start, is shared by all
 * instances. Each update clears it, sets "_Color" and applies it to every renderer, and the
 * activity ends after about 0.4 seconds at the default speed.
 */
using UnityEngine;

public class SentinelFlashColourUISpecialEffect : Activity<UserInterfaceObject>
{
    private float flashTime;
    private Color originalColour;

    /// <summary>
    /// Shared by all instances, so its contents are rebuilt from empty on every update before being
    /// applied.
    /// </summary>
    private static MaterialPropertyBlock propertyBlock;

    private Color flashColour = Color.white;
    private float flashSpeed = 2.5f;

    private SentinelGameEntity entity;

    public SentinelFlashColourUISpecialEffect(Color colour) : base()
    {
        this.flashColour = colour;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = true;
        delay = 0f;
        startDelay = 0f;
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        var renderers = (activityTarget as SentinelUserInterfaceObject).Renderers;
        // Only the first renderer's colour is used as the return colour for all renderers.
        this.originalColour = renderers[0].sharedMaterial.color;

        this.entity = activityTarget.GetComponent<SentinelGameEntity>();

        if (SentinelFlashColourUISpecialEffect.propertyBlock == null)
        {
            SentinelFlashColourUISpecialEffect.propertyBlock = new MaterialPropertyBlock();
        }

        this.flashTime = 0f;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        var orig = this.originalColour;

        // Checked on every update, so a hack during the flash changes the colour it fades to.
        if (((IGameEntityHackable)this.entity).IsHacked)
        {
            orig = UserInterfaceManager.Colours.Cyan;
        }

        Color currentColour = Color.Lerp(this.flashColour, orig, this.flashTime);

        var renderers = (activityTarget as SentinelUserInterfaceObject).Renderers;
        propertyBlock.Clear();
        propertyBlock.AddColor("_Color", currentColour);

        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetPropertyBlock(propertyBlock);
        }

        // Checked after applying, so a flashTime of 1 writes the return colour once before ending.
        if (this.flashTime == 1f)
        {
            return true;
        }

        this.flashTime = Mathf.Min(1f, this.flashTime + (deltaTime * this.flashSpeed));

        return false;
    }
}
