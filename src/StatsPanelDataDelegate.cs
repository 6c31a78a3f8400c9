/*
 * Registers getters for a panel that describes whichever deadnaut is selected in the user
 * interface. Two private helpers resolve the selection: one finds the DeadnautAgentGameEntity
 * component on UserInterfaceManager.SelectedGameObject, and the other goes on to its
 * DeadnautAgentGameModel. Local lambdas built in InitialiseDataDelegates share these helpers to
 * read attributes, situation values, health and stability, and return fixed defaults when nothing
 * suitable is selected. Each value is looked up again on every call, so the panel follows
 * selection changes without reinitialising.
 */
using System;
using UnityEngine;

public class StatsPanelDataDelegate : DataDelegate
{
    public StatsPanelDataDelegate()
        : base()
    {
    }


    /// <summary>
    /// Returns true only when an object is selected and carries a DeadnautAgentGameEntity
    /// component; entity is null on every false return.
    /// </summary>
    private bool GetSelectedDeadnaut(out DeadnautAgentGameEntity entity)
    {
        entity = null;
        GameObject selectedObject = UserInterfaceManager.SelectedGameObject;
        
        if (selectedObject != null)
        {
            entity = selectedObject.GetComponent<DeadnautAgentGameEntity>();

            if (entity != null)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Succeeds only when a deadnaut is selected and its GetGameModel result is not null; model is
    /// null on every false return.
    /// </summary>
    private bool GetSelectedDeadnautModel(out DeadnautAgentGameModel model)
    {
        model = null;
        DeadnautAgentGameEntity entity;
        if (GetSelectedDeadnaut(out entity))
        {
            model = entity.GetGameModel<DeadnautAgentGameModel>();
            if (model != null)
                return true;
        }

        return false;
    }

    public override void InitialiseDataDelegates()
    {
        // Attribute values come from the model's GetVAWG; with no deadnaut selected every
        // attribute reads 0.
        Func<AgentTemplate.Attributes, int> pStat = (x) =>
            {
                DeadnautAgentGameModel model;
                if (!GetSelectedDeadnautModel(out model))
                    return 0;

                return model.GetVAWG(x);
            };

        // mStat reads SituationPreference and mPartitionStat reads SituationEnvironment for the
        // same factor keys; both give 0 with nothing selected.
        Func<AgentManager.SituationFactors, float> mStat = (x) =>
        {
            DeadnautAgentGameModel model;
            if (!GetSelectedDeadnautModel(out model))
                return 0.0f;

            return model.SituationPreference[x];
        };

        Func<AgentManager.SituationFactors, float> mPartitionStat = (x) =>
        {
            DeadnautAgentGameModel model;
            if (!GetSelectedDeadnautModel(out model))
                return 0.0f;

            return model.SituationEnvironment[x];
        };

        Func<ECGViewControl.HealthData> getHealthData = () =>
            {
                DeadnautAgentGameEntity entity;
                // With no selection the health is 0 of 0.
                if (!GetSelectedDeadnaut(out entity))
                    return new ECGViewControl.HealthData(0f, 0f);

                // A cinema-dead deadnaut is reported as 0 of 1, an empty bar against a nonzero
                // maximum, whatever its actual health values.
                if (entity.IsCinemaDead)
                    return new ECGViewControl.HealthData(0f, 1f);

                return new ECGViewControl.HealthData(entity.Health, entity.MaximumHealth);
            };

        Func<float> getStability = () =>
            {
                // The location check runs first, so with no location loaded the result is 1 even
                // when nothing is selected; -1 marks a loaded location with no deadnaut selected.
                if (!LocationGameEntity.IsLocationLoaded)
                    return 1f;

                DeadnautAgentGameEntity entity;
                if (!GetSelectedDeadnaut(out entity))
                    return -1f;

                return entity.GetStability();
            };

        CreateDataDelegate<int>("deadnautVigor", () =>
            {
                return pStat(AgentTemplate.Attributes.VIGOR);
            });

        CreateDataDelegate<int>("deadnautAcuity", () =>
            {
                return pStat(AgentTemplate.Attributes.ACUITY);
            });

        CreateDataDelegate<int>("deadnautWits", () =>
            {
                return pStat(AgentTemplate.Attributes.WITS);
            });

        CreateDataDelegate<int>("deadnautGrit", () =>
            {
                return pStat(AgentTemplate.Attributes.GRIT);
            });


        CreateDataDelegate<float>("deadnautIsolation", () =>
            {
                return mStat(AgentManager.SituationFactors.ISOLATION);
            });

        CreateDataDelegate<float>("deadnautDestruction", () =>
            {
                // The destruction entries read the COLLAPSE factor.
                return mStat(AgentManager.SituationFactors.COLLAPSE);
            });

        CreateDataDelegate<float>("deadnautConfined", () =>
            {
                return mStat(AgentManager.SituationFactors.CONFINEMENT);
            });

        CreateDataDelegate<float>("deadnautDeath", () =>
            {
                return mStat(AgentManager.SituationFactors.DEATH);
            });

        CreateDataDelegate<float>("deadnautCombat", () =>
            {
                return mStat(AgentManager.SituationFactors.COMBAT);
            });

        CreateDataDelegate<float>("deadnautPartitionIsolation", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.ISOLATION);
        });

        CreateDataDelegate<float>("deadnautPartitionDestruction", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.COLLAPSE);
        });

        CreateDataDelegate<float>("deadnautPartitionConfined", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.CONFINEMENT);
        });

        CreateDataDelegate<float>("deadnautPartitionDeath", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.DEATH);
        });

        CreateDataDelegate<float>("deadnautPartitionCombat", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.COMBAT);
        });

        CreateDataDelegate<float>("deadnautStability", () =>
        {
            return getStability();
        });

        CreateDataDelegate<ECGViewControl.HealthData>("deadnautHealthData", () =>
        {
            return getHealthData();
        });
    }
}
