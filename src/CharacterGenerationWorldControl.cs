/*
 * Runs the character generation screen: it swaps the file browser and editor windows, dims or
 * hides views for a blank slate, switches between phase panels, hands out portraits by gender and
 * age, and handles cropping of the preview portrait. Inspector fields set up in the scene feed a
 * single instance that static members reach through Instance. ConfigureDelegate builds the static
 * phase lookup first, and the data delegate start enters the blank slate and registers portraits.
 * After initialisation, four endless polling coroutines keep the option colours, phase buttons,
 * stability toggles and crop button in step with CharacterGenerationGameState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CharacterGenerationWorldControl : WorldControlDataDelegate<CharacterGenerationWorldControl, CharacterGenerationDataDelegate>
{
    /// <summary>
    /// Tests activeSelf, so it reports the window's own flag even when a parent is inactive.
    /// </summary>
    public static bool IsFileBrowserWindowVisible
    {
        get 
        {
            return Instance.fileBrowserWindow.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Only toggles the two windows; the portrait preview and game state are left as they are.
    /// </summary>
    public static void BackOutFromFileBrowser()
    {
        Instance.fileBrowserWindow.gameObject.SetActive(false);
        Instance.characterGenWindow.gameObject.SetActive(true);

    }
	
    #region Properties

    public static CrewBoxContainerViewControl CrewBoxContainer
    {
        get
        {
            return Instance.crewBoxContainer;
        }
    }

    public static PortraitViewControl PortraitPreviewViewControl
    {
        get
        {
            return Instance.portraitPreview;
        }
    }

    public static Texture2D DefaultPortrait
    {
        get 
        {
            return Instance.defaultPortrait;
        }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Starts in the blank slate, then registers the default texture and every non-null configured
    /// portrait with PortraitViewControl.
    /// </summary>
    protected override void OnWorldControlDataDelegateStart()
    {
        TransitionToBlankSlate();

        PortraitViewControl.AddInternalTextureAsset(defaultPortrait);

        // An empty or unassigned portrait array is allowed and just skips registration.
        if (internalPortraits != null && internalPortraits.Length > 0)
        {
            foreach (var internalPortrait in internalPortraits)
            {
                if (internalPortrait.Portrait != null)
                {
                    PortraitViewControl.AddInternalTextureAsset(internalPortrait.Portrait);
                }
            }
        }
        
        
    }

    /// <summary>
    /// Makes every configured portrait eligible again for GetUnusedPortraitForDeadnaut.
    /// </summary>
    public static void ClearUsedPortraits()
    {
        Instance.usedPortraits.Clear();
    }

    /// <summary>
    /// Maps the deadnaut's gender and age to a portrait bucket, picks an unused portrait from it
    /// and marks it used, so repeated calls do not hand out the same portrait until
    /// ClearUsedPortraits runs.
    /// </summary>
    public static Texture2D GetUnusedPortraitForDeadnaut(DeadnautAgentGameEntity deadnaut)
    {
     
        PortraitGender gender = PortraitGender.Male;
        PortraitAge age = PortraitAge.Young;

        var deadnautGameModel = deadnaut.GetGameModel<DeadnautAgentGameModel>();

        gender = (deadnautGameModel.gender == AgentTemplate.Genders.MALE) ? PortraitGender.Male : PortraitGender.Female;

        // Ages under 30 are young and over 40 are old. Ages 30 to 40 inclusive get a coin flip:
        // the integer Random.Range excludes its upper bound, so it yields 0 (Young) or 1 (Old).
        // For example, age 35 can land in either bucket.
        if (deadnautGameModel.age < 30)
        {
            age = PortraitAge.Young;
        }
        else if (deadnautGameModel.age > 40)
        {
            age = PortraitAge.Old;
        }
        else
        {
            age = (PortraitAge)(Random.Range(0, 2));
        }

        // Filters on both gender and age and drops portraits already in usedPortraits. Entries
        // match by reference, because InternalCharacterPortrait has no equality override.
        List<InternalCharacterPortrait> internalPortraitsForGenderAndAge = 
            Instance.internalPortraits.Where(x => x.Age == age && x.Gender == gender && !Instance.usedPortraits.Contains(x))
                
            .ToList();

        // When no portrait is left in the bucket, the default portrait is used and nothing is
        // recorded as used.
        Texture2D portrait = Instance.defaultPortrait;

        if (internalPortraitsForGenderAndAge.Count > 0)
        {
            var pickedPortrait = NumericUtilities.Random(internalPortraitsForGenderAndAge);
            portrait = pickedPortrait.Portrait;
            Instance.usedPortraits.Add(pickedPortrait);
        }

        // Returns a new Texture2D instance, not the asset itself, so the caller receives its own
        // copy.
        return Instantiate(portrait);
    }
    #endregion

    #region Character Portraits

    public enum PortraitGender
    {
        Male,
        Female
    }
    public enum PortraitAge
    {
        Young,
        Old
    }

    /// <summary>
    /// Portrait entry set in the inspector. Gender and age decide which deadnauts it can be handed
    /// to.
    /// </summary>
    [System.Serializable]
    public class InternalCharacterPortrait
    {
        [SerializeField]
        private PortraitGender gender;
        public PortraitGender Gender 
        {
            get
            {
                return gender;
            }
        }
        [SerializeField]
        private PortraitAge age;
        public PortraitAge Age
        {
            get
            {
                return age;
            }
        }
        [SerializeField]
        public Texture2D portrait;
        public Texture2D Portrait
        {
            get
            {
                return portrait;
            }
        }
    }

    [SerializeField]
    private ViewControl fileBrowserWindow;

    [SerializeField]
    private ViewControl characterGenWindow;

	[SerializeField]
	ButtonViewControl cropPortraitButton;
	[SerializeField]
	InternalCharacterPortrait[] internalPortraits;

    [SerializeField]
    private ButtonViewControl previousPhaseButton;
    [SerializeField]
    private ButtonViewControl nextPhaseButton;

    [SerializeField]
    private FrameViewControl blankFrame;

    [SerializeField]
    private PortraitViewControl portraitPreview;

    [SerializeField]
    private CrewBoxViewControl selectedCrewBox;

    [SerializeField]
    private CrewBoxContainerViewControl crewBoxContainer;

    [SerializeField]
    private Texture2D defaultPortrait;

	/// <summary>
	/// Portraits already assigned in this session. GetUnusedPortraitForDeadnaut adds to it and
	/// ClearUsedPortraits empties it.
	/// </summary>
	private HashSet<InternalCharacterPortrait> usedPortraits = new HashSet<InternalCharacterPortrait>();
	
    #region Transition To and From Blank Slate

    /// <summary>
    /// Views that TransitionToBlankSlate sets to half alpha and TransitionFromBlankSlate restores.
    /// </summary>
    [SerializeField]
    private ViewControl[] fadedForBlankSlate;

    [SerializeField]
    private ViewControl[] hiddenForBlankSlate;

    /// <summary>
    /// Dims the faded views to alpha 0.5, deactivates the hidden views and shows the blank frame.
    /// </summary>
    public static void TransitionToBlankSlate()
    {
        // A blank frame that is already active means the transition has been applied, so a repeat
        // call changes nothing.
        if (Instance.blankFrame.gameObject.activeInHierarchy)
        {
            return;
        }

        foreach (var view in Instance.fadedForBlankSlate)
        {
            view.ApplyPerMaterialProperty(
                "_Alpha",
                0.5f
                );
        }

        foreach (var view in Instance.hiddenForBlankSlate)
        {
            view.gameObject.SetActive(false);
        }

        Instance.blankFrame.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reverses TransitionToBlankSlate, and does nothing when the blank frame is not active in the
    /// hierarchy.
    /// </summary>
    public static void TransitionFromBlankSlate()
    {
        if (!Instance.blankFrame.gameObject.activeInHierarchy)
        {
            return;
        }

        Instance.blankFrame.gameObject.SetActive(false);

        // Each view returns to its own recorded starting alpha rather than to a fixed 1.
        foreach (var view in Instance.fadedForBlankSlate)
        {
            view.ApplyPerMaterialProperty(
                "_Alpha", 
                view.StartingMaterialBlockAlpha
                );
        }
        foreach (var view in Instance.hiddenForBlankSlate)
        {
            // Positioning is applied both before and after the view is reactivated.
            view.ApplyPositioning(false);
            view.gameObject.SetActive(true);
            view.ApplyPositioning(false);
        }
    }

    #endregion

    #region Phases

    /// <summary>
    /// Links one generation phase to its frame, its optional panel and its option container.
    /// SetActivePhase and UpdateContainer look these up by phase.
    /// </summary>
    [System.Serializable]
    public class PhaseUserInterface
    {
        [SerializeField]
        private CharacterGenerationGameState.Phases phase;
        public CharacterGenerationGameState.Phases Phase
        {
            get
            {
                return phase;
            }
        }

        [SerializeField]
        private ViewControl phaseFrame;
        public ViewControl PhaseFrame
        {
            get
            {
                return phaseFrame;
            }
        }

        [SerializeField]
        private ViewControl phasePanel;
        public ViewControl PhasePanel
        {
            get
            {
                return phasePanel;
            }
        }

        [SerializeField]
        private ContainerViewControl optionContainer;
        public ContainerViewControl OptionContainer
        {
            get
            {
                return optionContainer;
            }
        }

    }

    [SerializeField]
    private PhaseUserInterface[] phases;
    
    [SerializeField]
    private CharGenStabilityOption[] stabilityButtons;

    /// <summary>
    /// Dims every phase frame to 0.5 and hides every panel, then brightens and shows only the
    /// requested phase. It needs phasesDict from ConfigureDelegate; a phase with no entry throws
    /// KeyNotFoundException. The requested phase's panel must be set, because only the loop checks
    /// panels for null.
    /// </summary>
    public static void SetActivePhase(CharacterGenerationGameState.Phases phase)
    {
        foreach (var pair in phasesDict)
        {
            SetAlpha(pair.Value.PhaseFrame, 0.5f);
            if (pair.Value.PhasePanel != null)
            {
                pair.Value.PhasePanel.gameObject.SetActive(false);
            }
        }
        SetAlpha(phasesDict[phase].PhaseFrame, 1f);
        phasesDict[phase].PhasePanel.gameObject.SetActive(true);
        phasesDict[phase].PhasePanel.ApplyPositioning(false);

        // Refreshes data and option colours at once instead of waiting for the next polling tick.
        DataDelegate.Update();

        UpdateContainer();
    }

    /// <summary>
    /// GetComponentsInChildren includes the parent's own ViewControl but, in this overload, only
    /// active children, so inactive children keep their alpha.
    /// </summary>
    private static void SetAlpha(ViewControl parent, float alpha)
    {
        foreach (var view in parent.GetComponentsInChildren<ViewControl>())
        {
            view.ApplyPerMaterialProperty(
                "_Alpha", alpha
                );
        }
    }

    /// <summary>
    /// Polls every 0.05 seconds. While a character is being edited, the crop button shows only when
    /// the preview holds a portrait that is neither null nor the DefaultPortrait reference.
    /// </summary>
    IEnumerator UpdateCropButton()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.05f);

        while (true)
        {
            if (CharacterGenerationGameState.CurrentCharacter != null)
            {
                if (portraitPreview.Portrait == null || portraitPreview.Portrait == DefaultPortrait)
                {
                    cropPortraitButton.gameObject.SetActive(false);
                }
                else
                {
                    cropPortraitButton.gameObject.SetActive(true);
                }
            }

            yield return wfs;
        }
    }

    public static bool IsEditingPortrait
    {
        get
        {
            return PortraitPreviewViewControl.IsEditInProgress;
        }
    }

    /// <summary>
    /// Snapshot taken when editing starts, so a cancelled edit can restore the earlier crop and
    /// scale. It is static and shared by all callers.
    /// </summary>
    static Vector4 previousImageData; 
    /// <summary>
    /// Must be called before EndPortraitEditing for a cancel to restore the right data. The button
    /// label changes only when the button is visible.
    /// </summary>
    public static void StartPortraitEditing()
    {
        previousImageData = PortraitPreviewViewControl.GetImageEditData();
        PortraitPreviewViewControl.StartEditing();
        if (Instance.cropPortraitButton.gameObject.activeSelf && Instance.cropPortraitButton.gameObject.activeInHierarchy)
        {
            Instance.cropPortraitButton.SetText("Finish");
        }
    }

    /// <summary>
    /// Does nothing unless an edit is in progress.
    /// </summary>
    public static void EndPortraitEditing(bool cancel = false)
    {
        if (PortraitPreviewViewControl.IsEditInProgress)
        {
            PortraitPreviewViewControl.EndEditing(cancel);
            if (Instance.cropPortraitButton.gameObject.activeSelf && Instance.cropPortraitButton.gameObject.activeInHierarchy)
            {
                Instance.cropPortraitButton.SetText("Crop & Scale");
            }
            // A confirmed edit pushes the new edit data to the crew box and to the current
            // character's portrait file name.
            if (!cancel)
            {
                CrewBoxContainerViewControl.UpdateCrewBox(CharacterGenerationGameState.CurrentCharacter, null, PortraitPreviewViewControl.GetImageEditData());
                CharacterGenerationGameState.UpdateCurrentCharacterPortraitFileNameWithEdit(PortraitPreviewViewControl.GetImageEditData());
            }
            else
            {
                // A cancel puts back the data captured by StartPortraitEditing.
                PortraitPreviewViewControl.SetImageEditData(previousImageData);
            }
        }
    }

    /// <summary>
    /// Every 0.1 seconds, mirrors the current character's five situation preferences onto the
    /// stability toggle buttons.
    /// </summary>
    IEnumerator UpdateStabilityButtons()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        Dictionary<AgentManager.SituationFactors, int> stabilitySettings = new Dictionary<AgentManager.SituationFactors, int>();

        while (true)
        {
            if (CharacterGenerationGameState.CurrentCharacter != null)
            {
                // The dictionary is reused across ticks, so it is cleared first; otherwise Add
                // would throw on the duplicate keys.
                stabilitySettings.Clear();

                stabilitySettings.Add(AgentManager.SituationFactors.ISOLATION, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.ISOLATION]);
                stabilitySettings.Add(AgentManager.SituationFactors.COLLAPSE, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.COLLAPSE]);
                stabilitySettings.Add(AgentManager.SituationFactors.CONFINEMENT, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.CONFINEMENT]);
                stabilitySettings.Add(AgentManager.SituationFactors.DEATH, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.DEATH]);
                stabilitySettings.Add(AgentManager.SituationFactors.COMBAT, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.COMBAT]);

                for (int i = 0; i < stabilityButtons.Length; i++)
                {
                    var button = stabilityButtons[i];
                    // A button whose EnvironmentFactor is not one of the five copied factors
                    // throws KeyNotFoundException.
                    var setting = stabilitySettings[button.EnvironmentFactor];

                    CharGenStabilityOption.SituationSettings buttonSetting = CharGenStabilityOption.SituationSettings.None;

                    // Maps -1 to Neutral, 0 to Negative and 1 to Positive; any other value stays
                    // None and matches no button.
                    if (setting == -1)
                    {
                        buttonSetting = CharGenStabilityOption.SituationSettings.Neutral;
                    }
                    else if (setting == 0)
                    {
                        buttonSetting = CharGenStabilityOption.SituationSettings.Negative;
                    }
                    else if (setting == 1)
                    {
                        buttonSetting = CharGenStabilityOption.SituationSettings.Positive;
                    }

                    // Only the button whose setting matches is toggled on. For example, COMBAT at
                    // 1 maps to Positive, so the COMBAT Positive button turns on and its Neutral
                    // and Negative buttons turn off.
                    button.SetToggleState(buttonSetting == button.SituationSetting);
                }   
            }
            yield return wfs;
        }
    }

    /// <summary>
    /// Shows each phase navigation button only while the game state allows that move, checked every
    /// 0.1 seconds.
    /// </summary>
    IEnumerator UpdateButtonVisibility()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        while (true)
        {
            nextPhaseButton.gameObject.SetActive(CharacterGenerationGameState.CanMoveToNextPhase);
            previousPhaseButton.gameObject.SetActive(CharacterGenerationGameState.CanMoveToPreviousPhase);

            yield return wfs;
        }
    }

    IEnumerator UpdateOptionContainer()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        while (true)
        {
            UpdateContainer();

            yield return wfs;
        }
    }

    /// <summary>
    /// Colours each option in the current phase's container: white when Available, gray when
    /// Unavailable, yellow when Selected. Any other state keeps its previous colour.
    /// </summary>
    static void UpdateContainer()
    {
        // phasesDict stays null until ConfigureDelegate runs, so early calls are skipped.
        if (phasesDict != null)
        {
            var optionContainer = phasesDict[CharacterGenerationGameState.CurrentPhase].OptionContainer;
            if (optionContainer != null)
            {
                foreach (var viewToObject in optionContainer.ControlsToObjects)
                {
                    var view = viewToObject.Key;
                    var option = viewToObject.Value as BackstoryOption;

                    CharacterGenerationGameState.OptionStates optionState = CharacterGenerationGameState.GetOptionState(option);

                    if (optionState == CharacterGenerationGameState.OptionStates.Available)
                    {
                        view.ApplyPerMaterialProperty(
                            "_FaceColor",
                            Color.white
                        );
                    }
                    else if (optionState == CharacterGenerationGameState.OptionStates.Unavailable)
                    {
                        view.ApplyPerMaterialProperty(
                            "_FaceColor",
                            Color.gray
                        );
                    }
                    else if (optionState == CharacterGenerationGameState.OptionStates.Selected)
                    {
                        view.ApplyPerMaterialProperty(
                            "_FaceColor",
                            Color.yellow
                        );
                    }
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Static lookup from phase to UI entry. Static members such as SetActivePhase and
    /// UpdateContainer share it.
    /// </summary>
    static Dictionary<CharacterGenerationGameState.Phases, PhaseUserInterface> phasesDict;


    #endregion

    /// <summary>
    /// Builds the phase lookup and dims all phases before any phase is made active.
    /// </summary>
    public override void ConfigureDelegate(ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
    {
        // ToDictionary throws ArgumentException if two entries in the phases array share a phase.
        phasesDict = phases.ToDictionary(x => x.Phase, x => x);

        foreach (var pair in phasesDict)
        {
            SetAlpha(pair.Value.PhaseFrame, 0.5f);
            if (pair.Value.PhasePanel != null)
            {
                pair.Value.PhasePanel.gameObject.SetActive(false);
            }
        }

        // Sets a 0.1 second update rate, initialisation after CharacterGenerationGameState, and no
        // suspending game state.
        updateRate = 0.1f;
        initialiseAfterGameState = typeof(CharacterGenerationGameState);
        suspendOnGameState = null;
    }

    /// <summary>
    /// The four polling loops start only after data delegate initialisation, so phasesDict and the
    /// game state already exist.
    /// </summary>
    public override void OnPostDataDelegateInitialisation()
    {
        StartSelfEnablingCoroutine(UpdateOptionContainer());
        StartSelfEnablingCoroutine(UpdateButtonVisibility());
        StartSelfEnablingCoroutine(UpdateStabilityButtons());
        StartSelfEnablingCoroutine(UpdateCropButton());
    }
}
