
/*
 * Lets an agent examine an artifact for clues, or download from it, once movement has stopped.
 * Adjacency depends on collision: a non-collidable entity must be stood on, a collidable one
 * reached from an accessible neighbouring cell. On success each clue rolls Discover with the
 * agent's action bonus, the entity is told it was searched, and the number found is added to a
 * stat; the activity ends after this single check.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InvestigateClueActivity : Activity<AgentGameEntity>
{
    private IGameEntityInvestigateable entityToExamine;
    /// <summary>
    /// Chooses both the bonus action (DOWNLOAD or INVESTIGATE) and the stat credited
    /// (TECH_DOWNLOADS or CLUES_FOUND).
    /// </summary>
    private bool download;

    public InvestigateClueActivity(IGameEntityInvestigateable entity, bool isDownload = false)
    {
        entityToExamine = entity;
        download = isDownload;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (list.IsPerformingActivity<MoveActivity>())
        {
            return false;
        }

        Point modelPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(entityToExamine.Position);
        Point currentModelPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(activityTarget.transform.position);

        bool success = false;

        IGameEntityPathCollider collider = entityToExamine as IGameEntityPathCollider;
        if (collider == null || !collider.IsCollidable)
        {
            if (currentModelPosition == modelPosition)
            {
                success = true;
            }
        }
        else
        {
            IEnumerable<Point> surroundingPoints = LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(modelPosition, false, false);

            if (surroundingPoints.Contains(currentModelPosition))
            {
                success = true;
            }
        }

        if (success)
        {
            int investigationBonus = 0;
            if (download)
            {
                investigationBonus = activityTarget.GetActionBonus(ActionManager.ACTIONS.DOWNLOAD);
            }
            else
            {
                investigationBonus = activityTarget.GetActionBonus(ActionManager.ACTIONS.INVESTIGATE);
            }

            ArtifactGameModel artifactModel = entityToExamine.Model;
            HashSet<IClue> clueList = artifactModel.GetClues();

            int foundCount = 0;
            // Iterates a list copy, so any change to the clue set during Discover cannot break the
            // loop; the cast throws unless the agent is a DeadnautAgentGameEntity.
            foreach (IClue clue in clueList.ToList())
            {
                if(clue.Discover((DeadnautAgentGameEntity)activityTarget, investigationBonus))
                {
                    foundCount++;
                }
            }

            // Called on every successful check, even when nothing was discovered.
            entityToExamine.CluesFound();

            // With three clues of which two are discovered, the stat grows by 2; zero finds skip
            // the stat call.
            if (foundCount > 0)
            {
                if (download)
                {
                    DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(activityTarget.GetGameModel<AgentGameModel>(), StatTracker.Stats.TECH_DOWNLOADS, foundCount);
                }
                else
                {
                    DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(activityTarget.GetGameModel<AgentGameModel>(), StatTracker.Stats.CLUES_FOUND, foundCount);
                }
            }
        }

        return true;
    }
}
