/*
 * Draws a portrait texture on a private quad mesh with Graphics.DrawMesh, passing the texture, an
 * aspect-correcting scale and offset, tint and alpha through a MaterialPropertyBlock. The assigned
 * Portrait goes through UpdateTexture into GeneratePortrait, which puts a square power-of-two copy
 * into currentTexture. UpdateSize rescales the mesh from its saved vertices, and
 * UpdateTextureScale turns the texture size plus crop data into the _Scale vector that
 * DrawPortrait sends. Crop data comes from a mouse-driven edit mode, from SetImageEditData, or
 * from the selected deadnaut's portrait control. A static map counts which controls use each
 * loaded image, so LoadImage can destroy an image once no control holds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PortraitViewControl : ViewControl
{
	[SerializeField]
	private Material basePortraitMaterial;
	[SerializeField]
	private Texture2D backingTexture;
	[SerializeField]
	private Texture2D currentTexture;
	[SerializeField]
	private Texture2D[] alternatePortraits;
	
	public Texture2D Portrait;
	public Mesh BaseQuadMesh;
	[SerializeField]
	private Mesh portraitMesh;
	[HideInInspector]
	[SerializeField]
	private Vector3[] originalVerticies;
	public bool RefreshCurrentTexture;
	[SerializeField]
	private bool updateTextureOnDeadnautSelection;
	
	/// <summary>
	/// Last width and height the mesh was scaled to; UpdateSize rescales only when the new size
	/// differs from these.
	/// </summary>
	[SerializeField]
	private float oldWidth;
	[SerializeField]
	private float oldHeight;
	
	public float TextureScale = 1f;
	public Vector2 TextureSize = new Vector2(512, 512);
	
	private Vector2 currentScale = Vector2.one;
	private Vector2 currentOffset = Vector2.zero;
	
	/// <summary>
	/// Negative means no override: DrawPortrait only sends _Alpha when this is zero or above.
	/// </summary>
	private float portraitAlpha = -1f;
	/// <summary>
	/// Dirty flag: UpdateTextureScale does nothing unless it is set, and clears it before
	/// recomputing.
	/// </summary>
	private bool textureScaleUpdateRequired;
	
	private bool doingAltPortrait = false;
	private Texture2D currentAltPortrait;
	
	private MaterialPropertyBlock portraitMaterialBlock;
	private Transform cachedTransform;
	
	private float editZoomFactor = 1f;
	private Vector2 oldEditImageOffset = Vector2.zero;
	private Vector2 editImageOffset = Vector2.zero;
	/// <summary>
	/// Stored crop as (zoom x, zoom y, offset x, offset y); (1, 1, 0, 0) shows the whole texture
	/// with no offset.
	/// </summary>
	private Vector4 imageEditData = new Vector4(1f, 1f, 0f, 0f);
	private Color originalTint;
	private Color tint;
	
	
	
	
	/// <summary>
	/// Maps each image loaded through LoadImage to the controls currently showing it; when a set
	/// empties, the entry is removed and the image destroyed.
	/// </summary>
	private static Dictionary<Texture2D, HashSet<PortraitViewControl>> imageReferences = new Dictionary<Texture2D, HashSet<PortraitViewControl>>(64);
	/// <summary>
	/// Textures registered here are neither counted nor destroyed by LoadImage.
	/// </summary>
	private static HashSet<Texture2D> internalAssets = new HashSet<Texture2D>();
	
	public static void AddInternalTextureAsset(Texture2D asset)
	{
		internalAssets.Add(asset);
	}
	
	public Texture2D CurrentTexture
	{
		get { return currentTexture; }
	}
	
	/// <summary>
	/// In play mode the material, mesh, texture, size and scale are built once here, while edit
	/// mode repeats that every update. The tint is read afterwards in both modes and needs the
	/// material, hence the second Initialise guard for edit mode.
	/// </summary>
	public override void OnViewControlStart()
	{
		if (Application.isPlaying)
		{
			Initialise();
			UpdateTexture();
			UpdateSize();
			UpdateTextureScale();
			ApplyPositioning(false);

			// Polls the selection in a coroutine, at intervals of BaseViewSizeIncrement seconds.
			if (updateTextureOnDeadnautSelection)
				StartSelfEnablingCoroutine(UpdateOnDeadnautSelection());
		}
		
		if (basePortraitMaterial == null)
			Initialise();
		tint = basePortraitMaterial.GetColor("_Tint");
		originalTint = tint;
	}
		
	public bool DoingAlternatePortrait
	{
		get { return doingAltPortrait; }
	}
	
	/// <summary>
	/// Ignored while an alternate portrait is already showing or when none are configured, so
	/// overlapping calls do not stack timers.
	/// </summary>
	public void DoAlternatePortraitForSeconds(float seconds)
	{
		if (doingAltPortrait)
			return;
		
		if (alternatePortraits == null || alternatePortraits.Length == 0)
			return;
		
		doingAltPortrait = true;
		StartCoroutine(ShowAltPortrait(seconds));
	}
	
	/// <summary>
	/// Picks one alternate at random, shows it for the given seconds, then clears both fields so
	/// DrawPortrait returns to the normal texture.
	/// </summary>
	private IEnumerator ShowAltPortrait(float seconds)
	{
		currentAltPortrait = NumericUtilities.Random<Texture2D>(alternatePortraits);
		yield return new WaitForSeconds(seconds);
		currentAltPortrait = null;
		doingAltPortrait = false;
	}
	
	public override void OnViewControlUpdate()
	{
		// Outside play mode the pipeline reruns every update so inspector changes show at once;
		// the first four steps skip their work when nothing has changed.
		if (!Application.isPlaying)
		{
			Initialise();
			UpdateTexture();
			UpdateSize();
			UpdateTextureScale();
			ApplyPositioning(false);
			
			// One-shot inspector toggle: it is cleared, then forces the texture to be regenerated
			// even though Portrait is unchanged.
			if (RefreshCurrentTexture)
			{
				RefreshCurrentTexture = false;
				UpdateTexture(true);	
			}
		}

		if (editInProgress)
		{
			// While the left button is held, the offset is the offset at press time plus the mouse
			// travel since then times 0.005; dragging 100 pixels right gives -0.5 in x.
			if(isMouseDown == true)
				editImageOffset = (Vector3)oldEditImageOffset + (mouseDragStartPosition - Input.mousePosition) * 0.005f;
			
			
			// Scale is recomputed every update while editing, since wheel zoom and drag offset can
			// change on any frame.
			textureScaleUpdateRequired = true;
			UpdateTextureScale();
		}
		
		// Graphics.DrawMesh submits the mesh for one frame only, so the portrait is drawn again on
		// every update.
		DrawPortrait();
	}
	
	/// <summary>
	/// Copies the texture reference and crop settings from the selected deadnaut's linked portrait
	/// control, sharing that texture rather than generating one. Only a change of selection
	/// triggers the copy; an empty selection clears currentTexture, so DrawPortrait draws nothing.
	/// </summary>
	private IEnumerator UpdateOnDeadnautSelection()
	{
		GameObject lastSelectedObject = null;
		WaitForSeconds wfs = new WaitForSeconds(BaseViewSizeIncrement);
		
		while (true)
		{
			GameObject selectedObject = UserInterfaceManager.SelectedGameObject;
			
			if (selectedObject != null)
			{
				if (lastSelectedObject != selectedObject)
				{
					lastSelectedObject = selectedObject;
					DeadnautAgentUserInterfaceObject dn = selectedObject.GetComponent<DeadnautAgentUserInterfaceObject>();
					
					if (dn != null)
					{
						currentTexture = dn.LinkPortraitViewControl.CurrentTexture;
						TextureScale = dn.LinkPortraitViewControl.TextureScale;
						TextureSize = dn.LinkPortraitViewControl.TextureSize;
						
						imageEditData = dn.LinkPortraitViewControl.GetImageEditData();
						textureScaleUpdateRequired = true;
						UpdateTextureScale();
					}
				}
			}
			else
			{
				currentTexture = null;
				lastSelectedObject = null;
			}

			yield return wfs;
		}
	}
	
	private IEnumerator EditorViewUpdater()
	{
		while (true)
		{
			DrawPortrait();
			yield return null;
		}
	}
	
	public Color Tint
	{
		get { return tint; }
		set { tint = value; }
	}
	
	public float PortraitAlpha
	{
		get { return portraitAlpha; }
		set { portraitAlpha = value; }
	}
	
	public Color OriginalTint
	{
		get { return originalTint; }
	}
	
	/// <summary>
	/// Rebuilds the property block from scratch on each call and draws nothing when there is no
	/// texture.
	/// </summary>
	private void DrawPortrait()
	{
		if (currentTexture == null)
			return;
		
		if (cachedTransform == null)
			cachedTransform = gameObject.transform;
		
		if (portraitMaterialBlock == null)
			portraitMaterialBlock = new MaterialPropertyBlock();
		
		portraitMaterialBlock.Clear();
		portraitMaterialBlock.AddTexture("_MainTex", currentTexture);
		
		// Only sent when set, so a negative value leaves the material's own _Alpha.
		if (portraitAlpha >= 0)
			portraitMaterialBlock.AddFloat("_Alpha", portraitAlpha);
		
		portraitMaterialBlock.AddVector("_Scale", new Vector4(currentScale.x, currentScale.y, currentOffset.x, currentOffset.y));
		
		// During editing the image is drawn untinted.
		if (editInProgress)
			portraitMaterialBlock.AddColor("_Tint", Color.white);
		else
			portraitMaterialBlock.AddColor("_Tint", tint);
		
		// The alternate portrait replaces the whole block: no _Scale is sent, so no crop applies,
		// and its tint is re-rolled each draw between red and a halfway red-white blend, which
		// makes it flicker.
		if (currentAltPortrait != null)
		{
			portraitMaterialBlock.Clear();
			portraitMaterialBlock.AddTexture("_MainTex", currentAltPortrait);
			
			if (portraitAlpha >= 0)
				portraitMaterialBlock.AddFloat("_Alpha", portraitAlpha);
			
			portraitMaterialBlock.AddColor("_Tint", Color.Lerp(Color.red, Color.white, UnityEngine.Random.Range(0, 0.5f)));
			
			Graphics.DrawMesh(portraitMesh, cachedTransform.position, cachedTransform.rotation, basePortraitMaterial, gameObject.layer, RenderingCamera, 0, portraitMaterialBlock);
		}
		else
			Graphics.DrawMesh(portraitMesh, cachedTransform.position, cachedTransform.rotation, basePortraitMaterial, gameObject.layer, RenderingCamera, 0, portraitMaterialBlock);
	}
	
	/// <summary>
	/// Bounds follow Width and Height in BaseViewSizeIncrement units, centred on the control, with
	/// zero depth.
	/// </summary>
	protected override void RecalculateViewBounds()
	{
		viewBounds.size = new Vector3(Width * BaseViewSizeIncrement, Height * BaseViewSizeIncrement, 0);
		viewBounds.center = Vector3.zero;
	}
	
	/// <summary>
	/// Repositions only when this control fills its parent or the parent is animating.
	/// </summary>
	protected override void OnParentChangedEvent(Vector3 newPosition, Bounds newBounds)
	{
		if (FillMode != FillModes.None || ParentViewControl.IsAnimating)
			ApplyPositioning(false);
	}
	
	protected override void OnViewControlFadingValueChanged(float currentFadeValue)
	{
		ApplyPerMaterialProperty("_Alpha", currentFadeValue);
	}
	
	public override void OnViewControlRenderObject()
	{
	}
	
	public bool IsEditInProgress
	{
		get { return editInProgress; }
	}
	
	/// <summary>
	/// Applies crop data at once: the zoom values multiply the aspect scale and the offsets add to
	/// the centring offset in UpdateTextureScale.
	/// </summary>
	public void SetImageEditData(Vector4 data)
	{
		imageEditData = data;
		textureScaleUpdateRequired = true;
		UpdateTextureScale();
	}
	
	public Vector4 GetImageEditData()
	{
		return imageEditData;
	}
	
	/// <summary>
	/// Resets zoom and drag, so editing starts from the uncropped view rather than the stored crop.
	/// </summary>
	public void StartEditing()
	{
		editZoomFactor = 1f;
		editImageOffset = Vector2.zero;
		mouseDragStartPosition = Vector3.zero;
		editInProgress = true;
	}
	
	/// <summary>
	/// Unless cancelled, saves the edit zoom for both axes and the drag offset as the new crop
	/// data.
	/// </summary>
	public void EndEditing(bool cancelled = false)
	{
		editInProgress = false;
		
		if (cancelled)
			return;
		
		imageEditData = new Vector4(editZoomFactor, editZoomFactor, editImageOffset.x, editImageOffset.y);
	}
	
	private bool editInProgress;
	private Vector3 mouseDragStartPosition;
	private bool isMouseDown;

	public override void OnViewControlMouseButtonDown (UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
		// Records the offset and mouse position only on the first press, so a held button does not
		// restart the drag.
		if (editInProgress && inputState.LeftMouseButton && !isMouseDown)
		{
			oldEditImageOffset = editImageOffset;
			mouseDragStartPosition = Input.mousePosition;
			isMouseDown = true;
		}
	}
	
	public override void OnViewControlMouseButtonUp (UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
		if (editInProgress && inputState.LeftMouseButton)
		{
			isMouseDown = false;
		}
	}
	
	public override void OnViewControlMouseOver (ViewControl child = null)
	{
		if (editInProgress) {
			// Each wheel unit from UserInterfaceObject.MouseWheel changes the zoom factor by 0.5,
			// unclamped.
			editZoomFactor += UserInterfaceObject.MouseWheel * 0.5f;
		}
	}
	
	/// <summary>
	/// Creates the per-instance material and mesh only when missing, so calling this on every
	/// editor update is cheap.
	/// </summary>
	private void Initialise()
	{
		if (basePortraitMaterial == null)
		{
			basePortraitMaterial = Instantiate(Resources.Load("Materials/PortraitMaterial")) as Material;
			
			// Added once, only to the freshly created material instance.
			basePortraitMaterial.renderQueue = basePortraitMaterial.renderQueue + RenderQueueOffset;
		}

		if (portraitMesh == null)
		{
			// Works on a copy of BaseQuadMesh so scaling leaves the shared asset alone, and saves
			// its vertices as the base for every later resize.
			portraitMesh = Instantiate(BaseQuadMesh);
			portraitMesh.name = "Base quad";
			originalVerticies = portraitMesh.vertices;
		}
	}
	
	/// <summary>
	/// Regenerates only when Portrait differs from the last texture processed or force is set. A
	/// null Portrait sets TextureSize to zero and leaves currentTexture as it was.
	/// </summary>
	private void UpdateTexture(bool force = false)
	{
		if (backingTexture != Portrait || force)
		{
			backingTexture = Portrait;
			
			if (backingTexture != null)
			{
				TextureSize.x = backingTexture.width;
				TextureSize.y = backingTexture.height;
				GeneratePortrait();
			}
			else
				TextureSize = Vector2.zero;
		}
	}
	
	/// <summary>
	/// Width and height come from the parent according to FillMode (Both, Horizontal or Vertical),
	/// otherwise from this control. The mesh is rescaled only when the size differs from the last
	/// one applied, and the texture scale is flagged for recomputation.
	/// </summary>
	private void UpdateSize()
	{
		float newWidth = Width;
		float newHeight = Height;
		
		if (HasParent)
		{
			if (FillMode == FillModes.Both)
			{
				newWidth = ParentViewControl.Width;
				newHeight = ParentViewControl.Height;
			}
			else if (FillMode == FillModes.Horizontal)
			{
				newWidth = ParentViewControl.Width;
			}
			else if (FillMode == FillModes.Vertical)
			{
				newHeight = ParentViewControl.Height;
			}
		}
		
		if (newWidth != oldWidth || newHeight != oldHeight)
		{
			MeshUtilities.ScaleMesh(ref portraitMesh, originalVerticies, new Vector3(newWidth * BaseViewSizeIncrement, newHeight * BaseViewSizeIncrement, 1f));
			textureScaleUpdateRequired = true;
		}
		
		oldWidth = newWidth;
		oldHeight = newHeight;
	}
	
	/// <summary>
	/// The shorter side's scale is the aspect ratio: 1024x512 gives (1, 2), 512x1024 gives (2, 1),
	/// a square gives (1, 1). That is multiplied by the edit or stored zoom, and the offset -(s -
	/// 1) / 2 keeps the centre fixed, so s = 2 gives -0.5. The drag or stored offset is added last.
	/// </summary>
	private void UpdateTextureScale()
	{
		if (!textureScaleUpdateRequired)
			return;
		
		textureScaleUpdateRequired = false;
		
		Vector2 scale = new Vector2(1.0f, 1.0f);
		
		if (TextureSize.x > TextureSize.y)
		{
			scale.x = 1f;
			scale.y = TextureSize.x / TextureSize.y;
		}
		else
		{
			scale.x = TextureSize.y / TextureSize.x;
			scale.y = 1f;
		}
		
		Vector2 scaledScale = scale;
		
		if (editInProgress)
		{
			scaledScale = scaledScale * editZoomFactor;
		}
		else
		{
			scaledScale.x *= imageEditData.x;
			scaledScale.y *= imageEditData.y;
		}
			
		Vector2 offset = new Vector2(-(scaledScale.x - 1) * 0.50f, -(scaledScale.y - 1) * 0.50f);
		currentScale = scaledScale;
		currentOffset = offset;
		
		if (editInProgress)
		{
			currentOffset += editImageOffset;
		}
		else
		{
			currentOffset.x += imageEditData.z;
			currentOffset.y += imageEditData.w;
		}
	}
	
	/// <summary>
	/// Moves this control to a new image and keeps imageReferences counted. The previous image
	/// leaves its set first and is destroyed if no control holds it, unless it is internal, null or
	/// the same image. The new image is counted unless internal, the crop resets to the full image,
	/// and texture, size and scale are recomputed.
	/// </summary>
	public void LoadImage(Texture2D image)
	{
		HashSet<PortraitViewControl> controls;
		
		if (!internalAssets.Contains(Portrait) && Portrait != null && Portrait != image && imageReferences.TryGetValue(Portrait, out controls))
		{
			controls.Remove(this);
			
			if (controls.Count == 0)
			{
				imageReferences.Remove(Portrait);
				Destroy(Portrait);
			}
		}
		
		if (!internalAssets.Contains(image))
		{
			if (!imageReferences.TryGetValue(image, out controls))
			{
				controls = new HashSet<PortraitViewControl>();
				imageReferences.Add(image, controls);
			}
			
			controls.Add(this);
		}
		
		Portrait = image;
		imageEditData = new Vector4(1f, 1f, 0f, 0f);
		UpdateTexture(true);

		textureScaleUpdateRequired = true;
		UpdateSize();
		UpdateTextureScale();
	}
	
	/// <summary>
	/// Replaces currentTexture, destroying the previous one. A square power-of-two source is copied
	/// as is; any other is blitted into a square whose side is the larger next power of two of
	/// width and height, so 300x500 becomes 512x512 and the image is stretched to fill it, then
	/// read back, mip-mapped and compressed.
	/// </summary>
	private void GeneratePortrait()
	{
		if (backingTexture == null)
			return;
		
		if (Mathf.IsPowerOfTwo(backingTexture.width) && backingTexture.width == backingTexture.height)
		{
			Texture2D newTexture = Instantiate(backingTexture);
			
			if (currentTexture != null)
				DestroyImmediate(currentTexture);
			
			currentTexture = newTexture;
			return;
		}
		
		int width = Mathf.NextPowerOfTwo(backingTexture.width);
		int height = Mathf.NextPowerOfTwo(backingTexture.height);
		int size = (width > height ? width : height);
		
		Texture2D texture = new Texture2D(size, size, TextureFormat.ARGB32, true);
		texture.anisoLevel = 9;
		texture.filterMode = FilterMode.Trilinear;

		// ReadPixels reads from the active render target, so the temporary is made active only for
		// the read; the previous target is restored and the temporary released.
		RenderTexture rt = RenderTexture.GetTemporary (size, size);
		Graphics.Blit(backingTexture, rt);
		RenderTexture previousActive = RenderTexture.active;
		RenderTexture.active = rt;
		texture.ReadPixels(new Rect(0, 0, size, size), 0, 0);
		RenderTexture.active = previousActive;
		RenderTexture.ReleaseTemporary (rt);

		texture.Compress(true);

		if (currentTexture != null)
			DestroyImmediate(currentTexture);
		
		currentTexture = texture;
	}
} 
