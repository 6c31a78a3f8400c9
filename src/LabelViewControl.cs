using UnityEngine;

/// <summary>
/// Text control drawn by the TextMeshPro on the same object. The shown text is Prefix followed by
/// Text, and the view bounds follow the size of the generated text mesh.
/// </summary>
public class LabelViewControl : ViewControl
{
	[Multiline]
	[SerializeField]
	private string text = string.Empty;

	[SerializeField]
	private string prefix = string.Empty;

	private TMPro.TextMeshPro textMesh;

	/// <summary>
	/// Setting the same text again does nothing, so data pushed on every update does not rebuild
	/// the mesh.
	/// </summary>
	public string Text
	{
		get
		{
			return text;
		}
		set
		{
			if (value == null)
			{
				value = string.Empty;
			}

			if (text != value)
			{
				text = value;
				UpdateText();
			}
		}
	}

	public string Prefix
	{
		get
		{
			return prefix;
		}
		set
		{
			if (value == null)
			{
				value = string.Empty;
			}

			if (prefix != value)
			{
				prefix = value;
				UpdateText();
			}
		}
	}

	private TMPro.TextMeshPro TextMesh
	{
		get
		{
			if (textMesh == null)
			{
				textMesh = GetComponent<TMPro.TextMeshPro>();
			}

			return textMesh;
		}
	}

	public override void OnViewControlStart()
	{
		UpdateText();
	}

	public override void OnViewControlValidate()
	{
		UpdateText();
	}

	/// <summary>
	/// The mesh is rebuilt straight away, so the bounds read right after a change of text already
	/// fit the new text.
	/// </summary>
	private void UpdateText()
	{
		if (TextMesh == null)
		{
			return;
		}

		TextMesh.text = prefix + text;
		TextMesh.ForceMeshUpdate();

		RecalculateViewBounds();
	}

	/// <summary>
	/// Sized by the text mesh; a label with no mesh yet falls back to Width and Height.
	/// </summary>
	protected override void RecalculateViewBounds()
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();

		if (meshFilter != null && meshFilter.sharedMesh != null)
		{
			viewBounds = new Bounds(Vector3.zero, meshFilter.sharedMesh.bounds.size);
		}
		else
		{
			base.RecalculateViewBounds();
		}
	}

	public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
	{
		worldControl.RegisterViewControlForData<string>(dataName, (x) => { Text = x; });
	}
}
