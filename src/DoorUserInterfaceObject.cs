/*
 * Animates a door made of two sliding hatches and keeps their tint, transparency and visibility in
 * step with the door entity. Start records each hatch bone's closed local position and derives an
 * open one 0.15 units further out along local X. ToggleDoorState, run as a coroutine by
 * SwitchDoorState, slides the bones between these positions; the entity's DoorState and its open
 * or close callbacks change only once the motion settles. The animatingDoor flag rejects
 * overlapping toggles, and the stored real and last positions let UpdateGameEntityVisibility
 * reapply the bones and fade the hatches by how closed they are.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DoorUserInterfaceObject : GameEntityUserInterfaceObject<DoorGameEntity>
{

	[SerializeField]
	GameObject leftHatch;

	[SerializeField]
	GameObject leftHatchBone;

	[SerializeField]
	GameObject rightHatch;

	[SerializeField]
	GameObject rightHatchBone;

	/// <summary>
	/// Smoothing time for SmoothDamp, divided by TimeManager.TimeRate when used.
	/// </summary>
	float doorTime = 0.25f;
	Vector3 leftHatchClosedPosition;
	Vector3 leftHatchOpenedPosition;
	Vector3 leftHatchRealPosition;
	Vector3 leftHatchLastPosition;

	Vector3 rightHatchClosedPosition;
	Vector3 rightHatchOpenedPosition;
	Vector3 rightHatchRealPosition;
	Vector3 rightHatchLastPosition;

	float leftHatchDistanceMax;
	float rightHatchDistanceMax;

	DoorHatchUserInterfaceObject leftHatchUI;
	DoorHatchUserInterfaceObject rightHatchUI;

	/// <summary>
	/// Captured at Start as the fully closed alpha that UpdateHatchAlpha scales down.
	/// </summary>
	float originalLeftHatchAlpha, originalRightHatchAlpha;

	bool configuredMaterial;
	/// <summary>
	/// Makes the StartsOpen handling in OnUserInterfaceObjectUpdate run only on the first update.
	/// </summary>
	bool startsOpenCheck;
	bool animatingDoor;
	Vector3 leftHatchVelocity, rightHatchVelocity;

    bool revealing;

    public float DoorTime
    {
    	get { return doorTime; }
    	set { doorTime = value; }
    }

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
    	startsOpenCheck = false;

    	//Constant local values, do not change
    	leftHatchClosedPosition = leftHatchBone.transform.localPosition;
    	rightHatchClosedPosition = rightHatchBone.transform.localPosition;
    	leftHatchOpenedPosition = leftHatchClosedPosition + new Vector3(-0.15f, 0f, 0f);
    	rightHatchOpenedPosition = rightHatchClosedPosition + new Vector3(0.15f, 0f, 0f);

    	//Variables set by the routine that opens and closes the doors.
    	leftHatchRealPosition = leftHatchClosedPosition;
    	rightHatchRealPosition = rightHatchClosedPosition;

    	// Both distances are 0.15 from the fixed offsets; UpdateHatchAlpha divides by them.
    	leftHatchDistanceMax = Vector3.Distance(leftHatchClosedPosition, leftHatchOpenedPosition);
    	rightHatchDistanceMax = Vector3.Distance(rightHatchClosedPosition, rightHatchOpenedPosition);

    	leftHatchUI = leftHatch.GetComponent<DoorHatchUserInterfaceObject>();
    	rightHatchUI = rightHatch.GetComponent<DoorHatchUserInterfaceObject>();

    	Color baseColour = new Color(1.0f, 0.75f, 0.5f);
    	// Disabled doors start with the same grey that SetDoorsToDisabledColour applies, instead
    	// of the warm enabled tint.
    	if(Entity.IsDisabled)
    	{
    		baseColour = new Color(0.25f, 0.25f, 0.25f);
    	}

    	if(configuredMaterial == false)
    	{
    		Material sharedMaterial = leftHatchUI.Renderer.sharedMaterial;
    		// The keyword is set on the left hatch's shared material, so it reaches every renderer
    		// using that material asset.
    		sharedMaterial.EnableKeyword("NO_XRAY");
    		NoiseUISpecialEffect noiseEffect = new NoiseUISpecialEffect(sharedMaterial);
    		this.PlayUISpecialEffect(noiseEffect, false);
		    
		    configuredMaterial = true;
		}

		leftHatchUI.ApplyPerMaterialProperty("_Color", baseColour);
		rightHatchUI.ApplyPerMaterialProperty("_Color", baseColour);

		originalLeftHatchAlpha = leftHatchUI.MaterialBlockAlpha;
		originalRightHatchAlpha = rightHatchUI.MaterialBlockAlpha;	
    }

    public void ColourAsDebugDoor()
    {
		Color baseColour = Color.magenta;

		leftHatchUI.ApplyPerMaterialProperty("_Color", baseColour);
		rightHatchUI.ApplyPerMaterialProperty("_Color", baseColour);
    }

    /// <summary>
    /// Replaces the array unless it already holds exactly two entries, and fetches the hatch
    /// components if this is called before Start has run.
    /// </summary>
    public void GetHatchRendererBounds(ref Bounds[] bounds)
    {
    	if(bounds == null || bounds.Length != 2)
    	{
    		bounds = new Bounds[2];
    	}

    	if(leftHatchUI == null || rightHatchUI == null)
    	{
    		leftHatchUI = leftHatch.GetComponent<DoorHatchUserInterfaceObject>();
	    	rightHatchUI = rightHatch.GetComponent<DoorHatchUserInterfaceObject>();
    	}

    	bounds[0] = leftHatchUI.Renderer.bounds;
    	bounds[1] = rightHatchUI.Renderer.bounds;
    }

    protected override void OnUserInterfaceObjectMouseButtonDown (MouseInputState inputState)
    {
        
    }


    /// <summary>
    /// A call made while the door is already animating starts a coroutine that exits at once.
    /// </summary>
    public void SwitchDoorState(bool instant = false)
	{
		StartCoroutine(ToggleDoorState(instant));
	}

	public bool IsAnimating
	{
		get { return animatingDoor; }
	}

    /// <summary>
    /// The direction comes from the entity's state at the start: the door closes if it is Open and
    /// opens otherwise. The layer drops to default as soon as closing begins, but switches to the
    /// open-doors layer only after opening completes.
    /// </summary>
    IEnumerator ToggleDoorState(bool instant)
    {
    	if(animatingDoor)
    	{
    		yield break;
    	}

    	animatingDoor = true;

    	Vector3 leftHatchTarget = leftHatchOpenedPosition;
    	Vector3 rightHatchTarget = rightHatchOpenedPosition;

    	DoorGameEntity door = Entity;

    	SoundEmitter emitter = GetComponent<SoundEmitter>();

    	SoundEmitter.LowPassSoundEffectModifier lowPass = emitter.GetSoundEffectModifier<SoundEmitter.LowPassSoundEffectModifier>();
    	lowPass.CutOff = 600;
    	lowPass.Resonance = 1f;

    	if(door.DoorState == DoorGameEntity.DoorStates.Open)
    	{
    		leftHatchTarget = leftHatchClosedPosition;
    		rightHatchTarget = rightHatchClosedPosition;

    		emitter.PlaySound<SoundEmitter.LowPassSoundEffectModifier>("CloseDoor", 0, 0.5f, false);

    		this.gameObject.layer = PhysicsExtensions.Layers.DefaultLayer;
    	}
    	else
    	{
    		emitter.PlaySound<SoundEmitter.LowPassSoundEffectModifier>("OpenDoor", 0, 0.5f, false);
    	}

    	// Jumping to the target means the loop normally finishes on its first unpaused frame, so
    	// the state still changes a frame later and not during this call.
    	if(instant)
    	{
    		leftHatchRealPosition = leftHatchTarget;
    		rightHatchRealPosition = rightHatchTarget;
    	}

    	while(true)
    	{
    		if(!TimeManager.IsTimePaused)
    		{
    			// While time is paused the hatches hold still. Higher time rates shorten the
    			// smoothing, for example 0.25 / 2 = 0.125 s, with the speed capped at 5.
    			leftHatchRealPosition = Vector3.SmoothDamp(leftHatchRealPosition, leftHatchTarget, ref leftHatchVelocity, DoorTime / TimeManager.TimeRate, 5f);
    			rightHatchRealPosition = Vector3.SmoothDamp(rightHatchRealPosition, rightHatchTarget, ref rightHatchVelocity, DoorTime / TimeManager.TimeRate, 5f);

    			leftHatchBone.transform.localPosition = leftHatchRealPosition;
    			rightHatchBone.transform.localPosition = rightHatchRealPosition;

    			leftHatchLastPosition = leftHatchRealPosition;
    			rightHatchLastPosition = rightHatchRealPosition;

    			// Only the left hatch is tested, since both travel 0.15 with identical settings
    			// and settle together; snapping then places both exactly on target.
    			if(Vector3.Distance(leftHatchRealPosition, leftHatchTarget) <= 0.005f)
    			{
    				leftHatchRealPosition = leftHatchTarget;
    				rightHatchRealPosition = rightHatchTarget;

    				if(door.DoorState == DoorGameEntity.DoorStates.Closed)
    				{
    					door.DoorState = DoorGameEntity.DoorStates.Open;
    					this.gameObject.layer = PhysicsExtensions.Layers.OpenDoorsLayer;
    					door.OnDoorOpened();
    				}
    				else
    				{
    					door.DoorState = DoorGameEntity.DoorStates.Closed;
    					door.OnDoorClosed();
    				}

    				// Forced, because animatingDoor is about to clear and an unforced call would
    				// no longer update the alpha.
    				UpdateHatchAlpha(true);

    				animatingDoor = false;
    				yield break;
    			}
    		}

    		yield return null;
    	}
    }

    void OnCollisionEnter(Collision collision)
    {
    }

    void OnTriggerEnter(Collider other)
    {

    }

    protected override void OnUserInterfaceObjectUpdate()
    {
    	if(startsOpenCheck == false)
		{
			startsOpenCheck = true;
			if(Entity.StartsOpen)
			{
				SwitchDoorState(true);
				Entity.ManuallyUnlockDoor();
			}
		}

        // When neither hatch is still playing a reveal effect, the reveal ends and the alpha is
        // reapplied.
        if(revealing && (!leftHatchUI.IsUISpecialEffectPlaying<PartitionRevealUISpecialEffect>()
          && !rightHatchUI.IsUISpecialEffectPlaying<PartitionRevealUISpecialEffect>()))
        {
            revealing = false;
            UpdateHatchAlpha(true);
        }
    }

    protected override void OnUserInterfaceDrawGizmos()
    {
    }

    public void PlayRevealDoorsEffect()
    {
        leftHatchUI.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(leftHatch.GetComponent<UserInterfaceObject>()), false);
        rightHatchUI.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(rightHatch.GetComponent<UserInterfaceObject>()), false);
        revealing = true;
    }

    public void PlayDoorExplodeEffect(float magnitude = 0.15f)
    {
		leftHatchUI.PlayUISpecialEffect(new PartitionDestructionUISpecialEffect(leftHatch.GetComponent<UserInterfaceObject>(), magnitude), false);
		rightHatchUI.PlayUISpecialEffect(new PartitionDestructionUISpecialEffect(rightHatch.GetComponent<UserInterfaceObject>(), magnitude), false);
    }

    public bool BeingDestroyed
    {
    	get { return leftHatchUI.IsUISpecialEffectPlaying<PartitionDestructionUISpecialEffect>() 
    		|| rightHatchUI.IsUISpecialEffectPlaying<PartitionDestructionUISpecialEffect>(); }
    }

    public void SetDoorsToEnabledColour()
    {
    	Color baseColour = new Color(1.0f, 0.75f, 0.5f);

    	leftHatchUI.ApplyPerMaterialProperty("_Color", baseColour);
		rightHatchUI.ApplyPerMaterialProperty("_Color", baseColour);
	}

    public void SetDoorsToDisabledColour()
    {
    	Color baseColour = new Color(0.25f, 0.25f, 0.25f);
    	leftHatchUI.ApplyPerMaterialProperty("_Color", baseColour);
		rightHatchUI.ApplyPerMaterialProperty("_Color", baseColour);
	}

    /// <summary>
    /// An existing flash is restarted rather than adding a second one on the same hatch.
    /// </summary>
    public void DoDamageFlash()
    {
    	if(leftHatchUI != null && rightHatchUI != null)
		{
			FlashColourUISpecialEffect leftDamageFlash = leftHatchUI.GetUISpecialEffect<FlashColourUISpecialEffect>();
			if(leftDamageFlash == null)
			{
				leftHatchUI.PlayUISpecialEffect(new FlashColourUISpecialEffect(Color.white), false);
			}
			else
			{
				leftDamageFlash.ResetFlashTime();
			}

			FlashColourUISpecialEffect rightDamageFlash = rightHatchUI.GetUISpecialEffect<FlashColourUISpecialEffect>();
			if(rightDamageFlash == null)
			{
				rightHatchUI.PlayUISpecialEffect(new FlashColourUISpecialEffect(Color.white), false);
			}
			else
			{
				rightDamageFlash.ResetFlashTime();
			}
		}
    }


    /// <summary>
    /// When the door is idle, the settled positions are reapplied to the bones. UpdateHatchAlpha
    /// only acts while the door animates, and the renderers are shown only when the entity is
    /// Visible.
    /// </summary>
    public override void UpdateGameEntityVisibility()
    {
    	if(!IsAnimating)
    	{
    		Vector3 leftHatchCorrectPos = leftHatchLastPosition;
    		Vector3 rightHatchCorrectPos = rightHatchLastPosition;

    		leftHatchCorrectPos = leftHatchRealPosition;
    		rightHatchCorrectPos = rightHatchRealPosition;

    		leftHatchLastPosition = leftHatchCorrectPos;
    		rightHatchLastPosition = rightHatchCorrectPos;

    		leftHatchBone.transform.localPosition = leftHatchCorrectPos;
    		rightHatchBone.transform.localPosition = rightHatchCorrectPos;
    	}

    	UpdateHatchAlpha();

    	bool visible = Entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible;
	    leftHatchUI.Renderer.enabled = visible;
	    rightHatchUI.Renderer.enabled = visible;
    }

    /// <summary>
    /// Alpha grows with the distance from the open position: closed gives the original alpha and
    /// fully open gives the 0.3 floor. For example, with an original alpha of 1 and a hatch 0.075
    /// from open, the alpha is 1 × 0.075 / 0.15 = 0.5.
    /// </summary>
    void UpdateHatchAlpha(bool force = false)
    {
    	if(force || IsAnimating)
    	{
    		float leftAlpha = Mathf.Max(0.3f, originalLeftHatchAlpha * Vector3.Distance(leftHatchLastPosition, leftHatchOpenedPosition) / leftHatchDistanceMax);
    		float rightAlpha = Mathf.Max(0.3f, originalRightHatchAlpha * Vector3.Distance(rightHatchLastPosition, rightHatchOpenedPosition) / rightHatchDistanceMax);

	    	leftHatchUI.ApplyPerMaterialProperty("_Alpha", leftAlpha);
	    	rightHatchUI.ApplyPerMaterialProperty("_Alpha", rightAlpha);
		}
    }
}
