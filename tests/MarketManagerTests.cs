using System;
using Xunit;

/// <summary>
/// The market's weapon generator, as the restock between missions
/// (KnowledgeManager.GenerateNewItems) calls it with a damage method drawn at random.
/// </summary>
public class MarketManagerTests : IClassFixture<FreshTemplatesFixture>
{
	[Fact]
	public void EveryDamageMethodGivesAPrimaryAndASideArm()
	{
		MarketManager.Initialise();
		foreach (ArtifactTemplateManager.DamageMethods method in Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods)))
		{
			foreach (bool primary in new[] { true, false })
			{
				// The generator tosses coins between its bases, so each pairing is drawn a few times.
				for (int draw = 0; draw < 6; draw++)
				{
					ArtifactGameModel weapon = MarketManager.GenerateNewWeapon(method, ArtifactTemplateManager.DamageEffects.BASE, MarketManager.Quality.LOW, primary);
					Assert.Contains(primary ? ArtifactTemplateManager.EquipTypes.PRIMARY : ArtifactTemplateManager.EquipTypes.SIDE_ARM, weapon.EquippableTypes);
					Assert.Contains(method, weapon.GetOffensiveDamageMethodBonuses().Keys);
				}
			}
		}
	}
}
