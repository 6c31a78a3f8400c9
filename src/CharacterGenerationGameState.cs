/*
 * Runs the character-creation screen through static state: the character being edited, its
 * backstory phase, per-phase option arrays, the selected and unavailable option sets, and the
 * trainer and flaw for the current phase. UI code reads this state through the static getters.
 * Creating or selecting a character sets currentCharacter and calls UpdatePhase, which syncs the
 * phase and the cached trainer and flaw from the generator. Phase moves and option changes go
 * through the generator first and then re-run UpdatePhase. On initialisation a crew box is built
 * for each roster entry and an autosave coroutine starts. On deactivation the current character is
 * saved, and invalid characters are deleted together with any portrait file no other character
 * references; the user database is then written to file.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

public partial class CharacterGenerationGameState : GameState
{
	#region nested types

	public enum Phases
	{
		Birth,
		Childhood,
		YoungAdult,
		EarlyCareer,
		LateCareer,
		Wisdom
	}

	public enum Stats
	{
		Vigor,
		Acuity,
		Wits,
		Grit
	}

	public enum OptionStates
	{
		None,
		Available,
		Unavailable,
		Selected
	}

	#endregion nested types

	private static string generationMessage = string.Empty;
	public static string GenerationMessage
	{
		get { return generationMessage; }
	}

	private static Phases currentPhase;
	public static Phases CurrentPhase
	{
		get { return currentPhase; }
	}

	private static int maximumPoints;
	/// <summary>
	/// Delegates to the current character. With no character it reports 0, and a result of 0 on its
	/// own makes CanMoveToNextPhase false.
	/// </summary>
	public static int GetPointsRemaining()
	{
		if (currentCharacter != null)
		{
			return currentCharacter.GetPointsRemaining();
		}

		return 0;
	}

	public static int GetMaximumPoints()
	{
		return maximumPoints;
	}

	public static int GetAge()
	{
		if (currentCharacter != null)
		{
			return currentCharacter.DeadnautInProgress.age;
		}
		return 0;
	}

	/// <summary>
	/// Reads the base attribute from VAWGBase for the chosen stat. It gives 0 when no character is
	/// selected and -1 only for a value outside the four Stats members.
	/// </summary>
	public static int GetStat(Stats stat)
	{
		if (currentCharacter == null)
		{
			return 0;
		}

		switch (stat)
		{
			case Stats.Vigor:
				return currentCharacter.DeadnautInProgress.VAWGBase[AgentTemplate.Attributes.VIGOR];

			case Stats.Acuity:
				return currentCharacter.DeadnautInProgress.VAWGBase[AgentTemplate.Attributes.ACUITY];

			case Stats.Wits:
				return currentCharacter.DeadnautInProgress.VAWGBase[AgentTemplate.Attributes.WITS];

			case Stats.Grit:
				return currentCharacter.DeadnautInProgress.VAWGBase[AgentTemplate.Attributes.GRIT];

			default:
				return -1;
		}
	}

	private static CharacterGenerator currentCharacter;
	public static CharacterGenerator CurrentCharacter
	{
		get { return currentCharacter; }
	}

	private static string currentOptionText;
	public static string CurrentOptionText
	{
		get { return currentOptionText; }
	}

	private static bool rosterLoaded;

	public static void SetCurrentOptionText(string text)
	{
		currentOptionText = text;
	}

	/// <summary>
	/// Autosave loop that never ends once started. Each second it saves only while this state is
	/// active and a character is selected, and it reuses one WaitForSeconds instance instead of
	/// allocating a new one each pass.
	/// </summary>
	private IEnumerator SaveCurrentCharacter()
	{
		WaitForSeconds wfs = new WaitForSeconds(1f);
		while (true)
		{
			if (GameStateManager.IsGameStateActive<CharacterGenerationGameState>() &&
				currentCharacter != null)
			{
				currentCharacter.SaveToRoster();
			}

			yield return wfs;
		}
	}

	/// <summary>
	/// Option arrays are built on the first request for a phase and keyed by phase alone, not by
	/// character, so later characters reuse the array built for whichever character first reached
	/// that phase.
	/// </summary>
	private static readonly Dictionary<Phases, BackstoryOption[]> allPhaseOptions =
		new Dictionary<Phases, BackstoryOption[]>(16);

	/// <summary>
	/// Snapshots refilled by GetCurrentPhaseOptions and emptied by UpdatePhase. GetOptionState
	/// reads them, so it reflects the state as of the last GetCurrentPhaseOptions call.
	/// </summary>
	private static readonly HashSet<BackstoryOption> selectedOptions = new HashSet<BackstoryOption>();
	private static readonly HashSet<BackstoryOption> unavailableOptions = new HashSet<BackstoryOption>();

	/// <summary>
	/// Reused by GetRequirements and GetSkills; each resets Length to 0 before appending.
	/// </summary>
	private static readonly StringBuilder sharedStringBuilder = new StringBuilder(256);
	
	public override void OnInitialisation()
	{
		// create crew boxes for preexisting characters
		List<DeadnautAgentGameModel> roster = Singleton<RootTemplateManager>.Instance.rosterManager.GetRoster();
		foreach (DeadnautAgentGameModel deadnaut in roster)
		{
			// When the first and second names are equal, the first name is cleared so the
			// character is treated as single-named, the same form SetName produces for a one-word
			// name.
			if (deadnaut.FirstName == deadnaut.SecondName)
			{
				deadnaut.FirstName = null;
			}

			CharacterGenerator character = new CharacterGenerator(deadnaut);

			Texture2D portrait;
			string filename = string.Empty;
			// (1,1,0,0) is the unedited image; ParsePortraitFilename overwrites both values before
			// they are used.
			Vector4 imageData = new Vector4(1f, 1f, 0, 0);
			ParsePortraitFilename(character.GetPortraitFilename(), out filename, out imageData);
			// An empty stored file name, or a file that fails to load, falls back to the default
			// portrait.
			if (string.IsNullOrEmpty(filename) || !UserResourcesManager.LoadResource(filename, out portrait))
			{
				portrait = CharacterGenerationWorldControl.DefaultPortrait;
			}

			CrewBoxContainerViewControl.AddCrewBox(character, portrait, false, imageData);
		}

		UnityEvents.StartAsCoroutine(SaveCurrentCharacter());
	}

	private static bool gameLogoActivitySet = false;

	public override void OnPostGameStateActivation()
	{
		if (!gameLogoActivitySet)
		{
			gameLogoActivitySet = true;

			GameObject[] logos = GameObject.FindGameObjectsWithTag("GameLogo");
			foreach (GameObject go in logos)
			{
				UserInterfaceObject logo = go.GetComponent<UserInterfaceObject>();
				logo.PlayUISpecialEffect(new NoiseUISpecialEffect());
			}
		}

		// This turn is reversed by TurnWorldViewRight with the same 0.55 on deactivation.
		CameraManager.Commands.TurnWorldViewLeft(0.55f);
		LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(CharacterGenerationGameState));
	}

	public override void OnPostGameStateDeactivation()
	{
		// Saving before the validity pass means the final edits are what gets checked and, if
		// invalid, deleted.
		if (currentCharacter != null)
		{
			currentCharacter.SaveToRoster();
		}

		HashSet<CharacterGenerator> generators = CrewBoxContainerViewControl.LinkedGenerators;
		// Holds every linked generator's portrait file name, duplicates included, so each name
		// acts as a reference count. Each deleted character removes one entry, and the file is
		// deleted only when no entry is left. For example, two characters share "a.png": if one is
		// invalid, one entry remains and the file is kept; if both are invalid, the second removal
		// leaves none and the file is deleted.
		List<string> allImagesInUse = generators.Select(x => { ParsePortraitFilename(x.GetPortraitFilename(), out string file, out Vector4 edit); return file; }).ToList();

		foreach (CharacterGenerator generator in generators)
		{
			if (!IsValidCharacter(generator))
			{
				// we need to delete this character now, as they are not valid

				// remove the crewbox, kill from roster
				CrewBoxContainerViewControl.RemoveCrewBox(generator);
				generator.DeleteFromRoster();

				// remove portrait resource
				string filename = string.Empty;
				Vector4 imageData;
				ParsePortraitFilename(generator.GetPortraitFilename(), out filename, out imageData);
				if (!string.IsNullOrEmpty(filename))
				{
					allImagesInUse.Remove(filename);
					if (!allImagesInUse.Contains(filename))
					{
						UserResourcesManager.DeleteResource(filename);
					}
				}
			}
		}

		CharacterGenerationWorldControl.TransitionToBlankSlate();
		currentCharacter = null;

		DatabaseManager.EncryptInMemoryDatabaseToFile(DatabaseManager.Databases.User);

		CameraManager.Commands.TurnWorldViewRight(0.55f);
	}

	public override void OnInput()
	{
		// Escape closes one layer at a time: portrait editing first, then the file browser, and
		// only then does it back out of the state. It is ignored while the camera is turning or a
		// text field is being edited.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (!CameraManager.IsWorldCameraRotating)
			{
				if (!TextInputViewControl.EditInProgress)
				{
					if (CharacterGenerationWorldControl.IsEditingPortrait)
					{
						CharacterGenerationWorldControl.EndPortraitEditing();
					}
					else if (CharacterGenerationWorldControl.IsFileBrowserWindowVisible)
					{
						CharacterGenerationWorldControl.BackOutFromFileBrowser();
					}
					else
					{
						GameStateManager.BackUpGameState();
					}
				}
			}
		}
	}

	/// <summary>
	/// The new character starts as female with the placeholder name "Enter" "Name", which the
	/// validity checks reject until it is changed. It is saved to the roster at once. It becomes
	/// current and the editor opens at Birth only when it is the sole roster entry; otherwise the
	/// current selection stays as it was.
	/// </summary>
	public static void CreateNewCharacter()
	{
		CharacterGenerationWorldControl.EndPortraitEditing();

		CharacterGenerator generator = new CharacterGenerator();
		generator.AssignPortraitFilename(string.Empty);
		generator.DeadnautInProgress.gender = AgentTemplate.Genders.FEMALE;
		generator.DeadnautInProgress.FirstName = "Enter";
		generator.DeadnautInProgress.SecondName = "Name";

		CrewBoxContainerViewControl.AddCrewBox(generator, CharacterGenerationWorldControl.DefaultPortrait, false);

		generator.SaveToRoster();

		List<DeadnautAgentGameModel> roster = Singleton<RootTemplateManager>.Instance.rosterManager.GetRoster();
		if (roster.Count == 1)
		{
			currentCharacter = generator;

			UpdatePhase();
			CharacterGenerationWorldControl.TransitionFromBlankSlate();
			CharacterGenerationWorldControl.SetActivePhase(Phases.Birth);
		}
	}

	public static void SetCurrentCharacter(CharacterGenerator character, Texture2D portrait, Vector4 imageData)
	{
		CharacterGenerationWorldControl.EndPortraitEditing();

		// The outgoing character is saved before the switch so its edits are kept.
		if (currentCharacter != null)
		{
			currentCharacter.SaveToRoster();
		}

		currentCharacter = character;
		CharacterGenerationWorldControl.PortraitPreviewViewControl.LoadImage(portrait);
		CharacterGenerationWorldControl.PortraitPreviewViewControl.SetImageEditData(imageData);

		CharacterGenerationWorldControl.TransitionFromBlankSlate();

		UpdatePhase();
	}

	/// <summary>
	/// Stores the edit inside the portrait string as "file,x,y,z,w", formatted with the invariant
	/// culture so decimals use '.' rather than a comma, which would break the split. Any earlier
	/// edit values are dropped by keeping only split[0]. For example, "p.png,1,1,0,0" with edit
	/// (2,2,0.5,0) becomes "p.png,2,2,0.5,0". It does nothing without a character or a portrait
	/// file name.
	/// </summary>
	public static void UpdateCurrentCharacterPortraitFileNameWithEdit(Vector4 editData)
	{
		if (currentCharacter != null && !string.IsNullOrEmpty(currentCharacter.GetPortraitFilename()))
		{
			string filename = currentCharacter.GetPortraitFilename();
			string[] split = filename.Split(',');
			if (split.Length == 1)
			{
				currentCharacter.AssignPortraitFilename(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
					filename, editData.x, editData.y, editData.z, editData.w));
			}
			else
			{
				currentCharacter.AssignPortraitFilename(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
					split[0], editData.x, editData.y, editData.z, editData.w));
			}
		}
	}

	/// <summary>
	/// Splits a stored portrait string, "file" or "file,x,y,z,w" as built above, into the file name
	/// and the edit values. Without edit values, or with unreadable ones, the edit is the untouched
	/// image (1,1,0,0); an empty string gives an empty file name.
	/// </summary>
	public static void ParsePortraitFilename(string portraitFilename, out string filename, out Vector4 imageData)
	{
		filename = string.Empty;
		imageData = new Vector4(1f, 1f, 0f, 0f);
		if (string.IsNullOrEmpty(portraitFilename))
		{
			return;
		}

		string[] split = portraitFilename.Split(',');
		filename = split[0];
		float x, y, z, w;
		// Edit values are taken only when there are exactly five parts and all four numbers parse.
		// Otherwise filename is still the first part and the edit stays at its default.
		if (split.Length == 5 && float.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(split[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y) &&
			float.TryParse(split[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z) && float.TryParse(split[4], NumberStyles.Float, CultureInfo.InvariantCulture, out w))
		{
			imageData = new Vector4(x, y, z, w);
		}
	}

	/// <summary>
	/// Expects a current character. The portrait file is deleted unless another character uses it.
	/// </summary>
	public static void DeleteCurrentCharacter()
	{
		CrewBoxContainerViewControl.RemoveCrewBox(currentCharacter);
		CharacterGenerationWorldControl.TransitionToBlankSlate();

		currentCharacter.DeleteFromRoster();

		// delete unused portrait
		string filename = string.Empty;
		Vector4 imageData;
		ParsePortraitFilename(currentCharacter.GetPortraitFilename(), out filename, out imageData);
		// The file is kept while any linked generator still references the same file name,
		// whatever its edit values.
		if (!string.IsNullOrEmpty(filename) && !CrewBoxContainerViewControl.LinkedGenerators.Any(x => { ParsePortraitFilename(x.GetPortraitFilename(), out string file, out Vector4 edit); return file == filename; }))
		{
			UserResourcesManager.DeleteResource(filename);
		}

		currentCharacter = null;
	}

	/// <summary>
	/// Returns the cached phase options minus any flaw the character already has, except this
	/// phase's own flaw. This keeps flaws from earlier phases from being offered again while the
	/// current one stays listed as selected. It also refills the selected and unavailable sets, so
	/// GetOptionState should be called after it. With no character it returns an empty array.
	/// </summary>
	public static BackstoryOption[] GetCurrentPhaseOptions()
	{
		if (currentCharacter == null)
		{
			return new BackstoryOption[0];
		}

		// get all options for the current phase, do not include those not available
		// cache and preserve the array for the player
		BackstoryOption[] options;
		if (!allPhaseOptions.TryGetValue(currentPhase, out options))
		{
			options = currentCharacter.GetAllOptions().ToArray();
			allPhaseOptions.Add(currentPhase, options);
		}

		// set/reset the selected options hashset
		selectedOptions.Clear();
		selectedOptions.UnionWith(currentCharacter.GetSelectedOptions());

		// set/reset unavailable options
		unavailableOptions.Clear();
		unavailableOptions.UnionWith(currentCharacter.GetUnavailableOptions());

		// create a list of flaws that are applied for the character
		IEnumerable<BackstoryOption> unavailableFlaws = currentCharacter.GetAssignedFlaws().Where(x => x != CurrentFlawForPhase).OfType<BackstoryOption>();
		return options.Except(unavailableFlaws).ToArray();
	}

	public static OptionStates GetOptionState(BackstoryOption option)
	{
		// Selected takes precedence when an option is in both sets; an option in neither is
		// Available.
		if (selectedOptions.Contains(option))
		{
			return OptionStates.Selected;
		}

		if (unavailableOptions.Contains(option))
		{
			return OptionStates.Unavailable;
		}

		return OptionStates.Available;
	}

	/// <summary>
	/// Moves the stat by one point. It expects a current character and leaves limits to AdjustVAWG.
	/// </summary>
	public static void ChangeStat(Stats stat, bool decrease)
	{
		int amount = 1;
		if (decrease)
		{
			amount = -1;
		}

		switch (stat)
		{
			case Stats.Vigor:
				currentCharacter.AdjustVAWG(AgentTemplate.Attributes.VIGOR, amount);
				break;

			case Stats.Acuity:
				currentCharacter.AdjustVAWG(AgentTemplate.Attributes.ACUITY, amount);
				break;

			case Stats.Wits:
				currentCharacter.AdjustVAWG(AgentTemplate.Attributes.WITS, amount);
				break;

			case Stats.Grit:
				currentCharacter.AdjustVAWG(AgentTemplate.Attributes.GRIT, amount);
				break;
		}
	}

	public static bool ChangeSituationFactor(AgentManager.SituationFactors factor, int value)
	{
		if (currentCharacter == null)
		{
			return false;
		}

		// clamp value into the range of supported values
		value = Mathf.Clamp(value, -1, 1);

		if (value == -1)
		{
			return currentCharacter.ResetSituationPreference(factor);
		}

		return currentCharacter.ApplySituationPreference(factor, value);
	}

	public static void TryMoveNextPhase()
	{
		CharacterGenerationWorldControl.EndPortraitEditing();
		if (!CanMoveToNextPhase)
		{
			return;
		}

		// CanMoveToNextPhase already rejects exactly 0 points, so the "Insufficient points."
		// branch runs only when points are below zero.
		if (GetPointsRemaining() > 0)
		{
			if (currentPhase == Phases.Birth ||
				currentPhase == Phases.Childhood ||
				currentCharacter.CanEndPhase())
			{
				// we need to ensure a trainer and flaw are selected for the character now
				if (currentPhase == Phases.Birth ||
					currentPhase == Phases.Childhood)
				{
					// In Birth and Childhood the first available option is picked automatically;
					// First throws if none is available.
					currentCharacter.AddOptionToCurrentPhase(currentCharacter.GetAvailableOptions().First());
				}

				currentCharacter.EndCurrentPhase();
				
				// we moved to the next phase, so re-evaluate the new phase
				UpdatePhase();
			}
		}
		else
		{
			// The message is cleared by ClearMessageCoroutine 2.5 seconds later.
			generationMessage = "Insufficient points.";
			UnityEvents.StartAsCoroutine(ClearMessageCoroutine());
		}
	}

	public static string GetRequirements()
	{
		if (currentCharacter == null)
		{
			return string.Empty;
		}

		sharedStringBuilder.Length = 0;

		// name
		if (currentCharacter.DeadnautInProgress.FullName.ToLower() == "enter name")
		{
			sharedStringBuilder.Append("Name is not valid. ");
		}

		// the first 3 stages are the standard required phases
		string phase = currentCharacter.GetCurrentPhase().name.ToLower();
		if (phase == "birth" ||
			phase == "childhood" ||
			phase == "young adulthood")
		{
			sharedStringBuilder.Append("Reach Early Career and choose a career option. ");
		}

		// early career
		// if the early career phase is active, it is missing at least a trainer
		else if (phase == "early career" &&
			currentCharacter.GetOptionOfTypeInCurrentPhase<BackstoryTrainer>() == null)
		{
			sharedStringBuilder.Append("Select an Early Career option. ");
		}

		if (sharedStringBuilder.Length == 0)
		{
			sharedStringBuilder.Append("This character is valid.\n(Late Career & Wisdom phases unavailable in the demo)");
		}

		return sharedStringBuilder.ToString();
	}

	/// <summary>
	/// Decides which characters are deleted on deactivation. A character is valid when the
	/// placeholder name has been changed and it has reached Late Career or Wisdom, or is in Early
	/// Career with a trainer.
	/// </summary>
	public static bool IsValidCharacter(CharacterGenerator character)
	{
		if (character.DeadnautInProgress.FullName.ToLower() == "enter name")
		{
			return false;
		}

		string phase = character.GetCurrentPhase().name.ToLower();
		if (phase == "wisdom" || phase == "late career")
		{
			return true;
		}
		else if (phase == "early career" &&
			character.GetOptionOfTypeInCurrentPhase<BackstoryTrainer>() != null)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Applies the same rule using the cached phase and trainer. With no character the name check
	/// is skipped and the last cached values decide.
	/// </summary>
	public static bool IsValidCharacter()
	{
		if (currentCharacter != null &&
			currentCharacter.DeadnautInProgress.FullName.ToLower() == "enter name")
		{
			return false;
		}

		if (currentPhase == Phases.Wisdom ||
			currentPhase == Phases.LateCareer)
		{
			return true;
		}
		else if (currentPhase == Phases.EarlyCareer && IsTrainerSelectedForCurrentPhase)
		{
			return true;
		}

		return false;
	}

	public static bool CanMoveToPreviousPhase
	{
		get
		{
			return (currentPhase != Phases.Birth) &&
			(currentCharacter != null);
		}
	}

	public static bool CanMoveToNextPhase
	{
		get
		{
			// early career is our max for this demo
			if (currentPhase == Phases.EarlyCareer)
			{
				return false;
			}

			// in order to advance to the next phase, several conditions must be met

			// there must be a character in progress
			if (currentCharacter == null)
			{
				return false;
			}

			// this may only move to the next phase if it is not the last phase
			if (currentPhase == Phases.Wisdom)
			{
				return false;
			}

			// may only move to the next phase if there are points remaining
			if (GetPointsRemaining() == 0)
			{
				return false;
			}

			// the trainer for the character may not be null
			// unless we are in the birth and childhood phases
			if (currentPhase != Phases.Birth &&
				currentPhase != Phases.Childhood &&
				!IsTrainerSelectedForCurrentPhase)
			{
				return false;
			}
			
			// the phase may not be null
			if (currentCharacter.GetCurrentPhase() == null)
			{
				return false;
			}

			return true;
		}
	}

	private static IEnumerator ClearMessageCoroutine()
	{
		yield return new WaitForSeconds(2.5f);
		generationMessage = string.Empty;
	}

	public static void TryMovePreviousPhase()
	{
		CharacterGenerationWorldControl.EndPortraitEditing();
		if (!CanMoveToPreviousPhase)
		{
			return;
		}

		// should not be able to move to the previous phase in the first place.
		// but if that happens, just return out of this method
		if (currentPhase == Phases.Birth)
		{
			return;
		}

		// The generator steps back a phase; UpdatePhase then re-reads the phase and its trainer
		// and flaw.
		currentCharacter.RewindHistory();

		// we moved to the previous phase, so re-evaluate the new phase
		UpdatePhase();
	}

	/// <summary>
	/// Maps the generator's phase name, compared in lower case, to Phases; an unrecognised name
	/// leaves currentPhase unchanged. Clearing the option sets makes GetOptionState report
	/// Available until GetCurrentPhaseOptions refills them.
	/// </summary>
	private static void UpdatePhase()
	{
		BackstoryPhase phase = currentCharacter.GetCurrentPhase();

		switch (phase.name.ToLower())
		{
			case "birth":
				currentPhase = Phases.Birth;
				break;
			case "childhood":
				currentPhase = Phases.Childhood;
				break;
			case "young adulthood":
				currentPhase = Phases.YoungAdult;
				break;
			case "early career":
				currentPhase = Phases.EarlyCareer;
				break;
			case "late career":
				currentPhase = Phases.LateCareer;
				break;
			case "wisdom":
				currentPhase = Phases.Wisdom;
				break;
		}

		selectedOptions.Clear();
		unavailableOptions.Clear();

		trainerSelected = currentCharacter.GetOptionOfTypeInCurrentPhase<BackstoryTrainer>();
		flawSelected = currentCharacter.GetOptionOfTypeInCurrentPhase<BackstoryFlaw>();

		CharacterGenerationWorldControl.SetActivePhase(currentPhase);
	}

	public static string GetSkills()
	{
		if (currentCharacter == null)
		{
			return string.Empty;
		}

		Dictionary<BackstorySkill, int> skills = currentCharacter.GetSkillBonuses();
		if (skills.Count == 0)
		{
			return "None.";
		}

		sharedStringBuilder.Length = 0;
		// Writes one "name: bonus" line per skill and trims the trailing newline; an empty skill
		// list returns "None.".
		foreach (KeyValuePair<BackstorySkill, int> pair in skills)
		{
			sharedStringBuilder.Append(string.Format("{0}: {1}\n", pair.Key.name, pair.Value));
		}

		return sharedStringBuilder.ToString().Trim();
	}

	public static string GetFlawsAndRelationships()
	{
		if (currentCharacter == null)
		{
			return string.Empty;
		}

		return "Unavailable in demo.";
	}

	public static string GetName()
	{
		if (currentCharacter == null)
		{
			return "Enter name";
		}

		return currentCharacter.DeadnautInProgress.FullName;
	}

	public static string GetGender()
	{
		if (currentCharacter == null)
		{
			return "m";
		}

		// Gives the first letter of the enum name, for example FEMALE gives "F"; with no character
		// it returns a lowercase "m".
		string gender = currentCharacter.DeadnautInProgress.gender.ToString().Substring(0, 1);
		return gender;
	}

	public static void ToggleGender()
	{
		CharacterGenerationWorldControl.EndPortraitEditing();

		if (currentCharacter == null)
		{
			return;
		}

		currentCharacter.DeadnautInProgress.gender = currentCharacter.DeadnautInProgress.gender == AgentTemplate.Genders.FEMALE ?
			AgentTemplate.Genders.MALE :
			AgentTemplate.Genders.FEMALE;
	}

	/// <summary>
	/// Returns false with nothing changed when there is no character or the name is blank.
	/// Otherwise it title-cases the name, stores it, and writes the final FullName back into name.
	/// With one word only the second name is set and the first is cleared. With more words the
	/// first word becomes the first name and the rest, joined by single spaces, the second name;
	/// for example "ada king lovelace" gives a first name from "ada" and a second name from "king
	/// lovelace".
	/// </summary>
	public static bool SetName(ref string name)
	{
		if (currentCharacter == null)
		{
			return false;
		}

		if (string.IsNullOrEmpty(name))
		{
			return false;
		}

		name = name.Trim();
		if (name.Length == 0)
		{
			return false;
		}

		// now process the name
		name = StringUtilities.SentenceToTitleCase(name);

		// first name and last name if possible
		PooledList<string> nameBits = new PooledList<string>(name.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries));
		int count = nameBits.Count;
		if (count == 1)
		{
			// use only the second name in this case
			currentCharacter.DeadnautInProgress.FirstName = null;

			if (nameBits[0].Length > 1)
			{
				// The one word is recased as first letter upper and the rest lower, so "McCoy"
				// would become "Mccoy"; a single letter is only trimmed.
				currentCharacter.SetSecondName(
					nameBits[0].Substring(0, 1).ToUpper() +
						nameBits[0].Substring(1).ToLower());
			}
			else
			{
				currentCharacter.SetSecondName(nameBits[0].Trim());
			}
		}
		else if (count > 1)
		{
			currentCharacter.SetFirstName(nameBits[0].Trim());
			nameBits.RemoveAt(0);
			currentCharacter.SetSecondName(StringUtilities.JoinAsString(nameBits, " ", false));
		}

		nameBits.Dispose();

		CrewBoxContainerViewControl.UpdateCrewBox(currentCharacter);
		name = currentCharacter.DeadnautInProgress.FullName;

		return true;
	}

	/// <summary>
	/// Flaw and trainer for the current phase, cached by UpdatePhase and kept in step by AddOption
	/// and RemoveOption.
	/// </summary>
	private static BackstoryOption flawSelected;
	public static BackstoryOption CurrentFlawForPhase
	{
		get { return flawSelected; }
	}
	public static bool IsFlawSelectedForCurrentPhase
	{
		get { return flawSelected != null; }
	}

	private static BackstoryOption trainerSelected;
	public static BackstoryOption CurrentTrainerForPhase
	{
		get { return trainerSelected; }
	}
	public static bool IsTrainerSelectedForCurrentPhase
	{
		get { return trainerSelected != null; }
	}

	/// <summary>
	/// Does nothing, with no message, when the option costs more than the remaining points. It
	/// expects a current character.
	/// </summary>
	public static void AddOption(BackstoryOption option)
	{
		// ensure that the character can afford this
		if (option.GetCost() > GetPointsRemaining())
		{
			return;
		}

		if (option is BackstoryTrainer)
		{
			trainerSelected = option;
		}
		else if (option is BackstoryFlaw)
		{
			flawSelected = option;
		}

		currentCharacter.AddOptionToCurrentPhase(option);
	}

	public static void RemoveOption(BackstoryOption option)
	{
		// all trainers and flaws are required,
		// so check the opposite option when removing
		if (option is BackstoryTrainer)
		{
			trainerSelected = null;
		}
		else if (option is BackstoryFlaw)
		{
			// Removing a flaw is refused when it would leave points below zero. For example, with
			// 1 point left and a flaw costing -3, 1 + -3 = -2, so the flaw stays. Trainers are
			// removed without this check.
			int points = currentCharacter.GetPointsRemaining() + option.GetCost();
			if (points < 0)
			{
				// cannot afford whatever is remaining
				return;
			}

			flawSelected = null;
		}

		currentCharacter.RemoveOption(option);
	}
}
