using UnityEngine;

public class DeployDeadnautsButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton)
		{		
			if (!GameStateManager.IsGameStateActive<MidMissionGameState>() && !GameStateManager.IsGameStateActive<MapGameState>())
				return;
			
			if (TransitionManager.DoingExtraction)
				return;
			
			//Deployment at Home - Look towards campaign map after mission is complete
			if (TransitionManager.MissionCompleted && !TransitionManager.IsCoursePlotted && !TransitionManager.InTransit)
			{
				CameraManager.MakeWorldCameraLookRight();
				LibraryWorldControl.SwitchToCampaignView();
			}
			//Before floor scanning - Start floor scanning
			else if (!TransitionManager.AtDestination && 
				      !TransitionManager.InTransit &&
					  TransitionManager.IsCoursePlotted &&
					  GameStateManager.IsGameStateActive<MidMissionGameState>())
			{
				TransitionManager.DoNormalJump();
			}
			//Deployment at any floor - Attempt normal deployment. Check if all deadnauts are properly equipped.
			else if (TransitionManager.AtDestination && 
				      !TransitionManager.InTransit &&
					  !TransitionManager.PerformingScan &&
					  GameStateManager.IsGameStateActive<MidMissionGameState>() &&
					 !TransitionManager.MissionCompleted)
			{
				foreach (DeadnautAgentGameEntity deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
				{
					string reason = string.Empty;
					// A single crew member who cannot deploy flashes the equip button and stops
					// the whole deployment.
					if (!deadnaut.CanBeDeployed(out reason))
					{
						MFDWorldControl.FlashEquipButton(1.0f);
						return;
					}
				}				
				
				//Perform deployment
				TransitionManager.DoDeadnautDeployment();
				TransitionManager.ResetTransition();			
			}
			//Skip Transition if InTransit or SkipTransition
			else if (TransitionManager.InTransit ||
					  TransitionManager.PerformingScan ||
				     TransitionManager.DoingDeployment &&
					 TransitionManager.DeploymentStage == 0)
			{
				TransitionManager.SkipTransition();
			}
		}
	}
}
