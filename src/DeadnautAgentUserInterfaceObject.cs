/*
 * Draws the on-screen overlay for one agent entity: a floating surname label, a suit-type icon
 * beside it, and a power ring on the ground beneath it. Start shares the serialized ring mesh and
 * bar material through static fields, creates the UI effects, and schedules two timers. Each late
 * update positions the label first, so its measured width in nameLength is ready when the suit
 * icon is placed to its left; it then draws the icon and the ring with Graphics.DrawMesh. A
 * portrait texture and a portrait view control can be supplied in either order, and whichever
 * arrives second loads the image.
 */
using System;
using UnityEngine;
using Vectrosity;

public class DeadnautAgentUserInterfaceObject : AgentUserInterfaceObject<DeadnautAgentGameEntity> 
{
	Texture2D linkedPortraitTexture;

	[SerializeField]
	TMPro.TextMeshPro floatingNameText;
	/// <summary>
	/// Static block shared by every instance: within one late update it carries the label's face
	/// colour and then the ring's values, and each user clears it before filling it so values from
	/// one use do not carry into the next.
	/// </summary>
	static MaterialPropertyBlock sharedPropertyBlock;

	MeshRenderer floatingTextRenderer;
	Color startingFaceColour;
	Color faceAlphaColour;

	[SerializeField]
	Mesh ringMesh;
	static Mesh sharedRingMesh;

	[SerializeField]
	Material powerBarMaterial;
	static Material sharedPowerBarMaterial;

	[SerializeField]
	Material suitTypeMaterial;

	[SerializeField]
	Texture2D weaponSuitTexture;
	[SerializeField]
	Texture2D shieldSuitTexture;
	[SerializeField]
	Texture2D techSuitTexture;
	[SerializeField]
	Texture2D sensorSuitTexture;

	PulseUISpecialEffect pulseEffect;
	ShieldSpecialEffect shieldEffect;
	PingSpecialEffect pingEffect;
	AgentDisconnectUISpecialEffect disconnectEffect;
	BuffDebuffUISpecialEffect buffEffect;

	VectorLine orderPathLine;

	PortraitViewControl linkedPortraitViewControl;

	static MaterialPropertyBlock agentMaterialBlock;
	static Mesh suitMesh;

	/// <summary>
	/// Stays -1 until Start resolves the "_FaceColor" shader property id.
	/// </summary>
	int colourID = -1;
	/// <summary>
	/// Packed into the ring shader's _Values: x is passive power, y is smoothed reserve, z is the
	/// recharge rate, and w is active power, with x, y and w divided by 100.
	/// </summary>
	Vector4 powerValues = new Vector4();
	Vector4 powerValueVelocity = new Vector4();
	/// <summary>
	/// Width of the name label in UI-world units, measured by PositionFloatingText and used to
	/// shift the suit icon left.
	/// </summary>
	float nameLength;
	WorldCircleBarUserInterfaceObject ringBar;

	public Texture2D LinkedPortraitTexture
	{
		get { return linkedPortraitTexture; }
	}

	/// <summary>
	/// If no control is linked yet, SetLinkedPortraitViewControl loads the texture later, taking
	/// its edit data from the model's portrait filename rather than from imageData.
	/// </summary>
	public void AssignPortraitTexture(Texture2D texture, Vector4 imageData)
	{
		linkedPortraitTexture = texture;
		if(linkedPortraitViewControl != null)
		{
			linkedPortraitViewControl.LoadImage(linkedPortraitTexture);
            linkedPortraitViewControl.SetImageEditData(imageData);
        }
	}

	/// <summary>
	/// Looks up the equipped SUIT slot and maps its label to one of four serialized textures;
	/// returns null when there is no model, no suit, or a label outside those four.
	/// </summary>
	public Texture2D GetCurrentSuitTexture()
	{
		DeadnautAgentGameModel model = Entity.GetGameModel<DeadnautAgentGameModel>();
		Texture2D ret = null;
		
        if (model != null)
        {
			ArtifactGameModel suit;
			ArtifactTemplateManager.EquipTypes suitType = ArtifactTemplateManager.EquipTypes.SUIT;
            model.EquippedItems.TryGetValue(suitType, out suit);
			if (suit != null)
			{
				if (suit.EquipmentLabel == EquipmentLabels.WPN_SUIT)
				{
					ret = weaponSuitTexture;
				}
				else if (suit.EquipmentLabel == EquipmentLabels.TECH_SUIT)
				{	
					ret = techSuitTexture;
				}
				else if (suit.EquipmentLabel == EquipmentLabels.SENS_SUIT)
				{	
					ret = sensorSuitTexture;
				}
				else if (suit.EquipmentLabel == EquipmentLabels.SHIELD_SUIT)
				{	
					ret = shieldSuitTexture;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Falls back to full alpha and zero offset while no pulse effect exists, for example before
	/// Start has run.
	/// </summary>
	public void GetPulseValues(out float alpha, out Vector2 random)
	{
		alpha = 1f;
		random = Vector2.zero;
		if(pulseEffect != null)
		{
			pulseEffect.GetPulseValues(out alpha, out random);
		}
	}

	public PortraitViewControl LinkPortraitViewControl
	{
		get { return linkedPortraitViewControl; }
	}

	public void SetLinkedPortraitViewControl(PortraitViewControl portrait)
	{
		linkedPortraitViewControl = portrait;

		if(linkedPortraitTexture != null)
		{
			linkedPortraitViewControl.LoadImage(linkedPortraitTexture);
			string filename = string.Empty;
			Vector4 editData = new Vector4(1f, 1f, 0f, 0f);

			CharacterGenerationGameState.ParsePortraitFilename(Entity.GetGameModel<DeadnautAgentGameModel>().PortraitFileName, out filename, out editData);
			linkedPortraitViewControl.SetImageEditData(editData);
		}
	}

	protected override void OnAgentUserInterfaceObjectStart()
	{
		// The first instance to start hands its serialized material and mesh to the static fields
		// and drops its own references; later instances keep theirs, but every ring is drawn with
		// the shared ones.
		if(sharedPowerBarMaterial == null)
		{
			sharedPowerBarMaterial = powerBarMaterial;
			powerBarMaterial = null;
		}

		if(sharedRingMesh == null)
		{
			sharedRingMesh = ringMesh;
			ringMesh = null;
		}

		if(sharedPropertyBlock == null)
		{
			sharedPropertyBlock = new MaterialPropertyBlock();
		}

		// A per-agent copy keeps changes to this renderer's material off the shared asset.
		Renderer.material = GameObject.Instantiate(Renderer.sharedMaterial);

		// RenderSuitTexture also reads this pulse every frame for the icon's alpha.
		pulseEffect = new PulseUISpecialEffect(0.05f);
		PlayUISpecialEffect(pulseEffect, false);

		buffEffect = new BuffDebuffUISpecialEffect();
		PlayUISpecialEffect(buffEffect, true);

		disconnectEffect = new AgentDisconnectUISpecialEffect();
		PlayUISpecialEffect(disconnectEffect, true);

		floatingTextRenderer = floatingNameText.renderer as MeshRenderer;
		startingFaceColour = floatingNameText.faceColor;
		faceAlphaColour = startingFaceColour;
		colourID = Shader.PropertyToID("_FaceColor");

		// Both timers call methods by string name, so renaming SetFloatingName or
		// CheckForItemVisualsEffect silently stops them.
		Invoke("SetFloatingName", 0.1f);

		InvokeRepeating("CheckForItemVisualsEffect", 0.1f, 0.1f);
	}

	protected override void OnAgentUserInterfaceObjectLateUpdate()
	{
		PositionFloatingText();
		RenderSuitTexture();
		RenderPowerRing();
	}

	



	void RenderSuitTexture()
	{
		// !this uses Unity's overloaded equality and is true once the object is destroyed; because
		// DrawMesh only draws for one frame, the icon disappears while time is paused.
		if(!this || Entity.IsDead || TimeManager.IsTimePaused)
		{
			return;
		}

		if(agentMaterialBlock == null)
		{
			agentMaterialBlock = new MaterialPropertyBlock();
		}

		if(suitMesh == null)
		{
			//Drawing this (5) size offset as an 18% scaled mesh quad (50 = 50mm = 0.18 scale)
			suitMesh = SpecialEffectsManager.GetQuadMesh();
			MeshUtilities.ScaleMesh(ref suitMesh, null, 0.18f);
		}

		agentMaterialBlock.Clear();


		float alpha = 0f;
		Vector2 random = Vector2.zero;

		if(pulseEffect == null)
		{
			return;
		}

		pulseEffect.GetPulseValues(out alpha, out random);
		agentMaterialBlock.AddFloat("_Alpha", alpha);

		Texture2D tex = GetCurrentSuitTexture();
		if(tex != null)
		{
			agentMaterialBlock.AddTexture("_MainTex", tex);
		}

		// The agent's position is projected through the main camera to the screen and back through
		// the UI camera, then raised 0.13 like the label and shifted left by half the label width
		// plus 0.07; for example, a 0.5-wide name puts the icon 0.32 left of the agent.
		Vector3 screenPos = CameraManager.Camera.WorldToScreenPoint(transform.position);
		screenPos = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPos);
		screenPos.y += (0.13f);
		screenPos.x -= (nameLength * 0.5f + 0.07f);
		screenPos.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;

		Graphics.DrawMesh(suitMesh, screenPos, Quaternion.identity, suitTypeMaterial, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera, 0, agentMaterialBlock);
	}

	void RenderPowerRing()
	{
		// Ring sits at ground height, and the 90° X rotation turns a mesh built in the XY plane
		// flat onto the ground.
		Vector3 pos = transform.position;
		pos.y = 0f;

		sharedPropertyBlock.Clear();
		Vector4 curValues = new Vector4(Entity.PassivePower / 100f, Entity.CurrentReserve / 100f);
		powerValues.x = curValues.x;
		// Reserve eases toward its target over 0.25 s and snaps once within 0.01; for example, a
		// reserve of 50 targets 0.5, and a smoothed 0.495 snaps to 0.5.
		powerValues.y = Mathf.SmoothDamp(powerValues.y, curValues.y, ref powerValueVelocity.y, 0.25f);
		if(Entity.Activities != null)
		{
			// When Activities is null, z keeps its previous value.
			powerValues.z = Entity.Activities.GetPerformingActivity<SuitRechargeActivity>().RealRechargeRate;
		}
		powerValues.w = Entity.ActivePower / 100f;

		if(Mathf.Abs(powerValues.y - curValues.y) <= 0.01f)
		{
			powerValues.y = curValues.y;
		}

		sharedPropertyBlock.AddVector("_Values", powerValues);
		
		Graphics.DrawMesh(sharedRingMesh, pos, Quaternion.Euler(90f, 0f, 0f), sharedPowerBarMaterial, 0, CameraManager.Camera, 0, sharedPropertyBlock);
	}

	void CheckForItemVisualsEffect()
	{
		// Polled every 0.1 s; the shield effect is created once and is not removed here if the
		// shield is later unequipped.
		ArtifactGameModel shield = Entity.GetEquippedShield();
		if(shield != null)
		{
			if(shieldEffect == null)
			{
				shieldEffect = new ShieldSpecialEffect(Entity, Entity, "ShieldAlternateMaterial");
				shieldEffect.ShieldStrength = 0.4f;
				shieldEffect.Play();
			}
		}
	}

	public void DoPassivePing()
	{
		if(Entity.IsDead)
		{
			return;
		}

		ArtifactGameModel ping = Entity.GetPassiveItemUsedForAction(ActionManager.ACTIONS.PING);

		//Play passive ping
		if(ping != null)
		{
			// A new ping is created only when none exists or the previous one has been destroyed,
			// so repeated calls do not stack pings.
			if(pingEffect == null || pingEffect.IsDestroyed)
			{	
				pingEffect = new PingSpecialEffect(transform.position, Entity, LocationGameEntity.CurrentLocation, true);
				pingEffect.Play();
			}
		}
	}

	

	void PositionFloatingText()
	{
		Vector3 screenPos = CameraManager.Camera.WorldToScreenPoint(transform.position);
		Vector3 worldPos = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPos);
		worldPos.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
		worldPos.y += (0.13f);
		floatingNameText.transform.position = worldPos;

		sharedPropertyBlock.Clear();
		// The label fades with the base class's MaterialBlockAlpha through a property block, so
		// the text material is not duplicated.
		faceAlphaColour.a = MaterialBlockAlpha;
		sharedPropertyBlock.AddColor(colourID, faceAlphaColour);

		floatingTextRenderer.SetPropertyBlock(sharedPropertyBlock);

		// Measured after positioning and read by RenderSuitTexture later in the same late update.
		nameLength = floatingNameText.bounds.size.x;
	}

	void SetFloatingName()
	{
		string surname = string.Empty;
		// Keeps retrying every 0.05 s for as long as the surname is unavailable.
		if(Entity.TryGetSurname(out surname) == false)
		{
			Invoke("SetFloatingName", 0.05f);
		}
		else
		{
			floatingNameText.text = surname.ToUpper();
		}
	}



	public void ShowRingProgressBarForSeconds(float timeToComplete)
	{
	}

	public float Health { get { return Entity.Health; } }

	public float MaximumHealth { get { return Entity.MaximumHealth; } }

    public float Stability
    {
        get
        {
            // Reports full stability while no location is loaded.
            if(LocationGameEntity.IsLocationLoaded == false)
			{
				return 1f;
			}

			return Entity.GetStability();
        }
    }		
}
