using UnityEngine;
using Xunit;

// The engine stand-in, the game's singletons and the databases are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[EnginePart.NoExceptionLogged]
public class StartTests
{
	[Fact]
	public void TheStartReachesTheMainMenuWithTheTemplatesAndRosterLoaded()
	{
		string log = EnginePart.StartAtMainMenu();

		// A template step or the roster load that throws is logged as an error by the worker; a scene
		// message that throws, as an exception.
		Assert.DoesNotContain("Error: ", log);
		Assert.DoesNotContain("Exception", log);
		Assert.Contains("RTM: roster loaded", log);
		RootTemplateManager templates = Singleton<RootTemplateManager>.Instance;
		Assert.NotEmpty(templates.actions.registeredActions);
		Assert.NotEmpty(templates.campaigns.CampaignTemplateLookup);
		Assert.NotEmpty(templates.themedWordGenerators);
		EngineLoop.Reset();
	}
}
