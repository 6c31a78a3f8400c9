using Xunit;

/// <summary>
/// The knowledge balance the market and cloning spend: incidental knowledge (a ship's log read, a
/// discoverer's bonus) is kept apart from the mirrors' scores.
/// </summary>
public class KnowledgeManagerTests
{
	[Fact]
	public void ARebuildOfTheScoresCountsIncidentalKnowledgeOnce()
	{
		KnowledgeManager knowledge = new KnowledgeManager(false);
		knowledge.ReceiveIncidentalKnowledge(1000);

		knowledge.BuildScoreCache();
		knowledge.BuildScoreCache();

		Assert.Equal(1000, knowledge.KnowledgeAvailable);
	}

	/// <summary>A host's first reveal also reveals its name: each fact earns its value once.</summary>
	[Fact]
	public void EachRevealedFactEarnsItsValueOnce()
	{
		KnowledgeManager knowledge = new KnowledgeManager(false);
		AlienAgentMirror host = new AlienAgentMirror(null, knowledge);

		host.SetKnown(null, "Species");
		host.SetKnown(null, "CrewLog");

		Assert.Equal(30, host.GetKnowledgeScore());
		Assert.Equal(host.GetKnowledgeScore(), knowledge.KnowledgeAvailable);
	}
}
