using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

/// <summary>
/// Drives a power node's visuals: scale follows a smoothed power level, colour pulses while healthy
/// and alpha flickers while damaged.
/// </summary>
public class PowerNodeUserInterfaceObject : GameEntityUserInterfaceObject<PowerNodeGameEntity>
{
    [SerializeField, Range(0, 1)]
    private float powerLevel = 0.5f;

    [SerializeField]
    private Transform scaleAnchor;

    [SerializeField]
    private Transform baseAnchor;

    [SerializeField]
    private Vector3 lowerBoundScale;

    [SerializeField]
    private Vector3 upperBoundScale;

    [SerializeField]
    private Material subPowerLineMaterial;

    private static Material sharedPowerNodeMaterial;

    public bool enableDebug;

    private bool nodeTypeSet;

    private float velocity;

    private float pulseVelocity;

    private bool alphaUp;

    private Color powerColour;

    private float nodeAlpha = 1f;

    private float damageDelay;

    public void SetAsMinorNode()
    {
    }

    public void SetAsMajorNode()
    {
    }

    public void UpdatePowerLevel(float power)
    {
        powerLevel = power;
        if (scaleAnchor != null)
        {
            // Power is clamped only here, so values outside 0..1 still store but scale stays
            // between the two bounds.
            scaleAnchor.localScale = Vector3.Lerp(lowerBoundScale, upperBoundScale, Mathf.Clamp01(powerLevel));
        }
    }

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        // One material is shared by every node, so it is created once per run from the first
        // node's material.
        if (sharedPowerNodeMaterial == null)
        {
            sharedPowerNodeMaterial = Instantiate(Renderer.sharedMaterial) as Material;
            sharedPowerNodeMaterial.EnableKeyword("TWO_COLOUR");
        }
        // Colour is read before the swap so each node keeps its own base colour for the pulse.
        powerColour = Renderer.sharedMaterial.GetColor("_Color");
        Renderer.sharedMaterial = sharedPowerNodeMaterial;
    }

    protected override void OnUserInterfaceObjectValidate()
    {
        // Validation previews scale in the editor only; at runtime Update drives it.
        if (Application.isPlaying)
        {
            return;
        }
        this.UpdatePowerLevel(powerLevel);
    }

    /// <summary>
    /// Builds one orthogonal line per sentinel, door or controller, from the power node at its
    /// partition. Returns null when the level has no power nodes.
    /// </summary>
    public static Dictionary<GameEntity, VectorLine> GenerateSubPowerLines(LocationGameEntity location)
    {
        Dictionary<GameEntity, VectorLine> dictionary = new Dictionary<GameEntity, VectorLine>(128);
        List<GameEntity> list = new List<GameEntity>(128);
        EntityManager.GetEntitiesOfTypes(list, new Type[3]
        {
            typeof(SentinelGameEntity),
            typeof(DoorGameEntity),
            typeof(PowerControllerGameEntity)
        });
        HashSet<PowerNodeGameEntity> hashSet = new HashSet<PowerNodeGameEntity>(EntityManager.GetEntitiesOfType<PowerNodeGameEntity>());
        if (hashSet.Count == 0)
        {
            return null;
        }
        // The material comes from the first node in the set, and its render queue is changed on
        // that shared asset.
        Material material = hashSet.First().GetUserInterfaceObject<PowerNodeUserInterfaceObject>().subPowerLineMaterial;
        material.renderQueue = 2995;
        PartitionGameEntity entityPartition;
        foreach (GameEntity item in list)
        {
            if (MonoBehaviourBase.IsNullOrDestroyed(item))
            {
                continue;
            }
            // Doors use their occupied partition instead of a position lookup.
            if (item is DoorGameEntity)
            {
                entityPartition = (item as IGameEntityHackable).OccupiedPartition;
            }
            else
            {
                Transform transform = item.transform;
                entityPartition = location.GetPartitionForWorldPosition(transform.position);
            }
            if (entityPartition == null)
            {
                continue;
            }
            // A node matches when its model position equals the partition's model position; the
            // first match wins.
            PowerNodeGameEntity node = hashSet.FirstOrDefault((PowerNodeGameEntity x) =>
            {
                var point = location.WorldToModelPosition(x.transform.position);
                Vector3 position = entityPartition.transform.position;
                return point == location.WorldToModelPosition(position);
            });
            if (node == null)
            {
                continue;
            }
            Vector3 position2 = node.transform.position;
            Transform transform2 = item.transform;
            Vector3 position3 = transform2.position;
            IGameEntityPowered gameEntityPowered = item as IGameEntityPowered;
            if (gameEntityPowered != null)
            {
                position3 += gameEntityPowered.PowerPointWorldOffset;
            }
            // Five points: node, lift above node, corner(s), target. For example node at (0,0,0)
            // and target at (2,0,1) gives a rise to y 0.15 for a door, then a corner at x 0 or z 0
            // along the smaller offset.
            Vector3[] array = new Vector3[5];
            array[0] = position2;
            if (item is PowerControllerGameEntity || item is SentinelGameEntity)
            {
                array[1] = position2 + Vector3.up * 0.075f;
            }
            else
            {
                array[1] = position2 + Vector3.up * 0.15f;
            }
            array[2] = new Vector3(position3.x, array[1].y, position3.z);
            // Only a diagonal offset needs two corners; an aligned target uses a straight run,
            // with the target repeated as the last two points.
            if (position2.x != position3.x && position2.z != position3.z)
            {
                array[3] = array[2];
                Vector3 vector = new Vector3(Mathf.Abs(position2.x - position3.x), 0f, Mathf.Abs(position2.z - position3.z));
                if (vector.x < vector.z)
                {
                    array[2].x = position2.x;
                }
                else
                {
                    array[2].z = position2.z;
                }
            }
            else
            {
                array[3] = position3;
            }
            array[4] = position3;
            VectorLine vectorLine = new VectorLine("Sub power line: " + item.name, array, material, 5f, LineType.Continuous, Joins.Fill);
            vectorLine.renderCamera = CameraManager.Camera;
            vectorLine.continuousTexture = true;
            vectorLine.vectorObject.transform.parent = NodeGameEntity.GetNodeAnchor<PowerNodeGameEntity>().transform;
            // Add throws if the same entity shows up twice in the list.
            dictionary.Add(item, vectorLine);
        }
        return dictionary;
    }

    protected override void OnUserInterfaceObjectUpdate()
    {
        if (enableDebug)
        {
            base.gameObject.name = $"PowerNode: {Entity.PowerLevel}";
        }
        // nodeTypeSet is never set to true, so this switch runs every frame.
        if (!nodeTypeSet)
        {
            switch (Entity.NodeType)
            {
                case NodeGameEntity.Node<UnityEngine.Point>.NodeTypes.Major:
                    {
                        SetAsMajorNode();
                        break;
                    }
                case NodeGameEntity.Node<UnityEngine.Point>.NodeTypes.Minor:
                    {
                        SetAsMinorNode();
                        break;
                    }
                case NodeGameEntity.Node<UnityEngine.Point>.NodeTypes.Connection:
                    {
                        // Connection nodes are hidden.
                        base.gameObject.SetActive(false);
                        break;
                    }
            }
        }
        float power = Entity.PowerLevel;
        if (powerLevel != power)
        {
            powerLevel = Mathf.SmoothDamp(powerLevel, power, ref velocity, 0.25f);
            // Snaps once within 0.01 so SmoothDamp, which only approaches asymptotically, stops
            // updating the scale.
            if (Mathf.Abs(powerLevel - power) <= 0.01f)
            {
                powerLevel = power;
            }
            UpdatePowerLevel(powerLevel);
        }
        if (!Entity.IsDamaged)
        {
            ApplyPerMaterialProperty("_Color", Color.Lerp(powerColour * 0.75f, powerColour, nodeAlpha));
            if (alphaUp)
            {
                // Pulse time is 1.05 minus power, so a full node pulses in about 0.05 s and an
                // empty one in about 1.05 s; the 0.05 keeps the time above zero.
                nodeAlpha = Mathf.SmoothDamp(nodeAlpha, 1f, ref pulseVelocity, 1.05f - powerLevel);
                if (Mathf.Abs(nodeAlpha - 1f) <= 0.01f)
                {
                    alphaUp = false;
                }
            }
            else
            {
                nodeAlpha = Mathf.SmoothDamp(nodeAlpha, 0f, ref pulseVelocity, 1.05f - powerLevel);
                // Reverses direction within 0.01 of the end, because SmoothDamp never reaches the
                // target exactly.
                if (Mathf.Abs(nodeAlpha) <= 0.01f)
                {
                    alphaUp = true;
                }
            }
        }
        else
        {
            ApplyPerMaterialProperty("_Alpha", nodeAlpha);
            // While damaged, alpha jumps to a random 0.4 to 0.95 every 0.1 to 0.2 s.
            if (TimeManager.Time > damageDelay)
            {
                nodeAlpha = UnityEngine.Random.Range(0.4f, 0.95f);
                damageDelay = TimeManager.Time + UnityEngine.Random.Range(0.1f, 0.2f);
            }
        }
    }
}
