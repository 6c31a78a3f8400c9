/*
 * Shows a scrollable vertical list of text labels, one per object in an object array that arrives
 * through a registered data name. UpdateOptions skips work when the new array matches the stored
 * one. Otherwise it grows a pool of labels cloned from a hidden template, hides labels whose
 * objects fail any item filter, stacks the rest downward and records each shown label against its
 * object in objectLinks. Each update pushes clipping values to every child's materials, shifts the
 * shown labels by scrollPosition and draws scroll arrows. A coroutine keeps colliders on only for
 * labels inside the view, and mouse-over scrolls with the wheel and moves the highlight to the
 * hovered label.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
// This ViewControl contains all the labels used for scrollable menu screens
public class ContainerViewControl : ViewControl
{
    /// <summary>
    /// Labels created up front in OnViewControlStart; UpdateOptions clones more when an array is
    /// longer than the pool, and nothing here ever removes labels from the pool.
    /// </summary>
    private const int startingLabels = 8;

    [SerializeField]
    private ViewControl highlight;
    [SerializeField]
    private GameObject templateLabelViewControl;

    [SerializeField]
    private Vector2 clippingFadeoff = new Vector2(0.1f, 0.1f);

    /// <summary>
    /// Scroll value the labels were last laid out for; UpdateScrollPosition repositions only when
    /// scrollPosition differs from it, so setting it to a different value forces a relayout.
    /// </summary>
    private float oldScrollPosition;

    // When a new container gets added to the container, we must
    // reset the child cache to include the new container
    // Otherwise it will still hold a cache of the old child controls
    // And never be updated with new instructions and functionality!
    // This must be invalidated VERY carefully!
    private bool updateChildCache;

    // Need to keep track of what's on screen
    [SerializeField]
    private float scrollPosition;
    [SerializeField]
    // How far we should let down the scroll position
    private float maxScrollPosition;

    // Should we allow the container
    // to reset its scroll position
    // each time its options update
    [SerializeField]
    private bool disableScrollResetOnUpdate;

    /// <summary>
    /// Pooled labels in creation order; label i shows optionObjects[i] when that object passes the
    /// filters.
    /// </summary>
    private List<LabelViewControl> optionViewControls = new List<LabelViewControl>(16);
    /// <summary>
    /// Maps each currently shown label to its object; UpdateScrollPosition and UpdateItemCollision
    /// walk only these keys, and mouse-over looks up the hovered label here.
    /// </summary>
    private Dictionary<ViewControl, object> objectLinks = new Dictionary<ViewControl, object>();

    /// <summary>
    /// Last array accepted by UpdateOptions, filtered-out items included, so a refresh can lay them
    /// out again against changed filters.
    /// </summary>
    private List<object> optionObjects = new List<object>(16);

    /// <summary>
    /// Shared by all instances and built on the first play-mode start.
    /// </summary>
    static Mesh arrowMesh;
    static Material arrowMaterial;

    /// <summary>
    /// Named predicates; an object is shown only if every one returns true, and adding under an
    /// existing id replaces that predicate.
    /// </summary>
    private Dictionary<string, System.Func<object, bool>> itemFilters = new Dictionary<string, System.Func<object, bool>>(8);
    /// <summary>
    /// Optional equality test UpdateOptions uses to decide whether a new array differs; when null,
    /// elements are compared by reference.
    /// </summary>
    private System.Func<object, object, bool> itemComparer;

    private bool showUpArrow, showDownArrow;
    private ViewControl currentlySelectedChild;
    private object currentlySelectedObject;

    /// <summary>
    /// Filled on the first play-mode call to UpdateChildControls and dropped when updateChildCache
    /// is set.
    /// </summary>
    private ViewControl[] cachedChildren;

    /// <summary>
    /// Each filter change ends in a refresh, which lays out the stored objects again under the new
    /// filter set and resets the scroll to zero.
    /// </summary>
    public void AddItemFilter(string id, System.Func<object, bool> filter)
    {
        itemFilters.Remove(id);
        itemFilters.Add(id, filter);
        UpdateOptions(null, true);
    }
    public void RemoveItemFilter(string id)
    {
        itemFilters.Remove(id);
        UpdateOptions(null, true);
    }
    public bool HasItemFilter(string id)
    {
        return itemFilters.ContainsKey(id);
    }
    public void ClearItemFilters()
    {
        itemFilters.Clear();
        UpdateOptions(null, true);
    }

    private bool MatchesFilters(object item)
    {
        if (itemFilters.Count == 0)
        {
            return true;
        }

        foreach (System.Func<object, bool> filter in itemFilters.Values)
        {
            if (!filter(item))
            {
                return false;
            }
        }

        return true;
    }

    public void SetObjectComparer(System.Func<object, object, bool> comparer)
    {
        itemComparer = comparer;
    }

    public Dictionary<ViewControl, object> ControlsToObjects
    {
        get
        {
            return objectLinks;
        }
    }

    /// <summary>
    /// Runs only in play mode, so in the editor no labels or coroutine are created.
    /// </summary>
    public override void OnViewControlStart()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (arrowMesh == null)
        {
            arrowMesh = SpecialEffectsManager.GetQuadMesh();
            // The shared quad is scaled to one BaseViewSizeIncrement wide and 0.25 high for use as
            // the scroll arrow.
            MeshUtilities.ScaleMesh(ref arrowMesh, null, new Vector3(BaseViewSizeIncrement, 0.25f, 0f));
        }

        if (arrowMaterial == null)
        {
            arrowMaterial = SpecialEffectsManager.GetMaterial("ArrowTextureMaterial");
        }

        // The template and highlight start hidden; only clones of the template show options.
        templateLabelViewControl.SetActive(false);
        highlight.gameObject.SetActive(false);

        for (int i = 0; i < startingLabels; i++)
        {
            GenerateLabel();
        }

        StartSelfEnablingCoroutine(UpdateItemCollision());
    }

    private void GenerateLabel()
    {
        // Each clone is parented under this container at its origin and starts hidden with
        // placeholder text until UpdateOptions assigns it an object.
        GameObject newLabel = Instantiate(templateLabelViewControl);
        newLabel.transform.parent = this.transform;
        newLabel.transform.localPosition = Vector3.zero;
        newLabel.transform.localRotation = Quaternion.identity;
        newLabel.SetActive(false);
        newLabel.GetComponent<LabelViewControl>().Text = "<null>";
        optionViewControls.Add(newLabel.GetComponent<LabelViewControl>());
        // Flags the child cache so the next UpdateChildControls includes the new label in the
        // clipping pass.
        updateChildCache = true;
    }

    /// <summary>
    /// optionArgs is the new list; refresh true reuses the stored list and lays it out even when
    /// nothing changed, which is how filter changes take effect.
    /// </summary>
    public void UpdateOptions(object[] optionArgs, bool refresh = false)
    {
        if (optionArgs == null && !refresh)
        {
            return;
        }

        if (refresh && optionObjects == null)
        {
            return;
        }

        // Arrays received while the container is inactive in the hierarchy are dropped, not
        // queued; the stored list stays as it was.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        bool shouldUpdateOptions = false;

        // A new array is ignored when it has the same length and every element matches at the same
        // index, by itemComparer if set or else by reference. E.g. the same three instances in the
        // same order cause no work, while a reordered array triggers a relayout.
        if (!refresh)
        {
            if (optionObjects.Count == optionArgs.Length)
            {
                for (int i = 0; i < optionObjects.Count; i++)
                {
                    bool objectComparison = false;
                    if (itemComparer != null)
                    {
                        objectComparison = itemComparer(optionObjects[i], optionArgs[i]);
                    }
                    else
                    {
                        objectComparison = optionObjects[i] == optionArgs[i];
                    }
                    
                    if (!objectComparison)
                    {
                        shouldUpdateOptions = true;
                        break;
                    }
                }
            }
            else
            {
                shouldUpdateOptions = true;
            }
        }
        else
        {
            shouldUpdateOptions = true;
        }
        
        if (!shouldUpdateOptions)
        {
            return;
        }

        if (refresh)
        {
            optionArgs = optionObjects.ToArray();
        }

        // Get we need more containers?
        if (optionArgs.Length > optionViewControls.Count)
        {
            // E.g. 11 objects with 8 labels clones 3 more so each object has its own label.
            int controlDifference = optionArgs.Length - optionViewControls.Count;
            for (int i = 0; i < controlDifference; i++)
            {
                GenerateLabel();
            }
        }

        optionObjects.Clear();
        optionObjects.AddRange(optionArgs);
        // objectLinks is rebuilt from scratch below so it holds only the labels shown for this
        // array.
        objectLinks.Clear();

        // Layout starts at the template's anchor offset with no scroll applied.
        Vector3 currentOffset = templateLabelViewControl.GetComponent<ViewControl>().AnchorOffset;

        for (int i = 0; i < optionViewControls.Count; i++)
        {
            if (i < optionObjects.Count)
            {
                // If this option doesn't match the current filters, hide it
                if (!MatchesFilters(optionObjects[i]))
                {
                    // A filtered-out object gets no link and takes no vertical space, so the next
                    // shown label closes the gap.
                    optionViewControls[i].gameObject.SetActive(false);
                }
                else
                {
                    LabelViewControl option = optionViewControls[i];
                    option.gameObject.SetActive(true);
                    option.Text = optionObjects[i].ToString();
                    // Rebuilds the text mesh now, before the MeshFilter bounds are read for
                    // spacing.
                    option.GetComponent<TMPro.TextMeshPro>().ForceMeshUpdate();
                    option.AnchorOffset = currentOffset;
                    option.ApplyPositioning();

                    objectLinks.Add(option, optionObjects[i]);

                    // Update the position on the primitive
                    Mesh controlQuad = option.GetComponent<MeshFilter>().sharedMesh;
                    float quadHeight = controlQuad.bounds.size.y;

                    // Each label sits its own height plus 0.02 below the previous one; labels 0.1
                    // high sit 0.12 apart.
                    currentOffset += -transform.up * (quadHeight + 0.02f);
                }
            }
            else
            {
                // Labels beyond the object count stay pooled but hidden.
                optionViewControls[i].gameObject.SetActive(false);
            }
        }

        // Only a refresh resets the scroll; a normal data update keeps the current scroll
        // position. The labels were just laid out unscrolled, so the kept scroll is applied again.
        if (refresh)
        {
            scrollPosition = 0;
        }
        oldScrollPosition = 0;
        UpdateScrollPosition();
    }

    // When we update the options, we need to set the positioning of each of the prefabs
    private void UpdateScrollPosition()
    {

        // Label positions are only driven in play mode.
        if (!Application.isPlaying)
        {
            return;
        }

        // With nothing shown there is nothing to scroll, so both values return to zero.
        if (optionObjects.Count == 0 || objectLinks.Count == 0)
        {
            // reset scroll position to zero as everything is hidden anyway
            scrollPosition = 0f;
            oldScrollPosition = 0f;
            return;
        }

        if (scrollPosition != oldScrollPosition)
        {
            // World-space rectangle of the view, centred on the container's position and aligned
            // to the x and y axes.
            Rect boundRect = new Rect(0f, 0f, ViewBounds.size.x, ViewBounds.size.y);
            boundRect.x = transform.position.x - (boundRect.width / 2f);
            boundRect.y = transform.position.y - (boundRect.height / 2f);
            // scrollPosition only goes down from zero, and a smaller value lifts the list to
            // reveal lower items. That move is undone when the bottom edge of the last linked
            // label is already inside the view, which stops scrolling past the end.
            if (scrollPosition < oldScrollPosition)
            {
                ViewControl lastChild = objectLinks.Keys.Last();
                Vector3 bottomLabelPos = lastChild.transform.position + lastChild.GetComponent<MeshFilter>().sharedMesh.bounds.extents.y * -transform.up;
                if (boundRect.Contains(bottomLabelPos))
                {
                    scrollPosition = oldScrollPosition;
                    return;
                }
            }

            oldScrollPosition = scrollPosition;

            Vector3 currentOffset = templateLabelViewControl.GetComponent<ViewControl>().AnchorOffset;
            currentOffset += -transform.up * scrollPosition;

            // Re-stacks the linked labels from the template's offset moved by the scroll, with the
            // same spacing as UpdateOptions; e.g. a scroll of -0.24 lifts every label by 0.24, two
            // rows of height 0.1.
            foreach (ViewControl label in objectLinks.Keys)
            {
                Mesh controlQuad = label.GetComponent<MeshFilter>().sharedMesh;
                
                label.AnchorOffset = currentOffset;
                label.ApplyPositioning();

                // Update the position on the primitive
                float quadHeight = controlQuad.bounds.size.y;

                currentOffset += -transform.up * (quadHeight + 0.02f);
            }
        }
    }

    /// <summary>
    /// Every BaseViewSizeIncrement seconds, gives colliders only to labels whose position lies in
    /// the view rectangle and sets showDownArrow when any label outside it is below the container's
    /// centre.
    /// </summary>
    private IEnumerator UpdateItemCollision()
    {
        // One wait object is reused for every cycle of the loop.
        var wfs = new WaitForSeconds(BaseViewSizeIncrement);
        while (true)
        {
            showDownArrow = false;
            int visibleItems = 0;

            Rect boundRect = new Rect(0f, 0f, ViewBounds.size.x, ViewBounds.size.y);
            boundRect.x = transform.position.x - (boundRect.width / 2f);
            boundRect.y = transform.position.y - (boundRect.height / 2f);
            foreach (ViewControl label in objectLinks.Keys)
            {
                if (boundRect.Contains(label.transform.position))
                {
                    label.collider.enabled = true;
                    visibleItems++;
                }
                else
                {
                    label.collider.enabled = false;
                    if (label.transform.position.y < transform.position.y)
                    {
                        showDownArrow = true;
                    }
                }
            }

            // no items visible?? Force a refresh
            if (visibleItems == 0 && optionObjects.Count > 0)
            {
                scrollPosition = 0.0f;
                oldScrollPosition = -1.0f;
                UpdateScrollPosition();
            }

            yield return wfs;
        }
    }
    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        // Object arrays published under dataName go to UpdateOptions without refresh, so an
        // unchanged array costs only the comparison.
        worldControl.RegisterViewControlForData<object[]>(dataName, (x) =>
        {
            UpdateOptions(x);
        });
    }

    /// <summary>
    /// Each frame sets clipping values first, then label positions, then the arrows, which
    /// Graphics.DrawMesh draws for this frame only.
    /// </summary>
    public override void OnViewControlUpdate()
    {

        UpdateChildControls();

        UpdateScrollPosition();

        RenderArrows();
    }

    /// <summary>
    /// In the editor this keeps the clipping values current; UpdateScrollPosition returns at once
    /// outside play mode.
    /// </summary>
    public override void OnViewControlValidate()
    {
        if (IsGamePlaying)
        {
            return;
        }

        UpdateChildControls();
        UpdateScrollPosition();
    }

    public ViewControl SelectedChild
    {
        get
        {
            return currentlySelectedChild;
        }
    }

    public object SelectedObject
    {
        get
        {
            return currentlySelectedObject;
        }
    }

    /// <summary>
    /// Sends every child ViewControl, inactive ones included, a clip rectangle sized from Width and
    /// Height plus the world-to-local matrix. E.g. Width 4, Height 2 and an increment of 0.1 give a
    /// clip vector of (0.2, -0.1, -0.2, 0.1).
    /// </summary>
    private void UpdateChildControls()
    {
        if (updateChildCache)
        {
            updateChildCache = false;
            cachedChildren = null;
        }
        ViewControl[] children;
        // Play mode reuses the cached child list; in the editor children are fetched again on each
        // call.
        if (IsGamePlaying)
        {
            if (cachedChildren == null)
            {
                cachedChildren = GetComponentsInChildren<ViewControl>(true);
            }
            
            children = cachedChildren;
        }
        else
        {
            children = GetComponentsInChildren<ViewControl>(true);
        }

        Vector3 topLeft = Vector3.zero;
        Vector3 bottomRight = Vector3.zero;

        topLeft.x = (float)Width * BaseViewSizeIncrement / 2f;
        topLeft.y = -((float)Height * BaseViewSizeIncrement) / 2f;
        bottomRight.x = -topLeft.x;
        bottomRight.y = -topLeft.y;
        Vector4 clippingBounds = new Vector4(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y);

        Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
        
        for (int i = 0; i < children.Length; i++)
        {

            var child = children[i];

            child.ApplyPerMaterialProperty("_Clip", clippingBounds);
            child.ApplyPerMaterialProperty("_Local", worldToLocalMatrix);

            child.ApplyPerMaterialProperty("_FadeOffX", clippingFadeoff.x);
            child.ApplyPerMaterialProperty("_FadeOffY", clippingFadeoff.y);
        }
    }
    public override void OnViewControlMouseOver(ViewControl child = null)
    {
        // Wheel input is added on every mouse-over call, hovered label or not, and capped at zero
        // so the list cannot scroll above its first item; UpdateScrollPosition applies the lower
        // limit.
        scrollPosition += UserInterfaceObject.MouseWheel;
        scrollPosition = Mathf.Min(0, scrollPosition);

        if (child == null)
        {
            highlight.gameObject.SetActive(false);
            currentlySelectedChild = null;
            currentlySelectedObject = null;
            return;
        }

        // Snap the highlight to the control
        Vector3 highlightPos = highlight.transform.position;
        // Only the highlight's y follows the hovered label; its x and z stay where the highlight
        // already was.
        highlightPos.y = child.transform.position.y;
        highlight.transform.position = highlightPos;
        currentlySelectedChild = child;
        // child must be a currently shown label, since the dictionary indexer throws for any other
        // key.
        currentlySelectedObject = objectLinks[child];

        highlight.gameObject.SetActive(true);
    }

    public override void OnViewControlMouseExit(ViewControl child = null)
    {
        highlight.gameObject.SetActive(false);
        currentlySelectedChild = null;
        currentlySelectedObject = null;
    }

    public override void OnViewControlEnable()
    {
        // Each enable starts the list at the top.
        scrollPosition = 0f;
        oldScrollPosition = 0f;
        UpdateScrollPosition();
    }

    /// <summary>
    /// The up arrow shows whenever the list is scrolled at all; the down arrow follows the flag set
    /// by the collision coroutine.
    /// </summary>
    private void RenderArrows()
    {
        if (scrollPosition != 0f)
        {
            // Draw the arrow up
            Vector3 position = transform.position;
            // Places the arrow near the top-right corner in the container's rotated frame, in from
            // the right edge by 1.45 arrow half-widths and 0.02 below the top edge.
            position += transform.rotation * new Vector3((float)Width * BaseViewSizeIncrement / 2f - (arrowMesh.bounds.extents.x * 1.45f), (float)Height * BaseViewSizeIncrement / 2f - 0.02f, 0.0f);
            Graphics.DrawMesh(arrowMesh, position, transform.rotation, arrowMaterial, gameObject.layer, RenderingCamera);
        }

        if (showDownArrow)
        {
            // Draw the arrow down
            Vector3 position = transform.position;
            position += transform.rotation * new Vector3((float)Width * BaseViewSizeIncrement / 2f - (arrowMesh.bounds.extents.x * 1.45f), -((float)Height * BaseViewSizeIncrement / 2f - 0.02f), 0.0f);
            Vector3 newAngle = transform.rotation.eulerAngles;
            // The down arrow mirrors the up one, 0.02 inside the bottom edge, and is turned 180
            // degrees about z.
            newAngle.z += 180;
            Graphics.DrawMesh(arrowMesh, position, Quaternion.Euler(newAngle), arrowMaterial, gameObject.layer, RenderingCamera);
        }
    }

}
