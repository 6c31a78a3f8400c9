/*
 * Scrolls a text label inside this control's bounds by shifting the label's anchor offset, and
 * clips it through shader properties for a rectangle and fade distances. Scroll position runs from
 * 0 at the top to the text's overflow, changed by the mouse wheel or by holding the up and down
 * arrow children. Setting Text returns to the top, or to the end when goToEndOnUpdate is set,
 * using -1 as a jump-to-end marker.
 */
using UnityEngine;

public class ScrollingTextViewControl : ViewControl
{
	[SerializeField]
	private LabelViewControl textControl;
	[SerializeField]
	private TextureViewControl upArrow;
	[SerializeField]
	private TextureViewControl downArrow;
	/// <summary>
	/// Fade distances at the clip edges; y also adds to the scroll range.
	/// </summary>
	[SerializeField]
	private Vector2 clippingFadeoff;
	/// <summary>
	/// Distance scrolled from the top; -1 tells DoScrollUpdate to jump to the end.
	/// </summary>
	[SerializeField]
	private float scrollPosition;
	/// <summary>
	/// The label's anchor y at start, its unscrolled position.
	/// </summary>
	[SerializeField]
	private float textTopOffset;
	[SerializeField]
	private float maxScrollOffset;
	[SerializeField]
	private bool goToEndOnUpdate;
	
	private bool initialised;
	
	public string Text
	{
		get { return textControl.Text; }
		set
		{
			if (value != textControl.Text)
			{
				textControl.Text = value;
				
				if (goToEndOnUpdate)
					scrollPosition = -1f;
				else
					scrollPosition = 0f;
				
				DoScrollUpdate(true, 0f);
			}
		}
	}
	
	public override void OnViewControlStart ()
	{
		textTopOffset = textControl.AnchorOffset.y;
	}
	
	public override void OnViewControlLateUpdate ()
	{
		// In edit mode this recomputes on every late update; in play mode only on the first.
		if (!Application.isPlaying || !initialised)
		{
			DoScrollUpdate(true, 0f);
			initialised = true;
		}
	}
	
	private enum ScrollButtonModes
	{
		None,
		Down,
		Up
	}
	
	private ScrollButtonModes scrollButtonMode;
	
	public override void OnViewControlMouseOver (ViewControl child = null)
	{
		// The wheel scrolls by its value; a held arrow overrides it at one unit per second up or
		// down.
		float direction = -UserInterfaceObject.MouseWheel;
		
		if (scrollButtonMode == ScrollButtonModes.Up)
			direction = -1f * Time.deltaTime;
		else if (scrollButtonMode == ScrollButtonModes.Down)
			direction = 1f * Time.deltaTime;
		
		DoScrollUpdate(false, direction);
	}
	
	public override void OnViewControlMouseExit (ViewControl child = null)
	{
		scrollButtonMode = ScrollButtonModes.None;
	}
	
	public override void OnViewControlMouseButtonDown (UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
		if (inputState.LeftMouseButton && child != null)
		{
			if(child == upArrow)
				scrollButtonMode = ScrollButtonModes.Up;
			else if (child == downArrow)
				scrollButtonMode = ScrollButtonModes.Down;
		}
	}
	
	public override void OnViewControlMouseButtonUp (UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
		scrollButtonMode = ScrollButtonModes.None;
	}
	
	public override void OnViewControlValidate ()
	{
		if (Application.isPlaying)
			return;
		
		DoScrollUpdate(true, 0f);
	}
	
	/// <summary>
	/// The range scrollOffset is how far the text's height less textTopOffset exceeds this
	/// control's height, plus the top fade margin and maxScrollOffset, and is zero when the text
	/// fits; height 2 with text 3.5 and top offset 0.5 overflows by 1. The position is clamped to 0
	/// to range, and the label anchor set to textTopOffset plus it.
	/// </summary>
	private void DoScrollUpdate(bool force = false, float offset = 0f)
	{
		bool autoScroll = false;
		
		if (scrollPosition == -1f)
		{
			scrollPosition = 0f;
			force = true;
			autoScroll = true;
		}
		
		float newScrollPosition = scrollPosition + offset;
		float scrollOffset = 0f;
		
		if (force || newScrollPosition != scrollPosition)
		{
			Vector3 textAnchor = textControl.AnchorOffset;
			float scrollDownTopOffset = Mathf.Abs(AnchorOffset.y + clippingFadeoff.y);
			float scrollOffsetDifference = ViewBounds.size.y - (textControl.ViewBounds.size.y - textTopOffset);
			
			if (scrollOffsetDifference < 0f)
				scrollOffset = Mathf.Abs(scrollOffsetDifference) + scrollDownTopOffset + maxScrollOffset;
			
			if (autoScroll)
			{
				newScrollPosition = scrollOffset;
				textAnchor.y = textTopOffset + scrollOffset;
			}
			else
			{
				textAnchor.y = Mathf.Clamp(textTopOffset + newScrollPosition, textTopOffset, textTopOffset + scrollOffset);
			}
			
			textControl.AnchorOffset = textAnchor;
			textControl.ApplyPositioning(false);
			
			scrollPosition = Mathf.Clamp(newScrollPosition, 0f, scrollOffset);
			
			// Each arrow shows only while there is room to scroll its way, and a held arrow is
			// released at its end.
			if (scrollPosition == 0f)
			{
				upArrow.gameObject.SetActive(false);
				
				if (scrollButtonMode == ScrollButtonModes.Up)
					scrollButtonMode = ScrollButtonModes.None;
			}
			else
			{
				upArrow.gameObject.SetActive(true);
			}
			
			if (scrollOffset > 0f && scrollPosition != scrollOffset)
			{
				downArrow.gameObject.SetActive(true);
			}
			else
			{
				downArrow.gameObject.SetActive(false);

				if (scrollButtonMode == ScrollButtonModes.Down)
					scrollButtonMode = ScrollButtonModes.None;
			}
			
			// Empty text hides both arrows and resets the position whatever the range.
			if (string.IsNullOrEmpty(textControl.Text))
			{
				downArrow.gameObject.SetActive(false);
				upArrow.gameObject.SetActive(false);
				scrollPosition = 0f;
				scrollOffset = 0f;
				scrollButtonMode = ScrollButtonModes.None;
			}
		}
		
		// The clip rectangle is resent even without a scroll change: half the control's size each
		// way around its local origin, sent with the world-to-local matrix and fade distances in
		// one queued batch.
		Vector3 topLeft = Vector3.zero;
		Vector3 bottomRight = Vector3.zero;
		
		topLeft.x = Width * BaseViewSizeIncrement * 0.5f;
		topLeft.y = -(Height * BaseViewSizeIncrement) * 0.5f;
		
		bottomRight.x = -topLeft.x;
		bottomRight.y = -topLeft.y;
		
		Vector4 clip = new Vector4(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y);
		Matrix4x4 local = transform.worldToLocalMatrix;
		
		textControl.BeginMaterialPropertyQueue();
		textControl.ApplyPerMaterialProperty("_Clip", clip);
		textControl.ApplyPerMaterialProperty("_Local", local);
		textControl.ApplyPerMaterialProperty("_FadeOffX", clippingFadeoff.x);
		textControl.ApplyPerMaterialProperty("_FadeOffY", clippingFadeoff.y);
		textControl.EndMaterialPropertyQueue();
	}
	
	public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
	{
		// Binds named string data to Text, so incoming values go through the same reset and scroll
		// logic.
		worldControl.RegisterViewControlForData<string>(dataName, x => Text = x);
	}
}
