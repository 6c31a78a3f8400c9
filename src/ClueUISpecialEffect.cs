using UnityEngine;

/// <summary>
/// Pulses a marker over a clue until it is investigated. Each instance owns a cloned material,
/// destroyed on finish or removal.
/// </summary>
public class ClueUISpecialEffect : Activity<UserInterfaceObject>
{
    private IGameEntityInvestigateable entity;
    private IGameEntityInteractable interactableEntity;
    private Material clueMaterial;
    private static Mesh clueMesh;
    private static MaterialPropertyBlock propertyBlock;
    private Vector2 randomValues;

    private float pulseAlpha = 1;
    private float pulseAlphaStep = 1.25f;
    private float step;
    private float minPulseAlpha = 0.05f;
    private float maxPulseAlpha = 1;
    private bool stopped;

    public ClueUISpecialEffect(IGameEntityInvestigateable investigatingEntity)
    {
        this.entity = investigatingEntity;
        this.interactableEntity = this.entity as IGameEntityInteractable;

        if (this.clueMaterial == null)
        {
            this.clueMaterial = Material.Instantiate(SpecialEffectsManager.GetMaterial("ClueMaterial", false));
        }

        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        if (clueMesh == null)
        {
            clueMesh = SpecialEffectsManager.GetQuadMesh();
            MeshUtilities.ScaleMesh(ref clueMesh, null, 0.2f);
        }
    }

    public void Stop()
    {
        this.stopped = true;
    }

    public void Start()
    {
        this.stopped = false;
    }

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
        blocking = false;
        delay = 0;
        startDelay = 1; // Add a slight start delay of 1 second to give the game a breather
	}

    public override void OnStart(ActivityList<UserInterfaceObject> list, 
        UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        this.step = this.pulseAlphaStep;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, 
        UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        if (entity.IsInvestigated)
        {
            Object.Destroy(clueMaterial);
            clueMaterial = null;
            return true;
        }

        GameEntity gameEntity = entity as GameEntity;

        // While the clue is not fully seen the marker is hidden but the effect keeps running.
        if (gameEntity.SeenState != GameEntity.SeenStates.Full)
        {
            return false;
        }

        Vector3 position = entity.Position;
        if (interactableEntity != null)
        {
            position += interactableEntity.InteractorWorldOrigin;
        }

        propertyBlock.Clear();
        
        if (!this.stopped)
        {
            // The pulse fades out at 1.25 per second and returns at 7.5 times that speed, so a
            // full fade from 1 to 0.05 takes about 0.76 seconds and coming back takes about 0.1
            // seconds.
            this.pulseAlpha = Mathf.Clamp(this.pulseAlpha + (this.step * deltaTime), this.minPulseAlpha, this.maxPulseAlpha);
            if ((this.pulseAlpha <= this.minPulseAlpha && this.step < 0) || 
                (this.pulseAlpha >= this.maxPulseAlpha && this.step > 0))
            {
                if (this.pulseAlpha <= this.minPulseAlpha)
                {
                    // New random values are sent only on the frame the fade reaches its minimum.
                    // The block is cleared every frame, so the shader receives them for that
                    // single draw only.
                    this.randomValues.x = Random.Range(-1f, 1f);
                    this.randomValues.y = Random.Range(-1f, 1f);
                    propertyBlock.AddFloat("_RandomX", this.randomValues.x);
                    propertyBlock.AddFloat("_RandomY", this.randomValues.y);
                    this.step = this.pulseAlphaStep * 7.5f;
                }
                else
                {
                    this.step = -this.pulseAlphaStep;
                }
            }
        }
        else
        {
            // While stopped, the marker holds at full alpha without pulsing.
            this.pulseAlpha = this.maxPulseAlpha;
        }

        propertyBlock.AddFloat("_Alpha", this.pulseAlpha);

        // Drawn in world space on layer 0 with the main camera, unlike the agent effects, which
        // draw on the UI layer.
        Graphics.DrawMesh(clueMesh, position, Quaternion.identity, this.clueMaterial,
            0, CameraManager.Camera, 0, propertyBlock);

        return false;
    }

    public override void OnRemove(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget)
    {
        if (clueMaterial != null)
        {
            Object.Destroy(clueMaterial);
        }

        clueMaterial = null;
    }
}
