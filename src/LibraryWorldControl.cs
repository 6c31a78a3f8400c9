using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The library screen: holds the selections its panels show (location, mission, threat, alien
/// crew, market category and item, dead crew member), the market order and cloning, and the star
/// map of the campaign's waypoints. LibraryDataDelegate reads the selections through the static
/// members here.
/// </summary>
public class LibraryWorldControl : WorldControlDataDelegate<LibraryWorldControl, LibraryDataDelegate>
{
	public enum Categories
	{
		Campaign,
		Locations,
		Missions,
		Threats,
		Aliens,
		Comms
	}

	[Serializable]
	public class CategoryPanel
	{
		[SerializeField]
		private Categories category;
		public Categories Category
		{
			get
			{
				return category;
			}
		}

		[SerializeField]
		private GameObject panel;
		public GameObject Panel
		{
			get
			{
				return panel;
			}
		}
	}

	private const string starMapDataKey = "starMapData";

	[SerializeField]
	private CategoryPanel[] categoryPanels;

	[SerializeField]
	private Categories startingCategory = Categories.Campaign;

	/// <summary>
	/// The star map's view bounds hold the waypoints; each waypoint is a copy of the template.
	/// </summary>
	[SerializeField]
	private ViewControl starMap;

	[SerializeField]
	private GameObject waypointTemplate;

	[SerializeField]
	private GameObject currentLocationMarker;

	[SerializeField]
	private GameObject plotCourseButton;

	/// <summary>
	/// Star map coordinates shown for a waypoint are its map position times this scale.
	/// </summary>
	[SerializeField]
	private float coordinateScale = 1000f;

	[SerializeField]
	private float transmitOrderTime = 2f;

	[SerializeField]
	private float cloningTime = 3f;

	private static int activeCrewListIndex;
	private static AlienAgentMirror activeCrewMember;
	private static AgentGameModel activeDeadCharacter;
	private static int activeLocationIndex;
	private static int activeMissionIndex;
	private static int activeThreatIndex;
	private static ArtifactTemplateManager.EquipTypes activeMarketCategory = ArtifactTemplateManager.EquipTypes.SUIT;
	private static ArtifactGameModel activeMarketItem;
	private static List<ArtifactGameModel> orderedMarketItems = new List<ArtifactGameModel>();
	private static bool isTransmittingOrder;
	private static bool isCloning;

	/// <summary>
	/// Waypoint positions across the star map, each from 0 to 1 of the map's width and height.
	/// </summary>
	private List<Vector2> waypointPositions = new List<Vector2>();
	private List<GameObject> waypoints = new List<GameObject>();
	private int revealedWaypointIndex;

	#region Selections

	// Each selection updates the delegate only when it changes, since hover handlers set it on
	// every frame the mouse is over an entry.

	public static int ActiveCrewListIndex
	{
		get
		{
			return activeCrewListIndex;
		}
		set
		{
			// Another ship's crew list is shown, so the crew member picked from the old one is
			// dropped.
			if (activeCrewListIndex != value)
			{
				activeCrewMember = null;
				activeCrewListIndex = value;
				UpdateDataDelegate();
			}
		}
	}

	public static AlienAgentMirror ActiveCrewMember
	{
		get
		{
			return activeCrewMember;
		}
		set
		{
			if (activeCrewMember != value)
			{
				activeCrewMember = value;
				UpdateDataDelegate();
			}
		}
	}

	public static AgentGameModel ActiveDeadCharacter
	{
		get
		{
			return activeDeadCharacter;
		}
		set
		{
			if (activeDeadCharacter != value)
			{
				activeDeadCharacter = value;
				UpdateDataDelegate();
			}
		}
	}

	public static int ActiveLocationIndex
	{
		get
		{
			return activeLocationIndex;
		}
		set
		{
			if (activeLocationIndex != value)
			{
				activeLocationIndex = value;
				UpdateDataDelegate();
			}
		}
	}

	public static int ActiveMissionIndex
	{
		get
		{
			return activeMissionIndex;
		}
		set
		{
			if (activeMissionIndex != value)
			{
				activeMissionIndex = value;
				UpdateDataDelegate();
			}
		}
	}

	public static int ActiveThreatIndex
	{
		get
		{
			return activeThreatIndex;
		}
		set
		{
			if (activeThreatIndex != value)
			{
				activeThreatIndex = value;
				UpdateDataDelegate();
			}
		}
	}

	public static ArtifactTemplateManager.EquipTypes ActiveMarketCategory
	{
		get
		{
			return activeMarketCategory;
		}
		set
		{
			if (activeMarketCategory != value)
			{
				activeMarketCategory = value;
				UpdateDataDelegate();
			}
		}
	}

	public static ArtifactGameModel ActiveMarketItem
	{
		get
		{
			return activeMarketItem;
		}
		set
		{
			if (activeMarketItem != value)
			{
				activeMarketItem = value;
				UpdateDataDelegate();
			}
		}
	}

	/// <summary>
	/// The ECG of the cloning panel shows while a dead crew member is picked or a clone is being
	/// made.
	/// </summary>
	public static bool IsDeadCharacterECGVisible
	{
		get
		{
			return activeDeadCharacter != null || isCloning;
		}
	}

	#endregion

	#region Overrides

	public override void ConfigureDelegate(ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
	{
		// The knowledge is read from the domain of a new game, so the delegate waits for the
		// universe and rests while the game is over, won or back at the main menu.
		updateRate = 0.25f;
		initialiseAfterGameState = typeof(UniverseGameState);
		suspendOnGameState = new System.Type[] { typeof(GameOverGameState), typeof(GameWinGameState), typeof(MainMenuGameState) };
	}

	protected override void OnWorldControlDataDelegateStart()
	{
		if (waypointTemplate != null)
		{
			waypointTemplate.SetActive(false);
		}

		if (plotCourseButton != null)
		{
			plotCourseButton.SetActive(false);
		}

		ShowCategory(startingCategory);
	}

	#endregion

	#region Categories

	public static void SetCurrentCategory(Categories category)
	{
		if (Instance == null)
		{
			return;
		}

		Instance.ShowCategory(category);
		UpdateDataDelegate();
	}

	/// <summary>
	/// Shows the star map; after a mission, before a new course is plotted, the plot course button
	/// comes up with it.
	/// </summary>
	public static void SwitchToCampaignView()
	{
		if (Instance == null)
		{
			return;
		}

		SetCurrentCategory(Categories.Campaign);

		if (Instance.plotCourseButton != null && TransitionManager.MissionCompleted && !TransitionManager.IsCoursePlotted)
		{
			Instance.plotCourseButton.SetActive(true);
		}
	}

	public static void HidePlotCourseButton()
	{
		if (Instance != null && Instance.plotCourseButton != null)
		{
			Instance.plotCourseButton.SetActive(false);
		}
	}

	/// <summary>
	/// Updates the delegate at once, so a panel shows a new selection without waiting for the next
	/// tick. Before the delegate is initialised there is nothing to show.
	/// </summary>
	public static void UpdateDataDelegate()
	{
		if (Instance != null && Instance.IsDataDelegateInitialised)
		{
			DataDelegate.Update();
		}
	}

	private void ShowCategory(Categories category)
	{
		if (categoryPanels == null)
		{
			return;
		}

		for (int i = 0; i < categoryPanels.Length; ++i)
		{
			if (categoryPanels[i] != null && categoryPanels[i].Panel != null)
			{
				categoryPanels[i].Panel.SetActive(categoryPanels[i].Category == category);
			}
		}
	}

	#endregion

	#region New campaign

	/// <summary>
	/// Clears every selection, the order and cloning, and builds the star map: from the saved map
	/// data when there is some, otherwise a new map that is saved with the game.
	/// </summary>
	public static void ResetLibraryForNewCampaign(string starMapData)
	{
		activeCrewListIndex = 0;
		activeCrewMember = null;
		activeDeadCharacter = null;
		activeLocationIndex = 0;
		activeMissionIndex = 0;
		activeThreatIndex = 0;
		activeMarketCategory = ArtifactTemplateManager.EquipTypes.SUIT;
		activeMarketItem = null;
		orderedMarketItems.Clear();
		isTransmittingOrder = false;
		isCloning = false;

		if (Instance == null)
		{
			return;
		}

		Instance.BuildStarMap(starMapData);
		Instance.ShowCategory(Instance.startingCategory);
		HidePlotCourseButton();
	}

	#endregion

	#region Star map

	/// <summary>
	/// Waypoints run from left to right across the map, one per campaign mission, at random
	/// heights. Only the waypoints up to the current mission are shown.
	/// </summary>
	private void BuildStarMap(string starMapData)
	{
		Campaign campaign = DomainGameEntity.CurrentDomain.CurrentCampaign;
		int missionCount = campaign.Missions.Count;

		waypointPositions.Clear();
		if (!string.IsNullOrEmpty(starMapData))
		{
			waypointPositions.AddRange(ParseStarMapData(starMapData));
		}

		// Saved data that does not fit the campaign is replaced by a new map.
		if (waypointPositions.Count != missionCount)
		{
			waypointPositions.Clear();
			for (int i = 0; i < missionCount; ++i)
			{
				float x = missionCount > 1 ? (float)i / (missionCount - 1) : 0.5f;
				waypointPositions.Add(new Vector2(Mathf.Lerp(0.1f, 0.9f, x), UnityEngine.Random.Range(0.15f, 0.85f)));
			}

			DomainGameEntity.SetGameStateData(starMapDataKey, FormatStarMapData(waypointPositions));
		}

		for (int i = 0; i < waypoints.Count; ++i)
		{
			if (waypoints[i] != null)
			{
				Destroy(waypoints[i]);
			}
		}
		waypoints.Clear();

		if (waypointTemplate != null && starMap != null)
		{
			for (int i = 0; i < waypointPositions.Count; ++i)
			{
				GameObject waypoint = Instantiate(waypointTemplate);
				waypoint.transform.parent = starMap.transform;
				waypoint.transform.rotation = starMap.transform.rotation;
				waypoint.transform.position = GetStarMapPosition(waypointPositions[i]);

				CampaignWaypointClick click = waypoint.GetComponent<CampaignWaypointClick>();
				if (click != null)
				{
					click.SetWaypointIndex(i);
				}

				waypoints.Add(waypoint);
			}
		}

		// A finished campaign has no current mission, so every waypoint is shown.
		int currentMission = campaign.CurrentMissionIndex;
		revealedWaypointIndex = currentMission < 0 ? missionCount - 1 : currentMission;
		UpdateWaypointVisibility();

		UpdateCurrentStarMapLocation(currentMission < 0 ? missionCount - 1 : currentMission);
	}

	public static void RevealNextWaypoint()
	{
		if (Instance == null)
		{
			return;
		}

		Instance.revealedWaypointIndex = Mathf.Min(Instance.revealedWaypointIndex + 1, Instance.waypoints.Count - 1);
		Instance.UpdateWaypointVisibility();
	}

	/// <summary>
	/// Moves the ship marker onto the mission's waypoint; an index off the map leaves it in place.
	/// </summary>
	public static void UpdateCurrentStarMapLocation(int missionIndex)
	{
		if (Instance == null || Instance.currentLocationMarker == null)
		{
			return;
		}

		if (missionIndex < 0 || missionIndex >= Instance.waypointPositions.Count)
		{
			return;
		}

		Instance.currentLocationMarker.transform.position = Instance.GetStarMapPosition(Instance.waypointPositions[missionIndex]);
	}

	/// <summary>
	/// For example a waypoint at 0.25 across and 0.5 up reads "Coordinates: 250.00, 500.00" with
	/// the default scale. An unknown waypoint reads as unavailable.
	/// </summary>
	public static string GetCoordinatesForWaypoint(int waypoint)
	{
		if (Instance == null || waypoint < 0 || waypoint >= Instance.waypointPositions.Count)
		{
			return "Coordinates: Unavailable";
		}

		Vector2 position = Instance.waypointPositions[waypoint] * Instance.coordinateScale;
		return string.Format("Coordinates: {0:0.00}, {1:0.00}", position.x, position.y);
	}

	private void UpdateWaypointVisibility()
	{
		for (int i = 0; i < waypoints.Count; ++i)
		{
			waypoints[i].SetActive(i <= revealedWaypointIndex);
		}
	}

	/// <summary>
	/// Maps a position of 0 to 1 across and up onto the star map's view bounds in world space.
	/// </summary>
	private Vector3 GetStarMapPosition(Vector2 mapPosition)
	{
		Bounds bounds = starMap.ViewBounds;
		Vector3 local = new Vector3(
			Mathf.Lerp(-bounds.extents.x, bounds.extents.x, mapPosition.x),
			Mathf.Lerp(-bounds.extents.y, bounds.extents.y, mapPosition.y),
			0f);

		return starMap.ViewPosition + starMap.transform.rotation * (bounds.center + local);
	}

	/// <summary>
	/// Positions are stored as "x;y" pairs joined by "|", in the invariant culture so a save reads
	/// back the same anywhere.
	/// </summary>
	private static string FormatStarMapData(List<Vector2> positions)
	{
		StringBuilder builder = new StringBuilder(positions.Count * 16);

		for (int i = 0; i < positions.Count; ++i)
		{
			if (i > 0)
			{
				builder.Append('|');
			}

			builder.Append(positions[i].x.ToString("R", CultureInfo.InvariantCulture));
			builder.Append(';');
			builder.Append(positions[i].y.ToString("R", CultureInfo.InvariantCulture));
		}

		return builder.ToString();
	}

	/// <summary>
	/// A pair that does not parse is skipped, which makes the data not fit and a new map be made.
	/// </summary>
	private static List<Vector2> ParseStarMapData(string starMapData)
	{
		List<Vector2> positions = new List<Vector2>();

		foreach (string pair in starMapData.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = pair.Split(';');
			float x, y;

			if (parts.Length == 2 &&
				float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				positions.Add(new Vector2(x, y));
			}
		}

		return positions;
	}

	#endregion

	#region Market order

	/// <summary>
	/// The same item can be ordered more than once; each entry is charged.
	/// </summary>
	public static List<ArtifactGameModel> OrderedMarketItems
	{
		get
		{
			return orderedMarketItems;
		}
	}

	public static bool IsTransmittingOrder
	{
		get
		{
			return isTransmittingOrder;
		}
	}

	/// <summary>
	/// The order is locked while it is being transmitted.
	/// </summary>
	public static void AddItemToMarketOrder(ArtifactGameModel item)
	{
		if (isTransmittingOrder || item == null)
		{
			return;
		}

		orderedMarketItems.Add(item);
		UpdateDataDelegate();
	}

	public static void RemoveItemFromMarketOrder(ArtifactGameModel item)
	{
		if (isTransmittingOrder)
		{
			return;
		}

		orderedMarketItems.Remove(item);
		UpdateDataDelegate();
	}

	public static void ClearOrderList()
	{
		if (isTransmittingOrder)
		{
			return;
		}

		orderedMarketItems.Clear();
		UpdateDataDelegate();
	}

	/// <summary>
	/// Sends the order: after the transmission time every ordered item is bought, and the order is
	/// emptied. An empty order, or one already being sent, does nothing.
	/// </summary>
	public static void TransmitOrder()
	{
		if (Instance == null || isTransmittingOrder || orderedMarketItems.Count == 0)
		{
			return;
		}

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
		Instance.StartCoroutine(Instance.DoTransmitOrder());
	}

	private IEnumerator DoTransmitOrder()
	{
		isTransmittingOrder = true;
		UpdateDataDelegate();

		yield return new WaitForSeconds(transmitOrderTime);

		KnowledgeManager knowledgeManager = DomainGameEntity.CurrentDomain.KnowledgeManager;

		// Each item is bought only while it is still on the market; a duplicate entry after the
		// first purchase, or an item the balance no longer covers, stays unbought.
		foreach (ArtifactGameModel item in orderedMarketItems)
		{
			if (knowledgeManager.GetMarketItems().Contains(item))
			{
				knowledgeManager.PurchaseItem(item);
			}
		}

		orderedMarketItems.Clear();
		isTransmittingOrder = false;
		UpdateDataDelegate();
	}

	#endregion

	#region Cloning

	public static bool IsCloning
	{
		get
		{
			return isCloning;
		}
	}

	/// <summary>
	/// The balance left after the market order has to cover the clone cost, as the comms panel
	/// shows it.
	/// </summary>
	public static bool CanAffordCloning()
	{
		KnowledgeManager knowledgeManager = DomainGameEntity.CurrentDomain.KnowledgeManager;
		int orderedCost = orderedMarketItems.Sum(x => x.Cost);

		return knowledgeManager.KnowledgeAvailable - orderedCost >= KnowledgeManager.CloneCost;
	}

	/// <summary>
	/// Clones the picked dead crew member: after the cloning time the knowledge manager charges the
	/// clone and revives the crew member with more mutation, and the clone goes back onto a crew
	/// card. Nothing happens without a dead crew member picked, while cloning, or when the clone
	/// cannot be paid for.
	/// </summary>
	public static void CloneDeadnaut()
	{
		DeadnautAgentGameModel deadnaut = activeDeadCharacter as DeadnautAgentGameModel;

		if (Instance == null || isCloning || deadnaut == null || !deadnaut.IsDead || !CanAffordCloning())
		{
			return;
		}

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
		Instance.StartCoroutine(Instance.DoCloneDeadnaut(deadnaut));
	}

	private IEnumerator DoCloneDeadnaut(DeadnautAgentGameModel deadnaut)
	{
		isCloning = true;
		UpdateDataDelegate();

		yield return new WaitForSeconds(cloningTime);

		if (DomainGameEntity.CurrentDomain.KnowledgeManager.Mutate(deadnaut))
		{
			DeadnautAgentGameEntity entity = EntityManager.GetNewGameEntityForWorld<DeadnautAgentGameEntity>(null);
			entity.GenerateDeadnaut(deadnaut);
			entity.RefreshPowerState();

			CardViewControl card = GetCardForClone(deadnaut);
			if (card != null)
			{
				card.SetDockedGameObject(entity.gameObject);
			}
		}

		isCloning = false;
		UpdateDataDelegate();
	}

	/// <summary>
	/// The clone goes back onto the card that held it before; failing that onto the first card,
	/// in card order, that holds no living crew member.
	/// </summary>
	private static CardViewControl GetCardForClone(DeadnautAgentGameModel deadnaut)
	{
		CardViewControl card = CardViewControl.GetCardViewControlForDeadnautModel(deadnaut);
		if (card != null)
		{
			return card;
		}

		return GameObject.FindGameObjectsWithTag("Cards")
			.Select(x => x.GetComponent<CardViewControl>())
			.Where(x => x != null && !x.HasLivingDeadnaut)
			.OrderBy(x => x.OrderID)
			.FirstOrDefault();
	}

	#endregion
}
