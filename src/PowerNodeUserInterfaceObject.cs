/*
 * Drives the on-screen marker for a power node by scaling a child anchor between two bounds as its
 * displayed power level eases toward the entity's. While undamaged the marker pulses its colour,
 * and while damaged it flickers at random alpha. Every marker shares one cloned material with the
 * TWO_COLOUR keyword, created by whichever starts first, so per-node colour goes through
 * ApplyPerMaterialProperty. A static helper builds routed lines from each powered sentinel, door
 * or power controller to the power node in the same partition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

public class PowerNodeUserInterfaceObject : GameEntityUserInterfaceObject<PowerNodeGameEntity>
{
    /// <summary>
    /// Displayed level, which lags the entity's level at runtime. In edit mode the inspector value
    /// is applied directly through validation.
    /// </summary>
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

    /// <summary>
    /// SmoothDamp state for powerLevel, kept between frames.
    /// </summary>
    private float velocity;

    private float pulseVelocity;

    /// <summary>
    /// Pulse direction: true while nodeAlpha rises toward 1, false while it falls toward 0.
    /// </summary>
    private bool alphaUp;

    private Color powerColour;

    /// <summary>
    /// When undamaged this is the blend weight between 75% and full powerColour. When damaged it is
    /// sent as _Alpha.
    /// </summary>
    private float nodeAlpha = 1f;

    /// <summary>
    /// TimeManager time after which the damaged flicker picks a new alpha.
    /// </summary>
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
            // Clamp01 keeps the scale within the two bounds, so power 0.5 gives the midpoint and
            // 1.7 gives upperBoundScale.
            scaleAnchor.localScale = Vector3.Lerp(lowerBoundScale, upperBoundScale, Mathf.Clamp01(powerLevel));
        }
    }

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        // The first node to start clones its renderer's material, and later nodes reuse that
        // clone.
        if (sharedPowerNodeMaterial == null)
        {
            sharedPowerNodeMaterial = Instantiate(Renderer.sharedMaterial);
            sharedPowerNodeMaterial.EnableKeyword("TWO_COLOUR");
        }
        // The authored colour is read before the material swap, so each node keeps its own tint as
        // powerColour for the update to reapply.
        powerColour = Renderer.sharedMaterial.GetColor("_Color");
        Renderer.sharedMaterial = sharedPowerNodeMaterial;
    }

    protected override void OnUserInterfaceObjectValidate()
    {
        // Edit mode only, so inspector tweaks preview the scale without overriding the smoothed
        // runtime value.
        if (Application.isPlaying)
        {
            return;
        }
        this.UpdatePowerLevel(powerLevel);
    }

    /// <summary>
    /// Returns null when no power nodes exist. Otherwise it maps each powered entity to its line
    /// and skips any entity that is destroyed, has no partition or has no matching node.
    /// </summary>
    public static Dictionary<GameEntity, VectorLine> GenerateSubPowerLines(LocationGameEntity location)
    {
        Dictionary<GameEntity, VectorLine> subPowerLines = new Dictionary<GameEntity, VectorLine>(128);
        List<GameEntity> poweredEntities = new List<GameEntity>(128);
        EntityManager.GetEntitiesOfTypes(poweredEntities, new Type[3]
        {
            typeof(SentinelGameEntity),
            typeof(DoorGameEntity),
            typeof(PowerControllerGameEntity)
        });
        HashSet<PowerNodeGameEntity> powerNodes = new HashSet<PowerNodeGameEntity>(EntityManager.GetEntitiesOfType<PowerNodeGameEntity>());
        if (powerNodes.Count == 0)
        {
            return null;
        }
        // Every line shares the material from the first node's UI object.
        Material material = powerNodes.First().GetUserInterfaceObject<PowerNodeUserInterfaceObject>().subPowerLineMaterial;
        material.renderQueue = 2995;
        PartitionGameEntity entityPartition;
        foreach (GameEntity entity in poweredEntities)
        {
            if (MonoBehaviourBase.IsNullOrDestroyed(entity))
            {
                continue;
            }
            // Doors use the partition they occupy, and the other types are looked up by world
            // position.
            if (entity is DoorGameEntity)
            {
                entityPartition = (entity as IGameEntityHackable).OccupiedPartition;
            }
            else
            {
                entityPartition = location.GetPartitionForWorldPosition(entity.transform.position);
            }
            if (entityPartition == null)
            {
                continue;
            }
            // A node matches when its model position equals the model position of the entity's
            // partition.
            PowerNodeGameEntity node = powerNodes.FirstOrDefault((PowerNodeGameEntity x) =>
            {
                var point = location.WorldToModelPosition(x.transform.position);
                Vector3 position = entityPartition.transform.position;
                return point == location.WorldToModelPosition(position);
            });
            if (node == null)
            {
                continue;
            }
            Vector3 nodePosition = node.transform.position;
            Vector3 targetPosition = entity.transform.position;
            IGameEntityPowered gameEntityPowered = entity as IGameEntityPowered;
            if (gameEntityPowered != null)
            {
                targetPosition += gameEntityPowered.PowerPointWorldOffset;
            }
            // The path runs from the node up to a raised height, across horizontally at that
            // height, then down to the target.
            Vector3[] linePoints = new Vector3[5];
            linePoints[0] = nodePosition;
            if (entity is PowerControllerGameEntity || entity is SentinelGameEntity)
            {
                linePoints[1] = nodePosition + Vector3.up * 0.075f;
            }
            else
            {
                linePoints[1] = nodePosition + Vector3.up * 0.15f;
            }
            linePoints[2] = new Vector3(targetPosition.x, linePoints[1].y, targetPosition.z);
            // When the target differs on both axes, the line bends into an L that runs along the
            // longer axis first. With the node at (0,0,0) and the target at (1,0,3), point 2
            // becomes (0,h,3) and point 3 becomes (1,h,3).
            if (nodePosition.x != targetPosition.x && nodePosition.z != targetPosition.z)
            {
                linePoints[3] = linePoints[2];
                Vector3 offset = new Vector3(Mathf.Abs(nodePosition.x - targetPosition.x), 0f, Mathf.Abs(nodePosition.z - targetPosition.z));
                if (offset.x < offset.z)
                {
                    linePoints[2].x = nodePosition.x;
                }
                else
                {
                    linePoints[2].z = nodePosition.z;
                }
            }
            else
            {
                linePoints[3] = targetPosition;
            }
            linePoints[4] = targetPosition;
            VectorLine vectorLine = new VectorLine("Sub power line: " + entity.name, linePoints, material, 5f, LineType.Continuous, Joins.Fill);
            vectorLine.renderCamera = CameraManager.Camera;
            vectorLine.continuousTexture = true;
            vectorLine.vectorObject.transform.parent = NodeGameEntity.GetNodeAnchor<PowerNodeGameEntity>().transform;
            subPowerLines.Add(entity, vectorLine);
        }
        return subPowerLines;
    }

    protected override void OnUserInterfaceObjectUpdate()
    {
        if (enableDebug)
        {
            base.gameObject.name = $"PowerNode: {Entity.PowerLevel}";
        }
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
                        base.gameObject.SetActive(false);
                        break;
                    }
            }
        }
        float power = Entity.PowerLevel;
        if (powerLevel != power)
        {
            // SmoothDamp takes about 0.25s and snaps within 0.01, so the inequality check stops
            // and scaling ends.
            powerLevel = Mathf.SmoothDamp(powerLevel, power, ref velocity, 0.25f);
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
                // The smooth time 1.05 - powerLevel makes the pulse faster with more power: 1.05s
                // at power 0 and 0.05s at power 1.
                nodeAlpha = Mathf.SmoothDamp(nodeAlpha, 1f, ref pulseVelocity, 1.05f - powerLevel);
                if (Mathf.Abs(nodeAlpha - 1f) <= 0.01f)
                {
                    alphaUp = false;
                }
            }
            else
            {
                nodeAlpha = Mathf.SmoothDamp(nodeAlpha, 0f, ref pulseVelocity, 1.05f - powerLevel);
                if (Mathf.Abs(nodeAlpha) <= 0.01f)
                {
                    alphaUp = true;
                }
            }
        }
        else
        {
            // While damaged, only _Alpha is sent, and it is re-randomised to 0.4–0.95 every
            // 0.1–0.2s.
            ApplyPerMaterialProperty("_Alpha", nodeAlpha);
            if (TimeManager.Time > damageDelay)
            {
                nodeAlpha = UnityEngine.Random.Range(0.4f, 0.95f);
                damageDelay = TimeManager.Time + UnityEngine.Random.Range(0.1f, 0.2f);
            }
        }
    }
}
