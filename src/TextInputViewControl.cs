using System;
using UnityEngine;

/// <summary>
/// Label that takes typed text while editing is enabled. Return ends the edit and hands the text to
/// OnTextEditComplete; only one text input edits at a time.
/// </summary>
public class TextInputViewControl : LabelViewControl
{
	[SerializeField]
	private int maximumLength = 32;

	[SerializeField]
	private string caret = "_";

	/// <summary>
	/// The caret shows for the first half of each period, in seconds.
	/// </summary>
	[SerializeField]
	private float caretBlinkPeriod = 1f;

	/// <summary>
	/// Static, so game states can tell that keys are going into a text box whichever box it is.
	/// </summary>
	private static TextInputViewControl editingControl;

	private string editText = string.Empty;

	public event Action<string> OnTextEditComplete;

	public static bool EditInProgress
	{
		get
		{
			return editingControl != null;
		}
	}

	/// <summary>
	/// Starts editing from the given text; an edit running in another text input is dropped.
	/// </summary>
	public void EnableEditing(string initialText)
	{
		if (editingControl != null && editingControl != this)
		{
			editingControl.DisableEditing();
		}

		editText = initialText ?? string.Empty;
		if (editText.Length > maximumLength)
		{
			editText = editText.Substring(0, maximumLength);
		}

		editingControl = this;
		ShowEditText();
	}

	/// <summary>
	/// Stops editing without completing it; the text typed so far stays shown and no completion is
	/// sent.
	/// </summary>
	public void DisableEditing()
	{
		if (editingControl == this)
		{
			editingControl = null;
		}

		Text = editText;
	}

	/// <summary>
	/// Backspace removes the last character, Return completes, and other control characters are
	/// ignored. Escape is left to the game state, which ignores it while an edit is in progress.
	/// </summary>
	public override void OnViewControlUpdate()
	{
		if (editingControl != this)
		{
			return;
		}

		string typed = Input.inputString;
		for (int i = 0; i < typed.Length; ++i)
		{
			char c = typed[i];

			if (c == '\b')
			{
				if (editText.Length > 0)
				{
					editText = editText.Substring(0, editText.Length - 1);
				}
			}
			else if (c == '\n' || c == '\r')
			{
				CompleteEdit();
				return;
			}
			else if (!char.IsControl(c) && editText.Length < maximumLength)
			{
				editText += c;
			}
		}

		ShowEditText();
	}

	/// <summary>
	/// A text input switched off while editing drops the edit, so EditInProgress cannot stay stuck.
	/// </summary>
	public override void OnViewControlDisable()
	{
		if (editingControl == this)
		{
			editingControl = null;
			Text = editText;
		}
	}

	private void CompleteEdit()
	{
		editingControl = null;
		Text = editText;

		if (OnTextEditComplete != null)
		{
			OnTextEditComplete(editText);
		}
	}

	private void ShowEditText()
	{
		bool showCaret = (Time.time % caretBlinkPeriod) < caretBlinkPeriod * 0.5f;
		Text = showCaret ? editText + caret : editText;
	}
}
