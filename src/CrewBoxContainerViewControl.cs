/*
 * Keeps a scrollable column of crew boxes, one per character generator, behind static methods that
 * act on a single instance fetched from CharacterGenerationWorldControl on first use. Boxes are
 * pooled: removed ones are hidden and pushed onto a stack for reuse, and otherwise the hidden
 * template is cloned. A window of five boxes starting at currentCrewBoxIndex is shown, stacked
 * downward from the template's position, and the up and down buttons and the mouse wheel move that
 * index by one. Clicking a box in use makes it the only selected one and sends its character,
 * portrait and image edit data to CharacterGenerationGameState.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrewBoxContainerViewControl : ViewControl
{
    /// <summary>
    /// Number of crew boxes shown at once.
    /// </summary>
    private const int crewBoxSlots = 5;

    /// <summary>
    /// Set by Initialise, which runs from OnViewControlStart or AddCrewBox; the other static
    /// members assume it is already set.
    /// </summary>
    private static CrewBoxContainerViewControl instance;

    [SerializeField]
    private ButtonViewControl upButton;
    [SerializeField]
    private ButtonViewControl downButton;
    [SerializeField]
    private CrewBoxViewControl crewBoxTemplateControl;

    /// <summary>
    /// Index of the last layout; UpdateCrewBoxes lays out again only when the current index differs
    /// or a caller forces it.
    /// </summary>
    private int previousCrewBoxIndex;
    private int currentCrewBoxIndex;
    /// <summary>
    /// Vertical step between boxes, measured once from the template.
    /// </summary>
    private float boxHeight;
    /// <summary>
    /// Static, so the measuring and hiding in Initialise happen once.
    /// </summary>
    private static bool initialised;

    /// <summary>
    /// Free boxes waiting for reuse.
    /// </summary>
    private Stack<CrewBoxViewControl> availableCrewBoxes = new Stack<CrewBoxViewControl>(10);
    /// <summary>
    /// Boxes in use, in display order.
    /// </summary>
    private List<CrewBoxViewControl> activeCrewBoxes = new List<CrewBoxViewControl>(10);
    /// <summary>
    /// One box per character; each character can be added only once, as Dictionary.Add throws on a
    /// repeated key.
    /// </summary>
    private Dictionary<CharacterGenerator, CrewBoxViewControl> linkedCrewBoxes = new Dictionary<CharacterGenerator, CrewBoxViewControl>(10);
    /// <summary>
    /// Same boxes as activeCrewBoxes, kept for fast membership tests on clicks.
    /// </summary>
    private HashSet<CrewBoxViewControl> crewBoxActiveSet = new HashSet<CrewBoxViewControl>();

    public static HashSet<CharacterGenerator> LinkedGenerators
    {
        get
        {
            // Returns a new set, so callers cannot change the container's links through it.
            return new HashSet<CharacterGenerator>(instance.linkedCrewBoxes.Keys);
        }
    }

    public override void OnViewControlStart()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        Initialise();

    }

    private static void Initialise()
    {
        if (initialised)
        {
            return;
        }

        if (instance == null)
        {
            instance = CharacterGenerationWorldControl.CrewBoxContainer;
        }

        instance.upButton.gameObject.SetActive(false);
        instance.downButton.gameObject.SetActive(false);
        instance.crewBoxTemplateControl.ForcePositionAndBoundsUpdate();
        // Box step is the template's view height plus its visual bounds modifier, read after a
        // forced bounds update.
        instance.boxHeight = instance.crewBoxTemplateControl.ViewBounds.size.y + instance.crewBoxTemplateControl.VisualBoundsModifier.y;
        // The template is hidden once measured; only clones are shown.
        instance.crewBoxTemplateControl.gameObject.SetActive(false);
        initialised = true;
    }


    public static void AddCrewBox(CharacterGenerator character, Texture2D originalPortrait, bool setAsActive = false, Vector4 imageData = default(Vector4))
    {
        // An all-zero image data argument is replaced by (1, 1, 0, 0).
        if (imageData == default(Vector4))
        {
            imageData = new Vector4(1f, 1f, 0f, 0f);
        }

        Initialise();

        CrewBoxViewControl crewBox;
        if (instance.availableCrewBoxes.Count > 0)
        {
            crewBox = instance.availableCrewBoxes.Pop();
        }
        else
        {
            GameObject newCrewBox = Instantiate(instance.crewBoxTemplateControl.gameObject);
            newCrewBox.SetActive(false);
            crewBox = newCrewBox.GetComponent<CrewBoxViewControl>();
        }

        // Boxes are parented under the container with no local rotation; UpdateCrewBoxes sets
        // their position.
        crewBox.transform.parent = instance.transform;
        crewBox.transform.localRotation = Quaternion.identity;

        crewBox.ConfigureCrewBox(character, originalPortrait, imageData);

        instance.activeCrewBoxes.Add(crewBox);
        instance.linkedCrewBoxes.Add(character, crewBox);
        instance.crewBoxActiveSet.Add(crewBox);

        if (setAsActive)
        {
            instance.SetActiveCrewBox(crewBox);
        }
        // Forced, since the list changed even when the index did not.
        instance.UpdateCrewBoxes(true);
    }

    public static void RemoveCrewBox(CharacterGenerator character)
    {
        CrewBoxViewControl crewBox;
        if (instance.linkedCrewBoxes.TryGetValue(character, out crewBox))
        {
            // A removed box is deselected and hidden before going back to the pool, and the forced
            // layout moves later boxes up into its place.
            crewBox.IsActive = false;
            crewBox.gameObject.SetActive(false);
            instance.linkedCrewBoxes.Remove(character);
            instance.activeCrewBoxes.Remove(crewBox);
            instance.availableCrewBoxes.Push(crewBox);
            instance.crewBoxActiveSet.Remove(crewBox);
            instance.UpdateCrewBoxes(true);
        }
    }

    public static void UpdateCrewBox(CharacterGenerator character, Texture2D originalPortrait, Vector4 imageData)
    {
        CrewBoxViewControl crewBox;
        if (instance.linkedCrewBoxes.TryGetValue(character, out crewBox))
        {
            crewBox.ConfigureCrewBox(character, originalPortrait, imageData);
        }
    }

    /// <summary>
    /// Flags the box to rebuild its name and roster button text from the character's current data.
    /// </summary>
    public static void UpdateCrewBox(CharacterGenerator character)
    {
        CrewBoxViewControl crewBox;
        if (instance.linkedCrewBoxes.TryGetValue(character, out crewBox))
        {
            crewBox.UpdateCharacter();
        }
    }

    public override void OnViewControlUpdate()
    {
        UpdateCrewBoxes();
    }

    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        if (child == null)
        {
            return;
        }

        // Null for the buttons and for any child that is not a crew box.
        CrewBoxViewControl crewBox = child as CrewBoxViewControl;

        if (child == upButton)
        {
            currentCrewBoxIndex = Mathf.Max(0, currentCrewBoxIndex - 1);
        }
        else if (child == downButton)
        {
            // Keeps the index between 0 and the count minus five; with 7 boxes it stops at 2,
            // showing boxes 2 to 6.
            currentCrewBoxIndex = Mathf.Min(Mathf.Max(0, activeCrewBoxes.Count - crewBoxSlots), currentCrewBoxIndex + 1);
        }
        else if (crewBox != null && crewBoxActiveSet.Contains(crewBox))
        {
            // Only boxes in use react; the template and pooled boxes are ignored.
            SetActiveCrewBox(crewBox);
        }
    }

    public override void OnViewControlMouseOver(ViewControl child = null)
    {
        // Wheel up moves toward the first box and wheel down toward the last, one box per call.
        if (UserInterfaceObject.MouseWheel > 0f)
        {
            currentCrewBoxIndex = Mathf.Max(0, currentCrewBoxIndex - 1);
        }
        else if (UserInterfaceObject.MouseWheel < 0f)
        {
            currentCrewBoxIndex = Mathf.Min(Mathf.Max(0, activeCrewBoxes.Count - crewBoxSlots), currentCrewBoxIndex + 1);
        }
    }

    private void SetActiveCrewBox(CrewBoxViewControl crewBox)
    {
        foreach (CrewBoxViewControl cb in activeCrewBoxes)
        {
            if (crewBox == cb)
            {
                cb.IsActive = true;
            }
            else
            {
                cb.IsActive = false;
            }
        }

        // Hands on the box's portrait edit data along with its character and portrait.
        CharacterGenerationGameState.SetCurrentCharacter(crewBox.LinkedCharacterGenerator, crewBox.LinkedCharacterPortrait, crewBox.PortraitControl.GetImageEditData());
    }

    private void UpdateCrewBoxes(bool force = false)
    {
        if (force || currentCrewBoxIndex != previousCrewBoxIndex)
        {
            Vector3 labelStartPosition = crewBoxTemplateControl.transform.position;
            Vector3 offset = labelStartPosition;

            for (int i = 0; i < activeCrewBoxes.Count; i++)
            {
                CrewBoxViewControl crewBox = activeCrewBoxes[i];

                // Boxes inside the window sit one boxHeight apart below the template's position;
                // the rest are hidden.
                if (i >= currentCrewBoxIndex && i < currentCrewBoxIndex + crewBoxSlots)
                {
                    crewBox.transform.position = offset;
                    offset += -transform.up * boxHeight;
                    crewBox.gameObject.SetActive(true);
                }
                else
                {
                    crewBox.gameObject.SetActive(false);
                }
            }
            
            // Each button shows only when there are boxes beyond the window on its side.
            upButton.gameObject.SetActive(currentCrewBoxIndex > 0);
            downButton.gameObject.SetActive(currentCrewBoxIndex + crewBoxSlots < activeCrewBoxes.Count);
            previousCrewBoxIndex = currentCrewBoxIndex;
        }
    }

}
