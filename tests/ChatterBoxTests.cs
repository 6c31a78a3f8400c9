using UnityEngine;
using Xunit;

/// <summary>
/// What a crew member says, as DeadnautAgentGameEntity.Say has it written: a chat template of the
/// entry's type and tone from the core data, its variables filled from the entry.
/// </summary>
public class ChatterBoxTests : IClassFixture<FreshTemplatesFixture>
{
	[Fact]
	public void TemplateVariablesAreFilledFromTheEntryOrNoTemplateFits()
	{
		ChatterBox chatterBox = Singleton<RootTemplateManager>.Instance.agents.ChatterBox;
		DeadnautAgentGameModel speaker = Crew("Mara", "Okonkwo");
		DeadnautAgentGameModel hurt = Crew("Ivo", "Brandt");

		// A crew member is named by their second name.
		ChatEntry report = new ChatEntry(speaker);
		report.ChatType = ChatType.OTHER_HEALTH_REPORT_LOW;
		report.ChatTone = ChatTones.DISTRESSED;
		report.OthersPrimary.Add(hurt);
		chatterBox.SetChatText(report);
		Assert.Equal("Brandt is badly hurt.", report.Chatter);

		// The template wants one other, and two will not do: nothing is said.
		report.OthersPrimary.Add(Crew("Sana", "Idris"));
		chatterBox.SetChatText(report);
		Assert.Equal(string.Empty, report.Chatter);

		// No template of this tone: one of another tone of the same type serves. A room named once
		// carries "the " in its name.
		ChatEntry entering = new ChatEntry(speaker);
		entering.ChatType = ChatType.ROOM_DISCOVER;
		entering.ChatTone = ChatTones.CALM;
		PartitionGameModel room = new PartitionGameModel();
		room.FullName = "the Cargo Bay";
		entering.PartitionsPrimary.Add(room);
		chatterBox.SetChatText(entering);
		Assert.Equal("Entering the Cargo Bay.", entering.Chatter);
	}

	static DeadnautAgentGameModel Crew(string firstName, string secondName)
	{
		DeadnautAgentGameModel crew = new DeadnautAgentGameModel();
		crew.FirstName = firstName;
		crew.SecondName = secondName;
		return crew;
	}
}
