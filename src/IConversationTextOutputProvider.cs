/// <summary>
/// Where AgentConversation writes the crew's chatter, such as the chatterbox panel.
/// </summary>
public interface IConversationTextOutputProvider
{
	/// <summary>
	/// Shows one more line of chatter.
	/// </summary>
	void AddChatText(string text);

	/// <summary>
	/// Removes every line shown.
	/// </summary>
	void ClearChatText();
}
