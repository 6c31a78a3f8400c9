/*
 * Draws coloured lines between the name labels of deadnaut agents, one line for each ordered pair,
 * coloured by relationship value. It starts only after a MidMissionGameState has been initialised,
 * then redraws every BaseViewSizeIncrement seconds through a coroutine and again whenever the
 * control moves. Each redraw hands labels out from the serialized pool and hides the unused ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RelationshipViewControl : ViewControl
{
	[SerializeField]
	private Material relationshipLineMaterial;
	[SerializeField]
	private LabelViewControl[] deadnautViewControls;
	
	private Vectrosity.VectorLine relationshipVectorLine;
	private Dictionary<DeadnautAgentGameEntity, LabelViewControl> labelDictionary = new Dictionary<DeadnautAgentGameEntity, LabelViewControl>(8);
	private Stack<LabelViewControl> availableLabels = new Stack<LabelViewControl>(8);
	
	private DeadnautAgentGameEntity[] linkedDeadnauts;
	
	private Vectrosity.VectorLine[] relationshipLines;
	private bool initialised;
	
	
	private Vector3 startingOffset;
	
	public override void OnViewControlStart()
	{
		if (!Application.isPlaying)
			return;
		
		GameStateManager.OnPostGameStateInitialisation += GameStateManager_OnPostGameStateInitialisation;
	} 

	private void GameStateManager_OnPostGameStateInitialisation (GameState gameState)
	{
		// Unity's overloaded null check is true once this object is destroyed; the handler then
		// unsubscribes itself from the static event.
		if (this == null)
		{
			GameStateManager.OnPostGameStateInitialisation -= GameStateManager_OnPostGameStateInitialisation;
			return;
		}
		
		if (gameState is MidMissionGameState)
		{
			Initialise();
		}
	}

	private void Initialise()
	{
		// Guarded so SlimReverse on the label pool and the coroutine start happen only once.
		if (initialised)
			return;
		
		deadnautViewControls.SlimReverse();
		
		UpdateRelationshipLines();
		
		updater = PeriodicRelationshipUpdate();
		StartSelfEnablingCoroutine(updater);
		
		initialised = true;
	}
		
	private IEnumerator updater;
	private IEnumerator PeriodicRelationshipUpdate()
	{
		WaitForSeconds wfs = new WaitForSeconds(BaseViewSizeIncrement);
		
		while (true)
		{
			UpdateRelationshipLines();

			yield return wfs;
		}
	}
	
	private void UpdateRelationshipLines()
	{
		if(relationshipVectorLine == null) {
			// Discrete line: every two points form one segment, so 160 points give room for 80
			// segments.
			relationshipVectorLine = new Vectrosity.VectorLine("Relationship lines", new Vector3[16 * 5 * 2], relationshipLineMaterial, 12f, Vectrosity.LineType.Discrete, Vectrosity.Joins.Weld);
			relationshipVectorLine.layer = gameObject.layer;
			relationshipVectorLine.renderCamera = CameraManager.WorldCamera;
			relationshipVectorLine.AttachToVectorLineHolder();
		}

		Color white = UserInterfaceManager.Colours.White;
		Color lightBlue = UserInterfaceManager.Colours.Cyan;
		Color red = UserInterfaceManager.Colours.Red;
		
		// The pool is refilled on every redraw; labels come off a stack, so assignment starts at
		// the last array element.
		labelDictionary.Clear();
		availableLabels.Clear();
		
		for(int i = 0; i < deadnautViewControls.Length; i++) {
			availableLabels.Push(deadnautViewControls[i]);
		}
		
		List<DeadnautAgentGameEntity> selectedEntities = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
		
		// Fewer than two selected agents give no pair, so every agent is shown instead.
		if (selectedEntities.Count < 2) {
			selectedEntities.Clear();
			selectedEntities.AddRange(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>());
		}
		
		if (selectedEntities.Count == 0)
			return;
		
		// Needs no more agents than pooled labels, since Stack.Pop throws on an empty stack.
		foreach (DeadnautAgentGameEntity selectedEntity in selectedEntities) {
			labelDictionary.Add(selectedEntity, availableLabels.Pop());
		}
		
		int index = 0;
		
		// Clears the previous redraw's points so segments of pairs no longer shown are not drawn.
		relationshipVectorLine.ZeroPoints();
		
		foreach (DeadnautAgentGameEntity selectedEntity in selectedEntities) {
			DeadnautAgentGameModel selectedEntityModel = selectedEntity.GetGameModel<DeadnautAgentGameModel>();
			LabelViewControl label = labelDictionary[selectedEntity];
			label.Text = selectedEntity.FirstName + "\n" + selectedEntity.Surname;
			label.gameObject.SetActive(true);
			
			Vector3 centre = label.transform.position;
			
			foreach (DeadnautAgentGameEntity otherEntity in selectedEntities) {
				if (selectedEntity == otherEntity)
					continue;
				
				LabelViewControl otherLabel = labelDictionary[otherEntity];
				Vector3 otherCentre = otherLabel.transform.position;
				
				// Both ends are pulled 0.22 units in from each label's centre, so lines stop short
				// of the text.
				Vector3 a = centre + ((otherCentre - centre).normalized * 0.22f);
				Vector3 b = otherCentre + ((centre - otherCentre).normalized * 0.22f);
				
				relationshipVectorLine.points3[index] = a;
				relationshipVectorLine.points3[index + 1] = b;
				Dictionary<AgentGameEntity, int> rels = selectedEntity.GetRelationships();
				
				// Values are divided by 5: 5 gives 1.0 (white), 2.5 gives 0.5 (cyan), 0 gives red;
				// 1 gives 0.2, a 40% blend from red towards cyan.
				float relationshipStrength = rels[otherEntity] / 5f;
				
				Color c = Color.white;
				
				if (relationshipStrength >= 0.5f) {
					c = Color.Lerp(lightBlue, white, (relationshipStrength - 0.5f) / 0.5f);
				} else {
					c = Color.Lerp(red, lightBlue, relationshipStrength / 0.5f);
				}
				
				// The segment number is index / 2 because each segment takes two points.
				relationshipVectorLine.SetColor(c, index / 2);
				
				index += 2;
			}
		}
		
		if (availableLabels.Count > 0) {
			availableLabels.ForEach(x => x.gameObject.SetActive(false));
		}
		
		relationshipVectorLine.DrawFixed3D(-transform.forward, UserInterfaceManager.GetUserInterfacePixelSize());
	}
	
	public override void OnViewControlEnable()
	{
		if (!Application.isPlaying)
			return;
		
		if (relationshipVectorLine == null)
			return;
		
		relationshipVectorLine.active = true;
		
		
		// Replaces any running updater so re-enabling never leaves two coroutines running.
		if (updater != null)
			StopSelfEnablingCoroutine(updater);
		
		updater = PeriodicRelationshipUpdate();
		StartSelfEnablingCoroutine(updater);
	}
	
	public override void OnViewControlDisable()
	{
		if (!Application.isPlaying)
			return;
		
		if (relationshipVectorLine == null)
			return;
		
		relationshipVectorLine.active = false;
	}
	
	Vector3 lastPosition;
	public override void OnViewControlLateUpdate ()
	{
		if (!Application.isPlaying)
			return;
		
		if(relationshipVectorLine == null)
			return;

		// Line ends come from label world positions, so a move needs a redraw.
		Vector3 newPosition = transform.position;
		if (newPosition != lastPosition)
			UpdateRelationshipLines();

		lastPosition = newPosition;
	}
	
	public override void OnParentChangedLateUpdate()
	{
	}
}
