using System.Collections;
using Xunit;

// The rule the menu jobs rest on beside the runs: the star total that locks stages.
public class MenuRulesTests
{
	[Fact]
	public void StageStarsCountOnlyLevelsOneToUnlockedLevel()
	{
		Game game = TestScene.Build();
		Hashtable stage = Utils.Hash("unlockedLevel", "2", "0", Utils.Hash("stars", "3"), "1", Utils.Hash("stars", "3"), "2", Utils.Hash("stars", "1"), "3", Utils.Hash("stars", "3"));
		game.persistence.saveDataToServer("level_data", Utils.Hash("stage_1", stage));
		Assert.Equal(4, Utils.getTotalForStage("stage_1", "stars"));
		Assert.Equal(0, Utils.getTotalForStage("stage_2", "stars"));
	}
}
