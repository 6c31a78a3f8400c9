/*
 * Implements a drop-down selector: clicking the button shows a list of option labels cloned from
 * the template label, and clicking a row copies its text into the template and records its index.
 * The option list comes from the serialized array during lazy initialisation, or later from a data
 * provider through UpdateOptions, which rebuilds rows only when the list actually changed.
 * Initialise runs on the first playing update; it sets up materials and render order, hides the
 * list, optionally registers for a default option given as text, and starts a polling coroutine
 * that closes the list once the pointer leaves the button, frame and rows. Every update also fades
 * the button frame and draws a scaled arrow mesh near the right edge.
 */
using System;

using System.Linq;

using System.Collections;

using System.Collections.Generic;



using UnityEngine;


#pragma warning disable 618



public class DropDownButtonViewControl : ViewControl
{
    /// <summary>
    /// Static, so one arrow material is fetched once and shared by every drop-down instance.
    /// </summary>
    private static Material dropdownArrowMaterial;

    private Mesh dropdownArrowMesh;

    /// <summary>
    /// Number of pooled rows currently bound to options; Show, Hide and the mouse-over poll only
    /// touch the first this many entries of optionControls.
    /// </summary>
    private int activeControlCount;

    private Material optionMaterial;

    [SerializeField]
    private int defaultOption;

    [SerializeField]
    private string defaultOptionDataProvider;

    [SerializeField]
    private string[] options;

    /// <summary>
    /// Index reported by SelectedOptionIndex; set from the default option, from the provider's
    /// default text, or by clicking a row.
    /// </summary>
    private int selectedOption;

    [SerializeField]
    private FrameViewControl buttonFrameViewControl;

    [SerializeField]
    private FrameViewControl dropDownFrameViewControl;

    [SerializeField]
    private LabelViewControl optionViewControl;

    [SerializeField]
    private TextureViewControl highlightViewControl;

    [SerializeField]
    private float alphaIntensity = 2.25f;

    [SerializeField]
    private float verticalDropDownTextOffset;

    [SerializeField]
    private float verticalPadding;

    private bool isDropDownVisible;

    /// <summary>
    /// Pool of cloned rows; it grows to the longest option list seen and is never shrunk, so
    /// surplus rows are simply left inactive.
    /// </summary>
    private List<LabelViewControl> optionControls = new List<LabelViewControl>(16);

    private HashSet<LabelViewControl> activeOptionControls = new HashSet<LabelViewControl>();

    /// <summary>
    /// Lets the click handler turn a clicked row back into its option index.
    /// </summary>
    private Dictionary<LabelViewControl, int> optionIndexes = new Dictionary<LabelViewControl, int>(16);

    private bool initialised;

    private bool dropdownMeshScaled;

    /// <summary>
    /// Row spacing from the last successful mesh measurement, reused when the template has no mesh
    /// to measure.
    /// </summary>
    private float lastOffsetValue;

    /// <summary>
    /// Last applied option list, used both to skip identical rebuilds and to look up a default
    /// option given as text.
    /// </summary>
    private List<string> previousOptions = new List<string>(16);

    private bool defaultOptionSetFromProvider;

    private bool defaultOptionUsed;

    /// <summary>
    /// True when both the default text and the option list come from providers, so default text
    /// arriving before any options is ignored rather than consumed.
    /// </summary>
    private bool waitForExternalOptions;

    private int defaultOptionIndex;

    private string defaultOptionText;



    public int SelectedOptionIndex { get { return selectedOption; } }

    public string SelectedOption { get { return optionViewControl.Text; } }





    public override void OnViewControlStart()
    {
        if (Application.isPlaying == false)
            return;

        if (dropdownArrowMaterial == null)
            dropdownArrowMaterial = SpecialEffectsManager.GetMaterial("DropdownArrowMaterial", false);

        if (dropdownArrowMesh == null)
            dropdownArrowMesh = SpecialEffectsManager.GetQuadMesh();
    }

    /// <summary>
    /// Clones the template label as an inactive row parented to this control, with collisions
    /// enabled so rows receive input; it only stays hidden until ShowDropDown activates it.
    /// </summary>
    private void GenerateOption()
    {
        var newOption = Instantiate(optionViewControl.gameObject);

        newOption.SetActive(false);
        newOption.transform.parent = transform;
        newOption.transform.localRotation = Quaternion.identity;

        var newControl = newOption.GetComponent<LabelViewControl>();

        newControl.Prefix = string.Empty;
        newControl.CollisionType = CollisionTypes.InputOnly;
        newControl.collider.enabled = true;

        optionControls.Add(newControl);
    }

    /// <summary>
    /// Rebuilds rows when the list differs in length or any entry, growing the pool as needed and
    /// stacking rows downward below the button with a spacing taken from the template's text mesh
    /// height.
    /// </summary>
    private void UpdateOptions(string[] options)
    {
        var optionsChanged = false;
        if (options == null)
            return;

        if (previousOptions == null) optionsChanged = true;
        else if (previousOptions.Count != options.Length) optionsChanged = true;
        else
        {
            for (var i = 0; i < options.Length; ++i)
            {
                if (options[i] != previousOptions[i])
                {
                    optionsChanged = true;
                    break;
                }
            }
        }

        if (optionsChanged == false)
            return;

        if (options.Length > optionControls.Count)
        {
            var numberToGenerate = options.Length - optionControls.Count;

            for (var i = 0; i < numberToGenerate; ++i)
                GenerateOption();
        }

        var position = optionViewControl.AnchorOffset;

        // Starts the first row one size increment below the button frame's height, then applies
        // the configured text offset and half the padding.
        position.y -= (buttonFrameViewControl.Height + 1) * BaseViewSizeIncrement;
        position.y += verticalDropDownTextOffset;
        position.y -= verticalPadding * 0.5f;

        try
        {
            // Regenerates the template's text mesh now so the bounds measured below reflect its
            // current text; a failure is only logged, and spacing falls back to lastOffsetValue.
            optionViewControl.GetComponent<TMPro.TextMeshPro>().ForceMeshUpdate();
        }
        catch(Exception exp)
        {
            var contents = "Options: ";
            options.ForEach(x => contents += x + ", ");
            Debug.LogError("Drop down text mesh update caused an error: " + contents);
            Debug.LogError(optionViewControl.Text);
            Debug.LogError(exp);
        }

        var offset = lastOffsetValue;

        var mesh = optionViewControl.GetComponent<MeshFilter>();

        if (mesh != null && mesh.sharedMesh != null)
            offset = optionViewControl.GetComponent<MeshFilter>().sharedMesh.bounds.size.y + 0.05f;

        lastOffsetValue = offset;

        activeOptionControls.Clear();
        optionIndexes.Clear();

        // A non-null defaultOptionText means the provider already chose the default, and
        // defaultOption is then -1, so skipping the clamp keeps it from being pulled back to 0 and
        // overwriting that choice.
        if (defaultOptionText == null)
            defaultOption = Mathf.Clamp(defaultOption, 0, options.Length - 1);

        for (var i = 0; i < optionControls.Count; ++i)
        {
            var control = optionControls[i];

            if (i < options.Length)
            {
                if (defaultOption >= 0 && i == defaultOption)
                {
                    optionViewControl.Text = options[i];
                    selectedOption = i;
                }

                // Rows share optionMaterial, whose render queue Initialise set above the frame and
                // highlight so text draws on top of both.
                control.Renderer.sharedMaterial = optionMaterial;
                control.Text = options[i];
                control.AnchorOffset = position;
                control.DepthOffset = dropDownFrameViewControl.DepthOffset + 0.01f;
                control.ApplyPositioning(false);

                position.y -= offset;

                activeOptionControls.Add(control);
                optionIndexes.Add(control, i);
            }
        }

        // Hides rows left over from a longer previous list; rows are not activated here, only by
        // ShowDropDown.
        for (var i = options.Length; i < activeControlCount; ++i)
            optionControls[i].gameObject.SetActive(false);

        activeControlCount = options.Length;

        var positionAdjustment = lastOffsetValue * activeControlCount;

        dropDownFrameViewControl.Height = -2.5f;
        // Sizes the frame from the stacked rows: with three rows at spacing 0.25 the vertical size
        // modifier is 0.75 * 2 + verticalPadding.
        dropDownFrameViewControl.SetSizeModifier(0f, positionAdjustment * 2f + verticalPadding);
        highlightViewControl.Width = Width - 3.5f;
        highlightViewControl.UpdateSize();

        previousOptions.Clear();
        previousOptions.AddRange(options);
    }

    public override void OnViewControlMouseButtonDown(MouseInputState inputState, ViewControl child = null)
    {

        // The first left click on a closed list only opens it and returns, so that click can never
        // also select a row.
        if (inputState.LeftMouseButton)
        {
           
            if (isDropDownVisible == false)
            {
                ShowDropDown();
                SuppressInputHandler();
                return;
            }
            
            
            var control = child as LabelViewControl;
            if (control != null)
            {
                // Clicking the template label itself closes the list without changing the
                // selection; clicks on children that are not labels leave it open.
                if (control != optionViewControl)
                {
                    optionViewControl.Text = control.Text;
                    selectedOption = optionIndexes[control];
                }
                
                HideDropDown();
            } 
        }
    }

    public override void OnViewControlMouseOver(ViewControl child = null)
    {

        // Moves the highlight to the hovered row's height while keeping its own x and z; pointing
        // at a non-label hides it, and pointing at a label outside the active rows leaves it
        // unchanged.
        var option = child as LabelViewControl;
        
        if((isDropDownVisible == true) && (option != null) && (activeOptionControls.Contains(option) == true))
        {
            highlightViewControl.gameObject.SetActive(true);
            var position = highlightViewControl.gameObject.transform.position;
            position.y = option.transform.position.y;
            highlightViewControl.gameObject.transform.position = position;
        }
        else if((isDropDownVisible == true) && (option == null))
        {
            highlightViewControl.gameObject.SetActive(false);
        }

    }

    public override void OnViewControlUpdate()
    {
       
        if (Application.isPlaying == false)
            return;
        
        Initialise();
        
        // The button frame fades in while hovered or open and out otherwise, at 3.5 alpha per
        // second capped at 0.9.
        if (IsMouseOver == true || isDropDownVisible == true)
            buttonFrameViewControl.Fade(3.5f * Time.deltaTime, maxAlpha: 0.9f);
        else
            buttonFrameViewControl.Fade(-3.5f * Time.deltaTime, maxAlpha: 0.9f);

        if (isDropDownVisible == true && Input.GetKeyDown(KeyCode.Escape) == true)
            HideDropDown();

        var arrowScale = 1f;
        arrowScale *= Height * BaseViewSizeIncrement * 0.225f;

        // ScaleMesh alters the mesh through the reference, so it runs once; repeating it would
        // compound the scale every frame.
        if (dropdownMeshScaled == false)
        {
            MeshUtilities.ScaleMesh(ref dropdownArrowMesh, scale: arrowScale);
            dropdownMeshScaled = true;
        }

        var drawDropDownArrowPosition = transform.position;
        // Places the arrow along the control's local x axis at half the width minus 2.15 arrow
        // sizes from the centre, i.e. just inside the right edge.
        drawDropDownArrowPosition += transform.rotation * new Vector3(Width * BaseViewSizeIncrement * 0.5f - arrowScale * 2.15f, 0f, 0f);

        Graphics.DrawMesh(dropdownArrowMesh, drawDropDownArrowPosition, transform.rotation, dropdownArrowMaterial, gameObject.layer, CameraManager.WorldCamera);
    }

    /// <summary>
    /// One-time setup on the first playing update, so it sees the data provider and serialized
    /// fields already assigned.
    /// </summary>
    private void Initialise()
    {
        if (initialised == true)
            return;

        initialised = true;

        dropDownFrameViewControl.SetSizeModifier(x:0, y:0);
        dropDownFrameViewControl.CreateOwnMaterial(RenderQueues.Transparent, 1);
        var bgColor = dropDownFrameViewControl.Renderer.sharedMaterial.color;
        // Darkens the list background to 80% of the frame material's colour.
        bgColor *= 0.8f;
        dropDownFrameViewControl.ApplyPerMaterialProperty("_Color", bgColor);
        dropDownFrameViewControl.ApplyPerMaterialProperty("_Alpha", alphaIntensity);

        optionMaterial = Instantiate(optionViewControl.Renderer.sharedMaterial);
        // Render queue order is frame, then highlight at +1, then option text at +2.
        optionMaterial.renderQueue = dropDownFrameViewControl.Renderer.sharedMaterial.renderQueue + 2;
        highlightViewControl.RegenerateMesh();
        highlightViewControl.CreateOwnMaterial(RenderQueues.Default, 0);
        highlightViewControl.Renderer.sharedMaterial.renderQueue = dropDownFrameViewControl.Renderer.sharedMaterial.renderQueue + 1;

        dropDownFrameViewControl.gameObject.SetActive(false);
        highlightViewControl.gameObject.SetActive(false);

        // With a default-option provider, the default text arrives through
        // SetDefaultOptionFromProvider; otherwise both flags are set so that method returns at
        // once.
        if (string.IsNullOrEmpty(defaultOptionDataProvider) == false && worldControlDataProvider != null)
        {
            var dataHandler = worldControlDataProvider as IDataDelegateHandler;
            dataHandler.RegisterViewControlForData<string>(defaultOptionDataProvider, (x) => SetDefaultOptionFromProvider(x));
            waitForExternalOptions = string.IsNullOrEmpty(dataProviderName) == false && worldControlDataProvider != null;
        }
        else
        {
            defaultOptionSetFromProvider = true;
            defaultOptionUsed = true;
        }

        // An empty serialized list is skipped, leaving the rows to a provider's list.
        if (options != null && options.Length > 0)
            UpdateOptions(options);

        // Starts the poll that closes the list once the pointer has left it.
        StartSelfEnablingCoroutine(CheckMouseOver());
    }

    private void HideDropDown()
    {
       
        if (isDropDownVisible == true)
        {
            isDropDownVisible = false;
            dropDownFrameViewControl.gameObject.SetActive(false);
            for (var i = 0; i < activeControlCount; ++i)
                optionControls[i].gameObject.SetActive(false);

            highlightViewControl.gameObject.SetActive(false);
        }

    }

    private void ShowDropDown()
    {
        if (isDropDownVisible == false)
        {
            isDropDownVisible = true;
            dropDownFrameViewControl.gameObject.SetActive(true);

            for (var i = 0; i < activeControlCount; ++i)
                optionControls[i].gameObject.SetActive(true);
        }
    }

    private IEnumerator CheckMouseOver()
    {
        // BaseViewSizeIncrement is used here as the polling interval in seconds.
        var wfs = new WaitForSeconds(BaseViewSizeIncrement);

        while (true)
        {
            // The list closes only when the pointer is over none of the button, the frame, or any
            // active row.
            if (isDropDownVisible == true && IsMouseOver == false && dropDownFrameViewControl.IsMouseOver == false)
            {
                var hideDropDown = true;
                for (var i = 0; i < activeControlCount; ++i)
                {
                    if (optionControls[i].IsMouseOver == true)
                    {
                        hideDropDown = false;
                        break;
                    }
                }

                if (hideDropDown == true)
                    HideDropDown();
            }

            yield return wfs;
        }
    }

    public override void OnViewControlEnable()
    {
        // Steps the fade in the hidden direction with a magnitude far beyond any normal per-frame
        // step.
        buttonFrameViewControl.Fade(float.MinValue * Time.deltaTime, maxAlpha: 0.9f);
    }



    /// <summary>
    /// Applies a default given as option text, only once; if the text is not in the current list
    /// the attempt is still used up.
    /// </summary>
    private void SetDefaultOptionFromProvider(string option)
    {
        if (defaultOptionSetFromProvider == true)
            return;
        
        // Returns before setting the flag, so a value that arrives before the provider's options
        // can be retried by a later call.
        if (waitForExternalOptions == true && (previousOptions == null || previousOptions.Count == 0))
            return;

        defaultOptionSetFromProvider = true;


        var index = previousOptions.IndexOf(option);

        if (index >= 0)
        {
            defaultOptionText = option;
            defaultOptionIndex = index;
            // -1 stops later UpdateOptions rebuilds from replacing this selection with the
            // index-based default.
            defaultOption = -1;

            optionViewControl.Text = defaultOptionText;
            selectedOption = defaultOptionIndex;

            defaultOptionUsed = true;
        }
    }

    /// <summary>
    /// An empty data name registers nothing, leaving only the serialized options.
    /// </summary>
    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        if (string.IsNullOrEmpty(dataName) == false)
            worldControl.RegisterViewControlForData<string[]>(dataName, (x) => UpdateOptions(x));
    }

}
