/*
 * Manages a pool of screen-space text labels (tags) that are pinned to game objects or drawn at a
 * point for one frame, each with a leader line held in one shared Vectrosity line. The first
 * instance to start becomes the template. It hands its materials to static fields, builds the
 * shared line, clones itself 128 times onto a stack and starts a coroutine that draws the line
 * every frame. Callers borrow tags through TagGameObject, DrawTagAtPositionThisFrame or option
 * clicks. PrepareTagForUse resets each borrowed tag, and RecycleTag returns it and zeroes its four
 * line points. Each frame the update methods place the leader line and then the text, and
 * OnViewControlRenderObject draws the background in pixel space followed by the text mesh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

public class TagViewControl : AttachableViewControl
{
	#region Configuration
	/// <summary>
	/// Sets one static flag that every tag checks while rendering and while updating its line;
	/// hidden tags keep their pool slots and line blocks.
	/// </summary>
	public static void SetGlobalTagVisibility( bool visible )
	{
		hideAllTags = !visible;
	}

	/// <summary>
	/// Number of tags cloned at initialisation; GetAvailableTag grows the pool past this on demand.
	/// </summary>
	private const int pregeneratedTags = 128;

	/// <summary>
	/// Capacity of the shared line in tags: 512 × 4 = 2048 points are allocated once, when the line
	/// is built.
	/// </summary>
	private const int maximumAttachmentLines = 512;
	/// <summary>
	/// Points per tag in the discrete line, making two segments: tag n owns points 4n..4n+3 and
	/// segment colours 2n and 2n+1.
	/// </summary>
	private const int lineIndexIncrement = 4;

	/// <summary>
	/// Added in pixels to the background height, and used as the horizontal gap between the end of
	/// the line and the start of the text.
	/// </summary>
	private const float padding = 12f;

	/// <summary>
	/// These multiply the background colour of clickable tags: hover or pressed while an agent is
	/// selected, and inactive while none is.
	/// </summary>
	private static readonly Color hoverColour = new UnityEngine.Color( 0.85f, 0.85f, 0.85f, 1f );
	private static readonly Color clickColour = new UnityEngine.Color( 0.75f, 0.75f, 0.75f, 1f );
	private static readonly Color inActiveColour = new UnityEngine.Color( 0.7f, 0.7f, 0.7f, 1f );

	private static bool hideAllTags = false;

	/// <summary>
	/// One line shared by all tags; each tag writes only its own block of four points.
	/// </summary>
	private static VectorLine attachmentLines = null;

	[SerializeField]
	private TMPro.TextMeshPro tagText = null;

	/// <summary>
	/// Filled from the template's serialized field. Its colour is overwritten for each tag during
	/// drawing and then restored to the template's default.
	/// </summary>
	private static Material sharedTagBackgroundMaterial = null;
	[SerializeField]
	private Material tagBackgroundMaterial = null;
	private static Material sharedAttachmentLineMaterial = null;
	[SerializeField]
	private Material attachmentLineMaterial = null;

	/// <summary>
	/// First instance to initialise; it is cloned for every pooled tag and supplies the default
	/// colours, and it deactivates itself on its first update.
	/// </summary>
	private static TagViewControl originViewControl = null;

	private MeshRenderer cachedTagRenderer = null;
	private MeshFilter cachedMeshFilter = null;
	private BoxCollider cachedCollider = null;

	/// <summary>
	/// Extra visibility condition from the caller, reset to always-true whenever the tag is reused.
	/// </summary>
	private Func<bool> visibilityFunction = () => { return true; };
	/// <summary>
	/// An empty set means the tag is visible in every game state.
	/// </summary>
	private HashSet<Type> visibleForGameStates = new HashSet<Type>();

	private Vector3 tagBaseOffset = Vector3.zero;
	private bool isOptionTag = false;
	/// <summary>
	/// Set only on option tags; childTags on the parent holds its currently open options.
	/// </summary>
	private TagViewControl parentTag = null;
	private Vector3 optionTagOffset = Vector3.zero;
	private List<TagViewControl> childTags = null;

	/// <summary>
	/// Each DrawTagAtPositionThisFrame call sets keepAlive, and it is cleared after each render; a
	/// per-frame tag not renewed before its next render is recycled. perTagID is its slot in
	/// currentPerFrameTags.
	/// </summary>
	private bool isPerFrameTag = false;
	private int perTagID = -1;
	private bool keepAlive = false;

	/// <summary>
	/// Forces UpdateTagText to rebuild the text mesh, pixel size and collider even while the
	/// renderer is off.
	/// </summary>
	private bool textChanged = false;
	private bool wasHidden = false;
	private bool isCachedBoundsInvalid = true;

	/// <summary>
	/// Receives the tag, its attached object and the current text, and returns option strings that
	/// become child tags.
	/// </summary>
	private Func<TagViewControl, GameObject, string, string[]> onClick = null;
	private System.Action onMouseOver = null;
	private System.Action onMouseExit = null;

	private Func<string> dynamicTagTextFunction = null;
	private bool hideTag = false;
	private Color textColour = UnityEngine.Color.black;
	private Color backgroundColour = UnityEngine.Color.white;
	private Color lastTagBackgroundColour = UnityEngine.Color.clear;
	private bool updateBackgroundColour = false;

	/// <summary>
	/// First of this tag's four points in attachmentLines, fixed when the tag is generated and kept
	/// through recycling.
	/// </summary>
	private int lineStartIndex;

	/// <summary>
	/// Screen position where the leader line ends; both the background rectangle and the text are
	/// placed from it.
	/// </summary>
	private Vector3 tagBackgroundOffset = Vector3.zero;

	/// <summary>
	/// Stops re-entry: DetachFromGameObject inside RecycleTag triggers OnGameObjectDeattachment,
	/// which would otherwise recycle the tag again.
	/// </summary>
	private bool isRecycling = false;
	/// <summary>
	/// Pixel size of the background, recomputed only when the text is refreshed.
	/// </summary>
	private Vector2 cachedTagDimensions;

	public string Text
	{
		get
		{
			return this.tagText != null ? this.tagText.text : String.Empty;
		}
		set
		{
			if( this.tagText == null ) return;
			// Marks a change only on a different string, so per-frame callers that write the same
			// text every frame do not trigger a mesh rebuild.
			if( this.tagText.text != value )
			{
				this.tagText.text = value;
				this.textChanged = true;
			}
		}
	}
	#endregion Configuration

	#region MonoBehaviour
	private static bool isTagSystemInitialised = false;
	private static bool isInitialising = false;

	/// <summary>
	/// Idle tags; both GetAvailableTag and RecycleTag work on it.
	/// </summary>
	private static Stack<TagViewControl> availableTags = new Stack<TagViewControl>( TagViewControl.pregeneratedTags );
	/// <summary>
	/// Slot table for per-frame tags; the IDs returned to callers index it, and the free-slot stack
	/// starts holding 0..127.
	/// </summary>
	private static TagViewControl[] currentPerFrameTags = new TagViewControl[128];
	private static Stack<int> availablePerFrameTagSlots = new Stack<int>( Enumerable.Range( 0, 128 ) );
	/// <summary>
	/// Next unused block of line points; it only grows, because recycled tags keep their block.
	/// </summary>
	private static int nextAvailableLineIndex = 0;

	protected override void OnAttachableViewControlStart()
	{
		// Only the first instance to start initialises; later instances and clones find the flags
		// set.
		if( !TagViewControl.isInitialising && !TagViewControl.isTagSystemInitialised )
		{
			this.InitialiseTagViewControls();
		}

		// Each instance subscribes, clones included.
		UnityEvents.OnResolutionChangedEvent += UnityEvents_OnResolutionChangedEvent;
	}

	private void UnityEvents_OnResolutionChangedEvent()
	{
		// Re-enabling the renderer makes UpdateTagText recompute the pixel size and collider for
		// the new resolution.
		if( this.cachedTagRenderer != null )
		{
			this.cachedTagRenderer.enabled = true;
			this.UpdateTagText();
		}
	}

	protected override void OnAttachableViewControlUpdate()
	{
		// Keeps the template out of view; it exists only to be cloned.
		if( this == TagViewControl.originViewControl )
			this.gameObject.SetActive( false );

		this.UpdateTagAttachmentLine();
	}

	protected override void OnAttachableViewControlLateUpdate()
	{
		// An option tag hidden during render closes its parent's whole option list on the next
		// late update.
		if( this.wasHidden && this.isOptionTag )
		{
			this.wasHidden = false;
			for( int i = 0; i < this.parentTag.childTags.Count; i++ )
			{
				this.wasHidden = false;
			}

			CleanupOptionTags( this.parentTag );
		}
		else
		{
			// The line must come first: it sets tagBackgroundOffset, which UpdateTagText uses to
			// position the text.
			this.UpdateTagAttachmentLine();
			this.UpdateTagText();
		}
	}
	#endregion MonoBehaviour

	#region ViewControl
	public override void OnViewControlMouseOver( ViewControl child = null )
	{
		if( this.onMouseOver != null ) this.onMouseOver();
	}

	public override void OnViewControlMouseExit( ViewControl child = null )
	{
		if( this.onMouseExit != null ) this.onMouseExit();
	}

	public override void OnViewControlDrawGizmos()
	{
	}

	/// <summary>
	/// A refresh projects the renderer's world bounds through the UI camera: width is the projected
	/// x extent + 24, height is the projected y extent + 12 + 1. Text projecting to 100×20 pixels
	/// gives a 124×33 background. Otherwise the cached size is returned.
	/// </summary>
	private Vector2 CalculateTagTextPixelDimensions( bool refresh = false )
	{
		if( refresh )
		{
			Vector3 pos = this.transform.position;
			float offset = 24f;
			Vector3 bottomLeft = CameraManager.UserInterfaceCamera.WorldToScreenPoint( pos );
			Vector3 bottomRight = CameraManager.UserInterfaceCamera.WorldToScreenPoint( pos + new Vector3( this.cachedTagRenderer.bounds.size.x, 0f, 0f ) );
			Vector3 topLeft = bottomLeft;
			Vector3 topRight = CameraManager.UserInterfaceCamera.WorldToScreenPoint( pos + new Vector3( 0f, this.cachedTagRenderer.bounds.size.y, 0f ) );
			float width = (bottomRight.x - bottomLeft.x) + offset;
			float height = (topRight.y - topLeft.y) + TagViewControl.padding;

			this.cachedTagDimensions = new Vector2( width, height + 1 );
		}

		return this.cachedTagDimensions;
	}

	private Bounds cachedBounds;

	/// <summary>
	/// Builds a box at the UI anchor depth around the collider centre; the fixed 0.75×0.3×0.01 size
	/// is rebuilt only when invalidated, and the centre moves on every call.
	/// </summary>
	private Bounds GetTagBounds()
	{
		Vector3 pos = this.AttachedGameObjectWorldPosition;
		pos.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
		pos += this.cachedCollider.center;

		if( this.isCachedBoundsInvalid )
		{
			this.isCachedBoundsInvalid = false;
			this.cachedBounds = new Bounds( pos, new Vector3( 0.75f, 0.3f, 0.01f ) );
		}
		this.cachedBounds.center = pos;

		return this.cachedBounds;
	}

	/// <summary>
	/// Culling test against the UI camera, used only for tags that are not per-frame.
	/// </summary>
	private bool IsTagVisible()
	{
		Bounds bounds = this.GetTagBounds();

		return CameraManager.IsBoundsVisibleToCamera( CameraManager.Cameras.UserInterface, bounds );
	}

	private bool IsTagVisibleForCurrentGameState()
	{
		if( this.visibleForGameStates.Count == 0 )
			return true;

		if( this.visibleForGameStates.Contains( GameStateManager.GetActiveGameState().GetType() ) )
			return true;

		return false;
	}

	/// <summary>
	/// Culls the tag, applies the visibility rules, draws the background in pixel space and then
	/// draws the text mesh directly, and finally recycles per-frame tags that were not renewed.
	/// </summary>
	public override void OnViewControlRenderObject()
	{
		if( !this.IsAttached )
			return;

		// The render-object callback runs for each camera; the check prevents drawing the tag more
		// than once per frame.
		if( UnityEngine.Camera.current != this.RenderingCamera )
			return;

		if( !this.isPerFrameTag && !this.IsTagVisible() )
			return;

		bool isVisibleForCurrentGameState = this.IsTagVisibleForCurrentGameState();
		bool extraVisibility = this.visibilityFunction();
		if( !isVisibleForCurrentGameState || this.hideTag || !extraVisibility || TagViewControl.hideAllTags )
		{
			// Turning the collider off stops a hidden tag from receiving mouse input.
			this.wasHidden = true;
			if( this.CollisionType != ViewControl.CollisionTypes.None && this.cachedCollider.enabled ) this.cachedCollider.enabled = false;
			// A hidden per-frame tag lives no longer than a shown one, so its slot is freed.
			if( this.isPerFrameTag && !this.keepAlive )
				TagViewControl.RecycleTag( this );
			this.keepAlive = false;
			return;
		}

		// The collider is enabled only for tags that have at least one handler.
		if( !this.hideTag && extraVisibility && !TagViewControl.hideAllTags && isVisibleForCurrentGameState )
			if( this.onClick != null || this.onMouseOver != null || this.onMouseExit != null )
				if( this.CollisionType != ViewControl.CollisionTypes.None && !this.cachedCollider.enabled ) this.cachedCollider.enabled = true;



		// Pixel matrix: the background rectangle starts at the line end plus any option offset and
		// is centred vertically on it.
		GL.PushMatrix();
		GL.LoadPixelMatrix();

		Vector2 size = this.CalculateTagTextPixelDimensions();
		Color bgColour = this.backgroundColour;
		if( this.onClick != null )
		{
			var selectedObject = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
			if( selectedObject != null )
			{
				if( this.IsMouseOver )
				{
					if( !Input.GetMouseButton(0) )
						bgColour *= hoverColour;
					else
						bgColour *= clickColour;
				}
			}
			else
			{
				bgColour *= inActiveColour;
			}
		}

		TagViewControl.sharedTagBackgroundMaterial.color = bgColour;
		// The material is shared, so the colour is recorded here; the flag makes
		// UpdateTagAttachmentLine recolour this tag's two line segments to match.
		if( this.lastTagBackgroundColour != bgColour )
		{
			this.lastTagBackgroundColour = bgColour;
			this.updateBackgroundColour = true;
		}
		// Draws the texture with 2-pixel borders on each side, which DrawTexture keeps unscaled
		// while stretching the middle.
		Graphics.DrawTexture( new Rect( this.optionTagOffset.x + this.tagBackgroundOffset.x, (this.optionTagOffset.y + this.tagBackgroundOffset.y ) - size.y / 2f, size.x, size.y ), TagViewControl.sharedTagBackgroundMaterial.mainTexture, 2, 2, 2, 2, TagViewControl.sharedTagBackgroundMaterial );
		// Restores the template colour so that the next tag using the shared material starts from
		// the default.
		TagViewControl.sharedTagBackgroundMaterial.color = TagViewControl.originViewControl.backgroundColour;

		GL.PopMatrix();


		// The text is drawn here by hand, because UpdateTagText leaves the MeshRenderer disabled.
		if( this.cachedTagRenderer.sharedMaterial.SetPass(0) )
			Graphics.DrawMeshNow( this.cachedMeshFilter.sharedMesh, this.transform.position, this.transform.rotation, 0 );

		if( this.isPerFrameTag && !this.keepAlive )
			TagViewControl.RecycleTag( this );
		this.keepAlive = false;
	}

	/// <summary>
	/// The click handler runs first in every case. An option tag then closes its parent's list, a
	/// parent with an open list closes it, and otherwise the returned strings open a new list.
	/// </summary>
	public override void OnViewControlMouseButtonDown( UserInterfaceObject.MouseInputState inputState, ViewControl child = null )
	{
		if( this.onClick == null ) return;
		if( inputState.LeftMouseButton )
		{
			string[] options = this.onClick( this, this.AttachedGameObject, this.tagText.text );

			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

			if( this.isOptionTag )
			{
				CleanupOptionTags( this.parentTag );
			}
			else if( this.childTags != null && this.childTags.Count > 0 )
			{
				CleanupOptionTags( this );
			}
			else if( this.childTags == null || this.childTags.Count == 0 )
			{
				GenerateOptionTags( options );
			}
		}
	}

	/// <summary>
	/// Returns every child to the pool and empties the list; parent.childTags must not be null.
	/// </summary>
	private static void CleanupOptionTags( TagViewControl parent )
	{
		for( int i = 0; i < parent.childTags.Count; i++ )
			TagViewControl.RecycleTag( parent.childTags[i] );
		parent.childTags.Clear();
	}

	/// <summary>
	/// Options stack below the parent at a y offset of -8 - 28(i+1): -36, -64 and -92 pixels for
	/// the first three.
	/// </summary>
	private void GenerateOptionTags( string[] options )
	{
		if( options == null || options.Length == 0 ) return;
		if( this.childTags == null )
			this.childTags = new List<TagViewControl>( options.Length );

		for( int i = 0; i < options.Length; i++ )
		{
			string option = options[i];
			TagViewControl optionTag = TagViewControl.GetOptionTag( this, option );
			optionTag.optionTagOffset = new Vector3( 0f, -8f + ( i + 1 ) * -28f, 0f );
			this.childTags.Add( optionTag );
		}
	}
	#endregion ViewControl

	#region VectorLine
	/// <summary>
	/// Builds the leader line in screen space: anchor, then +(32,16), then that point again, then
	/// +24 in x, giving a diagonal segment and a horizontal one. An anchor at (100,200) ends at
	/// (156,216). The points are stored in world space at the UI anchor depth.
	/// </summary>
	private void UpdateTagAttachmentLine()
	{
		if( !this.IsAttached ) return;

		if( !this.isOptionTag && this.visibleForGameStates.Count != 0 && !this.visibleForGameStates.Contains( GameStateManager.GetActiveGameState().GetType() ) )
		{
			// Zeroing its four points collapses both segments, hiding the line without giving up
			// the block.
			TagViewControl.attachmentLines.ZeroPoints( this.lineStartIndex, this.lineStartIndex + TagViewControl.lineIndexIncrement );
			return;
		}
		if( (!this.isPerFrameTag && !this.IsTagVisible()) || this.hideTag || TagViewControl.hideAllTags || !this.visibilityFunction() )
		{
			TagViewControl.attachmentLines.ZeroPoints( this.lineStartIndex, this.lineStartIndex + TagViewControl.lineIndexIncrement );
			return;
		}

		if( !this.isOptionTag )
		{
			Vector3[] lines = new Vector3[TagViewControl.lineIndexIncrement];
			if( this.isPerFrameTag )
				lines[0] = this.OffsetScreenPosition;
			else
				lines[0] = this.AttachedGameObjectScreenPosition;

			lines[1] = lines[0] + new Vector3( 32f, 16f, 0f );
			lines[2] = lines[1];
			lines[3] = lines[2] + new Vector3( 24f, 0f, 0f );

			this.tagBackgroundOffset = lines[3];

			float depth = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
			for( int i = 0; i < TagViewControl.lineIndexIncrement; i++ )
			{
				TagViewControl.attachmentLines.points3[this.lineStartIndex + i] = CameraManager.UserInterfaceCamera.ScreenToWorldPoint( lines[i] );
				TagViewControl.attachmentLines.points3[this.lineStartIndex + i].z = depth;
			}
			// Two segments per tag, so point index / 2 is the first segment's colour index.
			int colourIndex = this.lineStartIndex / 2;
			if( this.updateBackgroundColour )
			{
				TagViewControl.attachmentLines.SetColor( this.lastTagBackgroundColour, colourIndex );
				TagViewControl.attachmentLines.SetColor( this.lastTagBackgroundColour, colourIndex + 1 );
				this.updateBackgroundColour = false;
			}
		}
		else
		{
			// Option tags draw no line; they take the parent's line end so their optionTagOffset
			// is relative to the parent.
			this.tagBackgroundOffset = this.parentTag.tagBackgroundOffset;
			TagViewControl.attachmentLines.ZeroPoints( this.lineStartIndex, this.lineStartIndex + TagViewControl.lineIndexIncrement );
		}
	}
	#endregion VectorLine

	#region Tag Management
	/// <summary>
	/// Places the text 12 pixels right of the line end. The mesh and collider are rebuilt when the
	/// renderer is enabled (the rebuild request) or the text changed, and the renderer is then
	/// switched off again.
	/// </summary>
	private void UpdateTagText()
	{
		if( !this.IsAttached ) return;
		
		Vector3 pos = CameraManager.UserInterfaceCamera.ScreenToWorldPoint( this.optionTagOffset + this.tagBackgroundOffset + new Vector3( TagViewControl.padding, 0f, 0f ) );
		pos.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
		this.transform.position = pos;

		if( this.cachedTagRenderer.enabled || this.textChanged )
		{
			this.textChanged = false;
			this.tagText.ForceMeshUpdate();

			CalculateTagTextPixelDimensions( true );
			Vector3 dimensions = this.cachedTagRenderer.bounds.size;

			// The collider extends right from the text pivot, with small margins on each axis.
			BoxCollider col = this.collider as BoxCollider;
			col.center = new Vector3( dimensions.x * 0.5f, 0f, 0f );
			col.size = new Vector3( dimensions.x + 0.075f, dimensions.y + 0.05f, 0.01f );

			this.isCachedBoundsInvalid = true;

			this.cachedTagRenderer.enabled = false;
		}
	}

	/// <summary>
	/// Polls the text function every BaseViewSizeIncrement seconds and stops once the function is
	/// null, which PrepareTagForUse sets on reuse.
	/// </summary>
	private IEnumerator DynamicTextUpdater()
	{
		WaitForSeconds wfs = new WaitForSeconds( BaseViewSizeIncrement );
		while( true )
		{
			if( this.dynamicTagTextFunction == null ) break;


			string newText = this.dynamicTagTextFunction();

			if( this.tagText.text != newText )
			{
				this.tagText.text = newText;
				this.cachedTagRenderer.enabled = true;

				this.UpdateTagText();
			}

			yield return wfs;
		}
	}
	#endregion Tag Management

	#region Tag Producer
	/// <summary>
	/// Returns without setting the initialised flag when the template lacks text or a background
	/// material, so a later start can retry.
	/// </summary>
	private void InitialiseTagViewControls()
	{
		if( TagViewControl.isTagSystemInitialised ) return;
		if( this.tagText == null ) return;
		if( this.tagBackgroundMaterial == null ) return;

		TagViewControl.isInitialising = true;
		TagViewControl.sharedTagBackgroundMaterial = this.tagBackgroundMaterial;
		this.tagBackgroundMaterial = null;
		TagViewControl.sharedAttachmentLineMaterial = this.attachmentLineMaterial;
		this.attachmentLineMaterial = null;

		TagViewControl.attachmentLines = new VectorLine( "Tag attachment line", new Vector3[TagViewControl.maximumAttachmentLines * TagViewControl.lineIndexIncrement], TagViewControl.sharedAttachmentLineMaterial, 8f, LineType.Discrete, Joins.Weld );
		TagViewControl.attachmentLines.renderCamera = CameraManager.UserInterfaceCamera;
		TagViewControl.attachmentLines.layer = this.gameObject.layer;
		TagViewControl.attachmentLines.AttachToVectorLineHolder();

		// Must be set before the pool loop, because GenerateNewTag clones originViewControl.
		TagViewControl.originViewControl = this;
		this.textColour = this.tagText.color;
		this.backgroundColour = TagViewControl.sharedTagBackgroundMaterial.color;
		this.updateBackgroundColour = true;
		TagViewControl.attachmentLines.SetColor( this.backgroundColour );

		for( int i = 0; i < TagViewControl.pregeneratedTags; i++ )
			TagViewControl.GenerateNewTag();

		UnityEvents.StartAsCoroutine( DrawAttachmentLines() );

		TagViewControl.isTagSystemInitialised = true;
		TagViewControl.isInitialising = false;
	}

	/// <summary>
	/// Redraws the shared line at the end of every frame, after the tags have moved their points.
	/// </summary>
	private IEnumerator DrawAttachmentLines()
	{
		while( true )
		{
			TagViewControl.attachmentLines.DrawFixed3D( -Vector3.forward, UserInterfaceManager.GetUserInterfacePixelSize() );
			yield return new WaitForEndOfFrame();
		}
	}

	public void SetVisibleForGameState< T >( bool isVisible = true )
	{
		this.SetVisibleForGameState( typeof(T), isVisible );
	}

	public void SetVisibleForGameState( Type gameStateType, bool isVisible = true )
	{
		if( !isVisible )
		{
			this.visibleForGameStates.Remove( gameStateType );
		}
		else if( isVisible )
		{
			this.visibleForGameStates.Add( gameStateType );
		}
	}

	/// <summary>
	/// Clones the template, assigns the next four-point block and extends the line's draw range to
	/// cover it. The clone starts hidden and inactive and is registered for all game states.
	/// </summary>
	private static void GenerateNewTag()
	{
		TagViewControl tag = UnityEngine.Object.Instantiate( TagViewControl.originViewControl );
		tag.name = "TagViewControl";
		tag.transform.parent = TagViewControl.originViewControl.transform.parent;
		tag.AutomaticPositioning = false;
		tag.lineStartIndex = TagViewControl.nextAvailableLineIndex;
		tag.cachedTagRenderer = tag.GetComponent<MeshRenderer>();
		tag.cachedMeshFilter = tag.GetComponent<MeshFilter>();
		tag.gameObject.hideFlags = UnityEngine.HideFlags.HideInHierarchy;
		tag.gameObject.SetActive( false );

		TagViewControl.nextAvailableLineIndex += TagViewControl.lineIndexIncrement;
		TagViewControl.attachmentLines.drawEnd = TagViewControl.nextAvailableLineIndex;
		TagViewControl.attachmentLines.maxDrawIndex = TagViewControl.nextAvailableLineIndex;

		UserInterfaceManager.RegisterUserInterfaceObjectForAllGameStates( tag );

		TagViewControl.availableTags.Push( tag );
	}

	private static TagViewControl GetAvailableTag()
	{
		// An empty pool grows by one tag instead of failing.
		if( TagViewControl.availableTags.Count == 0 )
			TagViewControl.GenerateNewTag();
		return TagViewControl.availableTags.Pop();
	}

	/// <summary>
	/// Resets every per-use field, because pooled tags carry state from earlier use. CollisionType
	/// goes back to None, and callers with click handlers raise it afterwards.
	/// </summary>
	private static void PrepareTagForUse( TagViewControl tag, string text, Vector3 offset )
	{
		tag.Text = text;
		tag.dynamicTagTextFunction = null;
		tag.SetAttachmentOffset( offset );
		tag.onClick = null;
		tag.onMouseOver = null;
		tag.onMouseExit = null;
		tag.visibilityFunction = () => { return true; };
		tag.isOptionTag = false;
		tag.parentTag = null;
		tag.optionTagOffset = Vector3.zero;
		tag.tagBaseOffset = Vector3.zero;
		tag.textColour = TagViewControl.originViewControl.textColour;
		tag.backgroundColour = TagViewControl.originViewControl.backgroundColour;
		tag.updateBackgroundColour = true;
		tag.visibleForGameStates.Clear();

		tag.gameObject.SetActive( true );
		tag.gameObject.hideFlags = UnityEngine.HideFlags.None;
		tag.hideTag = false;
		tag.wasHidden = false;
		tag.isPerFrameTag = false;
		tag.keepAlive = false;
		tag.perTagID = -1;
		tag.CollisionType = ViewControl.CollisionTypes.None;
		tag.cachedCollider = tag.collider as BoxCollider;
		tag.cachedTagRenderer.enabled = true;
	}

	/// <summary>
	/// Detaches the tag, closes its options, hides it, zeroes its line, frees any per-frame slot
	/// and pushes it back onto the pool.
	/// </summary>
	private static void RecycleTag( TagViewControl tag )
	{
		if( tag.isRecycling ) return;
		tag.isRecycling = true;
		tag.DetachFromGameObject();
		// An open option list goes back to the pool with its label.
		if( tag.childTags != null && tag.childTags.Count > 0 )
			TagViewControl.CleanupOptionTags( tag );
		tag.gameObject.hideFlags = UnityEngine.HideFlags.HideInHierarchy;
		tag.gameObject.SetActive( false );

		TagViewControl.attachmentLines.ZeroPoints( tag.lineStartIndex, tag.lineStartIndex + TagViewControl.lineIndexIncrement );
		tag.SetAttachmentOffset( Vector3.zero );

		if( tag.isPerFrameTag )
		{
			TagViewControl.currentPerFrameTags[tag.perTagID] = null;
			TagViewControl.availablePerFrameTagSlots.Push( tag.perTagID );
		}

		TagViewControl.availableTags.Push( tag );
		tag.isRecycling = false;
	}

	public static void ClearAllTags()
	{
		CleanupAllTagOptions();
		// Keys are copied because UntagGameObject removes entries during the loop.
		GameObject[] gos = TagViewControl.currentTaggedGameObjects.Keys.ToArray();
		for( int i = 0; i < gos.Length; i++ )
			UntagGameObject( gos[i] );

		TagViewControl[] perFrameTags = TagViewControl.currentPerFrameTags.ToArray();
		for( int i = 0; i < perFrameTags.Length; i++ )
		{
			TagViewControl tag = perFrameTags[i];
			if( tag != null )
				TagViewControl.RecycleTag( tag );
		}
	}

	/// <summary>
	/// Returns a slot ID for the caller to pass back each frame to keep the same tag. A first call
	/// with -1 might get slot 5; passing 5 next frame only moves the tag and sets its text. If a
	/// frame is missed, the tag is recycled after render, slot 5 becomes null, and the next call
	/// with 5 gets a fresh tag and possibly another ID.
	/// </summary>
	public static int DrawTagAtPositionThisFrame( Vector3 position, string text, int tagID = -1 )
	{
		if( tagID >= 0 && tagID < TagViewControl.currentPerFrameTags.Length && TagViewControl.currentPerFrameTags[tagID] == null )
			tagID = -1;

		TagViewControl tag = null;
		if( tagID == -1 )
		{
			tag = TagViewControl.GetAvailableTag();
			TagViewControl.PrepareTagForUse( tag, text, Vector3.zero );

			tagID = TagViewControl.availablePerFrameTagSlots.Pop();
			TagViewControl.currentPerFrameTags[tagID] = tag;
			tag.perTagID = tagID;
			tag.isPerFrameTag = true;
			tag.keepAlive = true;
			tag.AttachToGameObject( GameStateManager.GetActiveGameState().UserInterfaceNode );
			tag.SetAttachmentOffset( position );
		}
		else
		{
			tag = TagViewControl.currentPerFrameTags[tagID];
			if( tag != null )
			{
				tag.SetAttachmentOffset( position );
				tag.Text = text;
				tag.keepAlive = true;
			}
		}

		return tagID;
	}

	/// <summary>
	/// tagID must index a live slot.
	/// </summary>
	public static void SetPerFrameTagColour( int tagID, Color text, Color background )
	{
		TagViewControl tag = TagViewControl.currentPerFrameTags[tagID];
		tag.textColour = text;
		tag.tagText.color = text;
		if( tag.backgroundColour != background )
		{
			tag.backgroundColour = background;
			tag.updateBackgroundColour = true;
		}

		// Marks the text as changed so that UpdateTagText rebuilds the mesh with the new colour.
		tag.textChanged = true;
	}

	private static Dictionary<GameObject, TagViewControl> currentTaggedGameObjects = new Dictionary<GameObject, TagViewControl>();

	/// <summary>
	/// One tag per object: tagging again reuses the existing tag and re-prepares it, which clears
	/// its handlers and game states.
	/// </summary>
	public static void TagGameObject( GameObject go, string text, Vector3 offset )
	{
		TagViewControl tag;
		if( !TagViewControl.currentTaggedGameObjects.TryGetValue( go, out tag ) )
		{
			tag = TagViewControl.GetAvailableTag();
			tag.AttachToGameObject( go );
			TagViewControl.currentTaggedGameObjects.Add( go, tag );
		}

		TagViewControl.PrepareTagForUse( tag, text, offset );
	}

	/// <summary>
	/// Builds on the plain overload and then adds handlers; the text function runs once here for
	/// the initial text and is then polled by DynamicTextUpdater.
	/// </summary>
	public static void TagGameObject( GameObject go, Func<string> text, Vector3 offset, Func<TagViewControl, GameObject, string, string[]> clickHandler, System.Action mouseOver, System.Action mouseExit, Type[] visibleGameStates, Func<bool> tagVisibilityHandler )
	{
		TagViewControl.TagGameObject( go, text(), offset );
		TagViewControl tag = TagViewControl.currentTaggedGameObjects[go];
		tag.onClick = clickHandler;
		tag.onMouseOver = mouseOver;
		tag.onMouseExit = mouseExit;
		tag.visibilityFunction = tagVisibilityHandler;
		tag.dynamicTagTextFunction = text;
		if( visibleGameStates != null )
		for( int i = 0; i < visibleGameStates.Length; i++ )
		{
			tag.SetVisibleForGameState( visibleGameStates[i] );
			UserInterfaceManager.RegisterUserInterfaceObjectForGameState( visibleGameStates[i], tag );
		}

		if( clickHandler != null )
			tag.CollisionType = ViewControl.CollisionTypes.InputOnly;

		// A label tagged again keeps one updater: the earlier one is stopped first.
		tag.StopAllCoroutines();
		tag.StartCoroutine( tag.DynamicTextUpdater() );
	}

	/// <summary>
	/// An option inherits its parent's handlers, game states and visibility rule, and attaches to
	/// the same object with the same offset.
	/// </summary>
	private static TagViewControl GetOptionTag( TagViewControl parent, string text )
	{
		TagViewControl tag = TagViewControl.GetAvailableTag();
		TagViewControl.PrepareTagForUse( tag, text, Vector3.zero );
		tag.isOptionTag = true;
		tag.onClick = parent.onClick;
		tag.onMouseOver = parent.onMouseOver;
		tag.onMouseExit = parent.onMouseExit;
		tag.visibleForGameStates.UnionWith( parent.visibleForGameStates );
		tag.visibilityFunction = parent.visibilityFunction;
		tag.parentTag = parent;
		tag.AttachToGameObject( parent.AttachedGameObject );
		tag.SetAttachmentOffset( parent.AttachmentOffset );
		if( tag.onClick != null )
			tag.CollisionType = ViewControl.CollisionTypes.InputOnly;
		return tag;
	}

	/// <summary>
	/// Has no effect on objects that are not tagged.
	/// </summary>
	public static void SetTagOnGameObjectVisibility( GameObject go, bool isHidden )
	{
		TagViewControl tag;
		if( TagViewControl.currentTaggedGameObjects.TryGetValue( go, out tag ) )
			tag.hideTag = isHidden;
	}

	public static void UntagGameObject( GameObject go )
	{
		TagViewControl tag;
		if( TagViewControl.currentTaggedGameObjects.TryGetValue( go, out tag ) )
		{
			// The tag is recycled before its dictionary entry is removed.
			TagViewControl.RecycleTag( tag );
			TagViewControl.currentTaggedGameObjects.Remove( go );
		}
	}

	/// <summary>
	/// Covers only labels on tagged objects, not per-frame tags.
	/// </summary>
	public static void CleanupAllTagOptions()
	{
		foreach( TagViewControl tag in TagViewControl.currentTaggedGameObjects.Values )
			if( tag.childTags != null && tag.childTags.Count > 0 )
				TagViewControl.CleanupOptionTags( tag );
	}

	/// <summary>
	/// A detachment not started by RecycleTag returns the tag to the pool; during recycling the
	/// flag prevents a second pass.
	/// </summary>
	protected override void OnGameObjectDeattachment( GameObject go )
	{
		if( !this.isRecycling )
			TagViewControl.RecycleTag( this );
	}
	#endregion Tag Producer
}
