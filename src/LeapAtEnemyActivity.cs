/*
 * Makes an agent hop a short distance onto or beside a target point, drawing a ground shadow under
 * it. On its first update the activity validates range and line of sight and picks a free landing
 * cell, then animates a three-phase arc over later updates. CanLeapAtTarget offers the same checks
 * to callers ahead of time, with extra range limits for some enemy variants. Once the leap ends,
 * OnEnd nudges the agent off a cell someone else holds and always queues
 * PreventLeapAtEnemyActivity, which both the update and CanLeapAtTarget refuse to leap through.
 */
using System.Collections.Generic;
using System.Linq;
using Combat;
using UnityEngine;

public class LeapAtEnemyActivity : Activity<AgentGameEntity>
{
    public const float LeapMaxRange = 1f;

    public const float LeapMinRange = 0.35f;

    public LeapAtEnemyActivity(Vector3 leapTarget)
    {
        this.targetPosition = leapTarget;
    }

    public Vector3 EndPosition
    {
        get
        {
            return this.endPosition;
        }
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = true;
        delay = 0f;
        startDelay = 0f;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // The shadow mesh and material are static, so they are built once and shared by every leap
        // instance.
        if (LeapAtEnemyActivity.shadowMaterial == null)
        {
            LeapAtEnemyActivity.shadowMaterial = SpecialEffectsManager.GetMaterial("LeapShadowMaterial", false);
        }
        if (LeapAtEnemyActivity.shadowMesh == null)
        {
            LeapAtEnemyActivity.shadowMesh = SpecialEffectsManager.GetQuadMesh();
            // Scales the shared quad once to 0.115, so every later leap draws the shadow at this
            // size.
            MeshUtilities.ScaleMesh(ref LeapAtEnemyActivity.shadowMesh, null, 0.115f);
        }
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // The first update after start only validates and plans; it sets isLeaping and returns
        // false, and the arc starts on the next update.
        if (!this.isLeaping)
        {
            if (list.IsPerformingActivity<PreventLeapAtEnemyActivity>())
            {
                return true;
            }
            LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
            this.distance = Vector3.Distance(activityTarget.transform.position, this.targetPosition);
            // Uses the fixed 0.35 to 1 range regardless of enemy variant; a point outside it ends
            // the activity without leaping.
            if (this.distance > LeapMaxRange || this.distance < LeapMinRange)
            {
                return true;
            }
            bool throughDiagonal = false;
            bool visible = currentLocation.AreWorldPointsVisible(activityTarget.transform.position, this.targetPosition, out throughDiagonal);
            if (!visible || throughDiagonal)
            {
                return true;
            }
            Point landingPoint = currentLocation.WorldToModelPosition(this.targetPosition);
            Point leaperPoint = currentLocation.WorldToModelPosition(activityTarget.transform.position);
            AgentGameEntity gameEntityAtPosition = currentLocation.GetGameEntityAtPosition<AgentGameEntity, PartitionGameEntity>(landingPoint, null);
            bool noFreeNeighbour = false;
            // The cell is given up when an agent already stands on it or another enemy's leap is
            // already heading there.
            if (gameEntityAtPosition != null || !this.CheckEndPosition(activityTarget as EnemyAgentGameEntity, landingPoint))
            {
                Point closestPoint = Point.Empty;
                if (currentLocation.GetClosestAccessiblePointNextToPointFromPoint(leaperPoint, landingPoint, out closestPoint))
                {
                    landingPoint = closestPoint;
                }
                else
                {
                    noFreeNeighbour = true;
                }
            }
            if (noFreeNeighbour)
            {
                // With no free neighbour, the landing cell is shifted by the unit direction toward
                // the leaper, converted to a Point.
                landingPoint += (leaperPoint.ToVector() - landingPoint.ToVector()).normalized.ToPoint();
            }
            this.startPosition = activityTarget.transform.position;
            this.endPosition = currentLocation.ModelToWorldPosition(landingPoint);
            // Pulls the landing spot 0.125 back toward the start, but only if that spot is not
            // blocked.
            Vector3 v = this.endPosition - (this.startPosition - this.endPosition).normalized * 0.125f;
            if (!currentLocation.IsPositionBlocked(v))
            {
                this.endPosition = v;
            }
            this.endPosition.y = activityTarget.transform.position.y;
            // Shorter leaps get a lower, faster arc. At distance 0.5, t = 0.5 gives height 0.675
            // and speed 1.375. At the minimum 0.35 they are about 0.578 and 1.488, and at 1 both
            // are 1.
            this.heightModifier = Mathf.Lerp(0.35f, 1f, Mathf.Clamp01(this.distance / LeapMaxRange));
            this.leapSpeedModifier = Mathf.Lerp(1.75f, 1f, Mathf.Clamp01(this.distance / LeapMaxRange));
            this.isLeaping = true;
        }
        else
        {
            // leapPoint reaches exactly 1 through MoveTowards. The next update then snaps the
            // agent to the landing spot at floor height and finishes.
            if (this.leapPoint == 1f)
            {
                Vector3 position = LocationGameEntity.CurrentLocation.EntityAnchor.transform.position;
                this.endPosition.y = position.y;
                activityTarget.transform.position = this.endPosition;
                return true;
            }
            Vector3 leapPosition = Vector3.Lerp(this.startPosition, this.endPosition, this.leapPoint);
            float peakHeight = 0.135f * this.heightModifier;
            // The arc rises over the first 40% of leapPoint, holds at peakHeight between 0.4 and
            // 0.6, and falls back over the last 40%.
            if (this.leapPoint <= 0.4f)
            {
                leapPosition.y = Mathf.Lerp(this.startPosition.y, this.startPosition.y + peakHeight, this.leapPoint / 0.4f);
            }
            else if (this.leapPoint >= 0.6f)
            {
                leapPosition.y = Mathf.Lerp(this.startPosition.y + peakHeight, this.startPosition.y, (this.leapPoint - 0.6f) / 0.4f);
            }
            else
            {
                leapPosition.y = this.startPosition.y + peakHeight;
            }
            activityTarget.transform.position = leapPosition;
            float leapRate = this.leapSpeed * this.leapSpeedModifier;
            // leapPoint advances by leapSpeed × leapSpeedModifier per second, so a leap with
            // modifier 1.375 lasts about 1 / 1.375 ≈ 0.73 s.
            this.leapPoint = Mathf.MoveTowards(this.leapPoint, 1f, leapRate * deltaTime);
            Vector3 shadowPosition = leapPosition;
            shadowPosition.y = 0f;
            MaterialPropertyBlock sharedMaterialBlock = SpecialEffectsManager.SharedMaterialBlock;
            sharedMaterialBlock.Clear();
            // The shadow is drawn flat at y = 0 every update. Its alpha runs from 0.05 on the
            // ground to 1 at the peak.
            sharedMaterialBlock.AddFloat("_Alpha", Mathf.Lerp(0.05f, 1f, (leapPosition.y - this.startPosition.y) / peakHeight));
            Graphics.DrawMesh(LeapAtEnemyActivity.shadowMesh, shadowPosition, Quaternion.Euler(90f, 0f, 0f), LeapAtEnemyActivity.shadowMaterial, 0, CameraManager.Camera, 0, sharedMaterialBlock);
        }
        return false;
    }

    /// <summary>
    /// Static pre-check for callers. Agents that are attacking, already leaping, under
    /// PreventLeapAtEnemyActivity or fielded cannot leap at all, and the target must be in range
    /// and visible without passing through a diagonal.
    /// </summary>
    public static bool CanLeapAtTarget(ICombatAttacker leaper, Vector3 startPosition, Vector3 endPosition, float leapMinRange = LeapAtEnemyActivity.LeapMinRange, float leapMaxRange = LeapAtEnemyActivity.LeapMaxRange)
    {
        AgentGameEntity agentGameEntity = leaper as AgentGameEntity;
        if (agentGameEntity == null)
        {
            return false;
        }
        if (agentGameEntity.Activities.IsPerformingActivity<AttackActivity>())
        {
            return false;
        }
        if (agentGameEntity.Activities.IsPerformingActivity<LeapAtEnemyActivity>())
        {
            return false;
        }
        if (agentGameEntity.Activities.IsPerformingActivity<PreventLeapAtEnemyActivity>())
        {
            return false;
        }
        if (CastFieldsActivity.IsEntityFielded(agentGameEntity))
        {
            return false;
        }
        LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
        float distance = Vector3.Distance(startPosition, endPosition);
        // For enemies, the DISEASED and POSSESSED variants replace the caller's maximum range with
        // 0.5 and 0.75.
        if (leaper is EnemyAgentGameEntity)
        {
            AgentGameModel gameModel = agentGameEntity.GetGameModel<AgentGameModel>();
            if (gameModel.template.baseVariantType == AgentTemplate.AgentVariants.DISEASED)
            {
                leapMaxRange = 0.5f;
            }
            else if (gameModel.template.baseVariantType == AgentTemplate.AgentVariants.POSSESSED)
            {
                leapMaxRange = 0.75f;
            }
        }
        if (distance > leapMaxRange || distance < leapMinRange)
        {
            return false;
        }
        bool throughDiagonal;
        bool visible = currentLocation.AreWorldPointsVisible(startPosition, endPosition, out throughDiagonal);
        return visible && !throughDiagonal;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
        Point modelPosition = activityTarget.ModelPosition;
        Point landingPoint = currentLocation.WorldToModelPosition(this.endPosition);
        // The leaper itself is passed to be left out, so only another agent on the landing cell
        // counts.
        AgentGameEntity gameEntityAtPosition = currentLocation.GetGameEntityAtPosition<AgentGameEntity, PartitionGameEntity>(landingPoint, activityTarget);
        if (this.isLeaping && gameEntityAtPosition != null)
        {
            // Free cells around the landing cell are sorted by distance from the agent's current
            // cell, and the nearest becomes a MoveActivity target.
            List<Point> freePoints = (from x in currentLocation.GetAccessiblePointsAroundPoint(landingPoint, false, true)
            orderby Vector2.Distance(x.ToVector(), modelPosition.ToVector())
            select x).ToList<Point>();
            if (freePoints.Any<Point>())
            {
                MoveActivity activity = new MoveActivity(currentLocation.ModelToWorldPosition(freePoints.First<Point>()), false, 1f, false);
                list.Add(activity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
            }
        }
        // Added whether or not the leap ran, so every leap attempt is followed by
        // PreventLeapAtEnemyActivity.
        list.Add(new PreventLeapAtEnemyActivity(), 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
    }

    /// <summary>
    /// Returns false when any other enemy's active leap ends in targetPoint, which keeps two
    /// enemies from landing in the same cell. A non-enemy leaper arrives here as null, so every
    /// leaping enemy is checked.
    /// </summary>
    private bool CheckEndPosition(EnemyAgentGameEntity leaper, Point targetPoint)
    {
        LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
        IEnumerable<GameEntity> enemies = EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>();
        foreach (EnemyAgentGameEntity enemyAgentGameEntity in enemies)
        {
            if (!(enemyAgentGameEntity == leaper))
            {
                LeapAtEnemyActivity performingActivity = enemyAgentGameEntity.Activities.GetPerformingActivity<LeapAtEnemyActivity>();
                if (performingActivity != null)
                {
                    if (currentLocation.WorldToModelPosition(performingActivity.EndPosition) == targetPoint)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    private Vector3 targetPosition;

    private static Mesh shadowMesh;

    private static Material shadowMaterial;

    private float leapSpeed = 1f;

    private float leapPoint;

    private float distance;

    private Vector3 startPosition;

    private Vector3 endPosition;

    private bool isLeaping;

    private float heightModifier = 1f;

    private float leapSpeedModifier = 1f;

    private AnimationCurve leapCurve;
}
