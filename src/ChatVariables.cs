/// <summary>
/// Placeholders a chat template can hold, registered as "%NAME%" from the member names; read by
/// name from vwChatVariables and vwTemplateChatsWithVariables. NAME is the speaker; the others
/// stand for the agents, aliens, items and partitions a ChatEntry refers to, one for each text
/// slot of ChatTemplate.
/// </summary>
public enum ChatVariables
{
	NAME,
	OTHER_PRIMARY_SINGLE,
	OTHER_SECONDARY_SINGLE,
	OTHER_PRIMARY_MULTIPLE,
	OTHER_SECONDARY_MULTIPLE,
	OTHER_PRIMARY_ALIEN_SINGLE,
	ITEMS_PRIMARY,
	ITEMS_SECONDARY,
	PARTITIONS_PRIMARY,
	PARTITIONS_SECONDARY
}
