using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chat log panel: the crew's chatter that AgentConversation writes out is shown, newest line last,
/// in a scrolling text view that keeps only the most recent lines.
/// </summary>
public class ChatterboxWorldControl : WorldControl, IConversationTextOutputProvider
{
	private static ChatterboxWorldControl instance;

	[SerializeField]
	private ScrollingTextViewControl chatText;

	[SerializeField]
	private int maximumLines = 50;

	private List<string> lines = new List<string>();

	public static ChatterboxWorldControl Instance
	{
		get
		{
			return instance;
		}
	}

	protected override void OnUserInterfaceObjectAwake()
	{
		instance = this;
	}

	/// <summary>
	/// Adds a line at the bottom of the log; the oldest lines go once there are too many.
	/// </summary>
	public void AddChatText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		lines.Add(text);
		if (lines.Count > maximumLines)
		{
			lines.RemoveRange(0, lines.Count - maximumLines);
		}

		UpdateChatText();
	}

	public void ClearChatText()
	{
		lines.Clear();
		UpdateChatText();
	}

	private void UpdateChatText()
	{
		if (chatText != null)
		{
			chatText.Text = string.Join("\n", lines.ToArray());
		}
	}
}
