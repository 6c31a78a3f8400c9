/// <summary>
/// Routes the crew's chatter to the chat output the universe state hands it, one line per remark
/// in the form "Speaker Name: remark".
/// </summary>
public static class AgentConversation
{
	private static IConversationTextOutputProvider conversationTextOutputProvider;

	public static void SetConversationTextOutputProvider(IConversationTextOutputProvider provider)
	{
		conversationTextOutputProvider = provider;
	}

	/// <summary>
	/// Shows the remark at once. With no output set (or its object destroyed), or a speaker without a
	/// model, nothing is shown.
	/// </summary>
	public static void DoImmediateChatter(AgentGameEntity speaker, string chatter)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(conversationTextOutputProvider) || MonoBehaviourBase.IsNullOrDestroyed(speaker))
		{
			return;
		}
		AgentGameModel model = speaker.GetGameModel<AgentGameModel>();
		if (model == null)
		{
			return;
		}
		conversationTextOutputProvider.AddChatText(model.FullName + ": " + chatter);
	}

	public static void ClearChat()
	{
		if (!MonoBehaviourBase.IsNullOrDestroyed(conversationTextOutputProvider))
		{
			conversationTextOutputProvider.ClearChatText();
		}
	}
}
