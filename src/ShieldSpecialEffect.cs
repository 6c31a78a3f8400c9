/*
 * Draws a shield bubble around a target agent and, when the source is a different agent, a
 * three-point line from source to target. Materials, lines and a property block live in static
 * pools shared by every shield. Initialise takes a material for the material name and a line from
 * these pools, or creates them, and CleanUp pushes them back, so each shield must go through the
 * base Destroy to return its resources. Each render checks that the location, source and target
 * still exist, updates the line and reads pulse values from the target's interface object. It then
 * draws the bubble, sized by ShieldStrength, with its alpha set by ShieldRange and the pulse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Vectrosity;

public class ShieldSpecialEffect : SpecialEffect
{
    private const float shieldLineWidth = 10.0f;

    /// <summary>
    /// One stack of material copies per material name; ordinal comparison matches names exactly,
    /// character by character.
    /// </summary>
    private static Dictionary<string, Stack<Material>> shieldMaterials = new Dictionary<string, Stack<Material>>(StringComparer.Ordinal);
    private static MaterialPropertyBlock propertyBlock;
    private static Stack<VectorLine> shieldLines;
    /// <summary>
    /// Black marks the colour as not yet computed; Initialise replaces it with a cyan-white blend
    /// on first use.
    /// </summary>
    private static Color altShieldColour = Color.black;

    private Mesh quadMesh;
    private Vector3[] quadMeshVerts;
    private AgentGameEntity shieldSource;
    private AgentGameEntity shieldTarget;
    private Material shieldMaterial;
    private VectorLine shieldLine;
    private MeshRenderer shieldLineRenderer;
    /// <summary>
    /// Starts true and is set again when ShieldStrength changes, so the quad is rescaled only on
    /// the render after a change.
    /// </summary>
    private bool updateMesh = true;
    private float shieldStrength = 1.0f;
    private float shieldRange = 1.0f;
    private bool isSelfShield;
    
    

    private string materialName = "ShieldMaterial";

	public ShieldSpecialEffect(AgentGameEntity source, AgentGameEntity target, string shieldMaterialName = null)
    {
	    this.shieldSource = source;
	    this.shieldTarget = target;
        IsBroken = false;

        if(shieldMaterialName != null)
        {
            materialName = shieldMaterialName;
        }

	    Initialise();
    }

    public float ShieldStrength
    {
        get
        {
            return shieldStrength;
        }
        set
        {
            // The stored strength is clamped to 0..1, and a change marks the mesh for rescaling on
            // the next render.
            if(shieldStrength != value)
            {
                updateMesh = true;
            }
            shieldStrength = Mathf.Clamp01(value);
        }
    }

    public float ShieldRange
    {
	    get
	    {
		    return shieldRange;
	    }
	    set
	    {
		    shieldRange = Mathf.Clamp01(value);
	    }
    }

    public bool IsBroken
    {
        get;
        set;
    }

    protected override void Initialise()
    {
        // The base constructor's call comes before source and target are set; only the
        // constructor's own call takes the pooled quad, material and line.
        if(shieldSource == null)
        {
            return;
        }

        if(propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        Stack<Material> stackOfShieldMaterials;
        if(!shieldMaterials.TryGetValue(materialName, out stackOfShieldMaterials))
        {
            stackOfShieldMaterials = new Stack<Material>(8);
            shieldMaterials.Add(materialName, stackOfShieldMaterials);
        }

        if(stackOfShieldMaterials.Count == 0)
        {
            // An empty pool creates a new copy of the named material, so a material is held by one
            // shield at a time until it is pushed back.
            shieldMaterial = UnityEngine.Object.Instantiate(SpecialEffectsManager.GetMaterial(materialName));
        }
        else
        {
            shieldMaterial = stackOfShieldMaterials.Pop();
        }

        if(shieldLines == null)
        {
            shieldLines = new Stack<VectorLine>(8);
        }

        if(altShieldColour == Color.black)
        {
            altShieldColour = Color.Lerp(UserInterfaceManager.Colours.Cyan, UserInterfaceManager.Colours.White, 0.4f);
        }

        quadMesh = SpecialEffectsManager.GetQuadMesh();
	    quadMeshVerts = quadMesh.vertices;
        // Starting strength at 0.001 makes the bubble begin near its smallest size: Lerp(0.35,
        // 0.55, 0.001) is about 0.3502.
        shieldStrength = 0.001f;
	    MeshUtilities.ScaleMesh(ref quadMesh, quadMeshVerts, Mathf.Lerp(0.35f, 0.55f, shieldStrength));

        // A self shield has no line; shieldLine stays null, which RenderEffect and CleanUp both
        // test.
        isSelfShield = (shieldTarget == shieldSource);
        if(!isSelfShield)
        {
            if(shieldLines.Count > 0)
            {
                shieldLine = shieldLines.Pop();
                // A pooled line keeps its old points, so all three are reset: source, then target,
                // then the midpoint between them.
                shieldLine.points3[0] = shieldSource.transform.position;
                shieldLine.points3[2] = shieldTarget.transform.position;
                shieldLine.points3[1] = Vector3.Lerp(shieldLine.points3[0], shieldLine.points3[2], 0.5f);
            }
            else
            {
                Material lineMaterial = SpecialEffectsManager.GetMaterial("ShieldLineMaterial");
                shieldLine = new VectorLine("Shield line", new Vector3[]
                                                            {
                                                                shieldSource.transform.position,
                                                                Vector3.Lerp(shieldSource.transform.position, shieldTarget.transform.position, 0.5f),
                                                                shieldTarget.transform.position
                                                            },
                                                            lineMaterial,
                                                            shieldLineWidth,
                                                            LineType.Continuous,
                                                            Joins.None);
                shieldLine.renderCamera = CameraManager.Camera;
                shieldLine.continuousTexture = true;
                shieldLine.smoothWidth = true;
                shieldLine.SetWidth(25.0f, 1);

                shieldLine.AttachToVectorLineHolder();
            }
            shieldLineRenderer = shieldLine.vectorObject.renderer as MeshRenderer;
        }
    }

    protected override void RenderEffect(float deltaTime)
    {
	    // Until the location is loaded, the shield neither renders nor is destroyed.
	    if(!LocationGameEntity.IsLocationLoaded)
	    {
		    return;
	    }

        // Unity's overloaded bool conversion treats a destroyed target as false, so this catches
        // destroyed objects as well as null.
        if(!shieldTarget)
        {
            Destroy();
            return;
        }

	    // A self shield ends when its wearer dies; any shield also ends when its source is
	    // destroyed or dead, below.
	    if(this.isSelfShield && this.shieldTarget.IsDead)
	    {
		    Destroy();
		    return;
	    }

	    if(!this.shieldSource || this.shieldSource.IsDead)
	    {
		    Destroy();
		    return;
	    }

        // The pause check comes after the teardown checks, so shields of dead or destroyed agents
        // are still removed while time is paused.
        if(TimeManager.IsTimePaused)
        {
            return;
        }

        DeadnautAgentGameEntity targetDeadnaut = shieldTarget as DeadnautAgentGameEntity;
        EnemyAgentGameEntity targetEnemy = shieldTarget as EnemyAgentGameEntity;
        
        if(shieldLine != null)
        {
            shieldLine.active = !IsBroken;
            if(!IsBroken)
            {
                // The line's alpha follows ShieldRange, and lines to enemy targets are tinted red.
                propertyBlock.Clear();
                propertyBlock.AddFloat("_Alpha", shieldRange);
                if(this.shieldTarget is EnemyAgentGameEntity)
                {
                    propertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Red);
                }
                shieldLineRenderer.SetPropertyBlock(propertyBlock);

                shieldLine.points3[0] = shieldSource.transform.position;
                shieldLine.points3[2] = shieldTarget.transform.position;
                shieldLine.points3[1] = Vector3.Lerp(shieldLine.points3[0], shieldLine.points3[2], 0.5f);
                shieldLine.Draw3D();
            }
        }

        // Pulse 1 and no UV offset are the defaults when the target is neither a deadnaut nor an
        // enemy.
        float pulse = 1.0f;
        Vector2 pulseUvModifier = Vector2.zero;
        if(targetDeadnaut != null)
        {
            DeadnautAgentUserInterfaceObject dui = shieldTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
            dui.GetPulseValues(out pulse, out pulseUvModifier);
        }
        else if(targetEnemy != null)
        {
            EnemyAgentUserInterfaceObject eui = shieldTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>();
            eui.GetPulseValues(out pulse, out pulseUvModifier);
        }

        // Set up our property block. This allows us to set material properties, such as the shield's alpha,
        // without having to create (potentially hundreds of) new materials - and without changing the base object.
        propertyBlock.Clear();
        // A self shield uses a fixed alpha of 0.75; a shield from another agent fades with pulse
        // and strength, so pulse 1 and strength 0.5 give 1 × 1.1 × 0.5 = 0.55. Only deadnaut
        // targets get a colour override; enemy bubbles keep the material's own colour.
        if(isSelfShield)
        {
            if(shieldTarget is DeadnautAgentGameEntity)
            {
                propertyBlock.AddColor("_Color", altShieldColour);
            }
            propertyBlock.AddFloat("_Alpha", 0.75f);
        }
        else
        {
            if(shieldTarget is DeadnautAgentGameEntity)
            {
                propertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Cyan);
            }
            propertyBlock.AddFloat("_Alpha", ((pulse * 1.1f) * shieldStrength));
        }

        propertyBlock.AddFloat("_RandomX", pulseUvModifier.x);
        propertyBlock.AddFloat("_RandomY", pulseUvModifier.y);

        if(updateMesh)
        {
            // This value is a bit of a fudge, as we need to figure out [somehow] exactly how big of a radius to make the shield.
            MeshUtilities.ScaleMesh(ref quadMesh, quadMeshVerts, Mathf.Lerp(0.35f, 0.55f, shieldStrength));
            updateMesh = false;
        }

        Graphics.DrawMesh(quadMesh, shieldTarget.transform.position, Quaternion.identity, shieldMaterial, 0, CameraManager.Camera, 0, propertyBlock);
    }

    protected override void CleanUp()
    {
        // The line is deactivated before it is pushed, so a pooled line stays hidden until a new
        // shield pops it and repositions it.
        if(shieldLine != null)
        {
            shieldLine.active = false;
            shieldLines.Push(shieldLine);
            shieldLine = null;
        }
	    // Release the quad mesh, so it can be used again.
	    SpecialEffectsManager.ReleaseQuadMesh(quadMesh);

        // Returns the material to the stack for its name, so the next shield using that name
        // reuses it instead of creating a copy.
        Stack<Material> stackOfShieldMaterials;
        if(!shieldMaterials.TryGetValue(materialName, out stackOfShieldMaterials))
        {
            stackOfShieldMaterials = new Stack<Material>(8);
            shieldMaterials.Add(materialName, stackOfShieldMaterials);
        }
        stackOfShieldMaterials.Push(shieldMaterial);
        shieldMaterial = null;
    }
}
