/*
 * Shows one crew member as a portrait, a short name and a button that toggles the character's
 * active state on the roster. ConfigureCrewBox and UpdateCharacter only set updateControl, and the
 * next play-mode update rebuilds the name text and button label from the linked generator's data.
 * Every play-mode update also fades the box's other child controls by whether the box is selected,
 * hovered or neither. IsActive holds the container's selection and is separate from the roster
 * state shown on the button.
 */
using UnityEngine;

public class CrewBoxViewControl : ViewControl
{
    private CharacterGenerator linkedCharacterGenerator;
    private Texture2D linkedCharacterPortrait;

    [SerializeField]
    private PortraitViewControl portraitControl;
    [SerializeField]
    private LabelViewControl nameControl;
    [SerializeField]
    private FrameViewControl backgroundFrameViewControl;
    [SerializeField]
    private ButtonViewControl activeButton;
    [Multiline]
    public string Text = "Crew member";

    private bool isActive;

    /// <summary>
    /// Set when character data or roster state changes and cleared by the next play-mode update
    /// once the labels are rebuilt.
    /// </summary>
    private bool updateControl;

    /// <summary>
    /// Filled on the first play-mode update; until then OnViewControlEnable does nothing.
    /// </summary>
    private ViewControl[] cachedChildren;
    
    public CharacterGenerator LinkedCharacterGenerator
    {
        get
        {
            return linkedCharacterGenerator;
        }
    }

    public Texture2D LinkedCharacterPortrait
    {
        get
        {
            return linkedCharacterPortrait;
        }
    }

    public PortraitViewControl PortraitControl
    {
        get
        {
            return portraitControl;
        }
    }

    public bool IsActive
    {
        get
        {
            return isActive;
        }

        set
        {
            isActive = value;
        }
    }

    public override void OnViewControlValidate()
    {
        if (nameControl != null)
        {
            nameControl.Text = Text;
        }
    }

    public override void OnViewControlUpdate()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (cachedChildren == null)
        {
            cachedChildren = GetComponentsInChildren<ViewControl>();
        }

        // The name, portrait and button are skipped; every other child is faded each frame with
        // the same 0.9 argument. A selected box passes the largest float times frame time, a
        // hovered box 3.5 times frame time, and any other box minus 3.5 times frame time.
        for (int i = 0; i < cachedChildren.Length; i++)
        {
            if (cachedChildren[i] == nameControl)
            {
                continue;
            }

            if (cachedChildren[i] == portraitControl)
            {
                continue;
            }

            if (cachedChildren[i] == activeButton)
            {
                continue;
            }

            if (isActive)
            {
                cachedChildren[i].Fade(float.MaxValue * Time.deltaTime, float.NaN, 0.9f);
            }
            else if (IsMouseOver)
            {
                cachedChildren[i].Fade(3.5f * Time.deltaTime, float.NaN, 0.9f);
            }
            else
            {
                cachedChildren[i].Fade(-3.5f * Time.deltaTime, float.NaN, 0.9f);
            }
        }

        if (updateControl)
        {
            updateControl = false;

            // Display lastname and first initial
            string firstName = linkedCharacterGenerator.DeadnautInProgress.FirstName.Trim();
            string lastName = linkedCharacterGenerator.DeadnautInProgress.SecondName.Trim();
            if (firstName.Length > 0 && lastName.Length > 0 && firstName != lastName)
            {
                nameControl.Text = string.Format("{0}, {1}.", lastName, firstName.Substring(0, 1));
            }
            else
            {
                nameControl.Text = firstName.Length > 0 ? firstName : lastName;
            }

            // An empty name or the placeholder "enter name", in any letter case, hides the label.
            if (string.IsNullOrEmpty(nameControl.Text) || nameControl.Text.ToLower() == "enter name")
            {
                nameControl.gameObject.SetActive(false);
            }
            else
            {
                nameControl.gameObject.SetActive(true);
            }
            
            // The button label shows the roster state, not the box selection.
            activeButton.SetText(IsActiveOnRoster() ? "Active" : "Inactive");
        }
    }

    /// <summary>
    /// False without a linked generator; otherwise asks the roster manager about the character in
    /// progress.
    /// </summary>
    private bool IsActiveOnRoster()
    {
        if (linkedCharacterGenerator == null)
        {
            return false;
        }
        RosterManager rosterManager = Singleton<RootTemplateManager>.Instance.rosterManager;
        return rosterManager.IsActive(linkedCharacterGenerator.DeadnautInProgress);
    }

    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        if (inputState.LeftMouseButton)
        {
            if (child == activeButton)
            {
                if (linkedCharacterGenerator == null)
                {
                    return;
                }
                RosterManager rosterManager = Singleton<RootTemplateManager>.Instance.rosterManager;
                // Flips the roster state and flags a refresh so the button text follows on the
                // next update.
                bool setToActive = !IsActiveOnRoster();
                rosterManager.SetActive(linkedCharacterGenerator.DeadnautInProgress, setToActive);
                updateControl = true;
            }
        }
    }

    public void ConfigureCrewBox(CharacterGenerator character, Texture2D originalPortrait, Vector4 imageData)
    {
        UpdateCharacter(character);
        UpdatePortrait(originalPortrait, imageData);
    }

    public void UpdateCharacter(CharacterGenerator character)
    {
        linkedCharacterGenerator = character;
        updateControl = true;
    }

    /// <summary>
    /// Flags a refresh of the existing link; does nothing when no character is linked.
    /// </summary>
    public void UpdateCharacter()
    {
        if (linkedCharacterGenerator != null)
        {
            updateControl = true;
        }
    }

    public void UpdatePortrait(Texture2D portrait, Vector4 imageData)
    {
        // A null portrait keeps the current image and linked portrait, but the new edit data is
        // still applied.
        if (portrait != null)
        {
            portraitControl.LoadImage(portrait);
            linkedCharacterPortrait = portrait;
        }

        portraitControl.SetImageEditData(imageData);
    }

    /// <summary>
    /// On enable the fade uses the largest or smallest float times frame time instead of the 3.5
    /// rate, and hover is not considered.
    /// </summary>
    public override void OnViewControlEnable()
    {
        if (cachedChildren == null)
        {
            return;
        }

        for (int i = 0; i < cachedChildren.Length; i++)
        {
            if (cachedChildren[i] == nameControl)
            {
                continue;
            }

            if (cachedChildren[i] == portraitControl)
            {
                continue;
            }

            if (cachedChildren[i] == activeButton)
            {
                continue;
            }

            if (isActive)
            {
                cachedChildren[i].Fade(float.MaxValue * Time.deltaTime, float.NaN, 0.9f);
            }
            else
            {
                cachedChildren[i].Fade(float.MinValue * Time.deltaTime, float.NaN, 0.9f);
            }
        }
    }
}
