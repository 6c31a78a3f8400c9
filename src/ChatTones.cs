/// <summary>
/// The tone a chat line is said in, from the speaker's stability; read by name from
/// vwTemplateChatsTypesTones.
/// </summary>
public enum ChatTones
{
	CALM,
	NEUTRAL,
	DISTRESSED
}
