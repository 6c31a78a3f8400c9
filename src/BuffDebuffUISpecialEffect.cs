using UnityEngine;
using System.Linq;

public class BuffDebuffUISpecialEffect : Activity<UserInterfaceObject>
{
    /// <summary>
    /// Static and shared across all instances. It is safe to reuse within a frame because DrawMesh
    /// captures the block's values at call time.
    /// </summary>
    private static MaterialPropertyBlock propertyBlock;
    private static Mesh buffMesh;
    private static Material buffMaterial;
    private DeadnautAgentGameEntity deadnaut;
    private int goodBuffs = 0;
    private int badBuffs = 0;
    private float refreshBuffDataTime;

    public BuffDebuffUISpecialEffect()
    {
    }

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
        blocking = false;
        delay = 0;
        startDelay = 0.1f;
	}

	public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
        this.deadnaut = activityTarget.GetComponent<DeadnautAgentGameEntity>();

        // Allocate a shared property block to avoid unity allocating one per UI object
        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        // Allocate a shared mesh to avoid unity allocating one per UI object
        if (buffMesh == null)
        {
            buffMesh = SpecialEffectsManager.GetQuadMesh();
            MeshUtilities.ScaleMesh(ref buffMesh, null, 0.09f);
        }
        if (buffMaterial == null)
        {
            buffMaterial = SpecialEffectsManager.GetMaterial("AgentBuffArrowMaterial", false);
        }
	}

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
        if (deadnaut.IsDead)
        {
            return true;
        }

        if (time >= this.refreshBuffDataTime)
        {
            AgentGameModel agentData = deadnaut.GetGameModel<AgentGameModel>();

            // Filter buffs so we only display unique buff descriptions
            BuffData[] buffs = agentData.Buffs.GroupBy(x => x.GetDescription()).Select(x => x.First()).ToArray();

            badBuffs = 0;
            goodBuffs = 0;

            for (int i = 0; i < buffs.Length; ++i)
            {
                // NOTE: We instead just display good or bad buffs; the magnitude here is always guaranteed
                // to the one listed from the deadnaut's perspective
                if (buffs[i].GetMagnitude() < 0)
                {
                    badBuffs++;
                }
                else
                {
                    goodBuffs++;
                }
            }

            // Buff counts refresh once per second, and the arrows are drawn from the cached counts
            // in between.
            refreshBuffDataTime = time + 1;
        }

        float offset = 0;

        Vector3 uiObjectPosition = CameraManager.Camera.WorldToScreenPoint(activityTarget.transform.position);
        float offscreenMatchedZ = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;

        propertyBlock.Clear();
        propertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Green);
        for (int i = 0; i < goodBuffs; ++i)
        {
            Vector3 offscreenMatchedPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(uiObjectPosition);
            offscreenMatchedPosition.x += 0.1f;
            // Arrows stack downwards in steps of 0.035. For example, with two good buffs and one
            // bad, y offsets are 0.06, 0.025, then -0.04 after the 0.03 gap.
            offscreenMatchedPosition.y += 0.06f - offset;
            offscreenMatchedPosition.z = offscreenMatchedZ;

            Graphics.DrawMesh(buffMesh, offscreenMatchedPosition, Quaternion.identity,
                buffMaterial, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera, 0, propertyBlock);
    
            offset += 0.035f;
        }

        propertyBlock.Clear();
        propertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Red);

        if (goodBuffs > 0)
        {
            // Adds a gap between groups only when both kinds are shown.
            offset += 0.03f;
        }

        for (int i = 0; i < badBuffs; ++i)
        {
            Vector3 offscreenMatchedPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(uiObjectPosition);
            offscreenMatchedPosition.x += 0.1f;
            offscreenMatchedPosition.y += 0.06f - offset;
            offscreenMatchedPosition.z = offscreenMatchedZ;

            // The bad-buff arrow is the same mesh turned 180 degrees to point down.
            Graphics.DrawMesh(buffMesh, offscreenMatchedPosition, Quaternion.Euler(0,0,180),
                buffMaterial, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera, 0, propertyBlock);

            offset += 0.035f;
        }

		return false;
	}
}
