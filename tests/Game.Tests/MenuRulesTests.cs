using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

// The rules the menu jobs rest on: the back-button priorities Game keeps, and the star total that
// locks stages.
public class MenuRulesTests
{
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

	Game _game = TestScene.Build();
	List<string> _calls = new List<string>();

	public MenuRulesTests()
	{
		// What Game.Start sets up for the back button, without the rest of the scene.
		typeof(Game).GetField("_backButtonListeners", Private).SetValue(_game, new Dictionary<Game.BackButtonPriority, List<Utils.AnonFunction>>());
		typeof(Game).GetField("_controllers", Private).SetValue(_game, new Dictionary<Game.GameState, Controller> { { Game.GameState.None, null } });
	}

	Utils.AnonFunction listener(string name)
	{
		return delegate(Utils.AnonFunction self) { _calls.Add(name); };
	}

	void escape()
	{
		InputState.TapKey(KeyCode.Escape);
		Player.Step();
		typeof(Game).GetMethod("Update", Private).Invoke(_game, null);
	}

	[Fact]
	public void BackServesTheLastListenerOfTheCurrentPriorityAndStepsDownWhenItEmpties()
	{
		Utils.AnonFunction screen = listener("screen"), popup = listener("popup"), inner = listener("inner");
		_game.addBackButtonListener(screen, Game.BackButtonPriority.Normal);
		_game.addBackButtonListener(popup, Game.BackButtonPriority.High);
		_game.addBackButtonListener(inner, Game.BackButtonPriority.High);
		escape();
		_game.removeBackButtonListener(inner);
		escape();
		_game.removeBackButtonListener(popup);
		escape();
		_game.backButtonLocked = true;
		escape();
		Assert.Equal(new[] { "inner", "popup", "screen" }, _calls);
	}

	[Fact]
	public void StageStarsCountOnlyLevelsOneToUnlockedLevel()
	{
		Hashtable stage = Utils.Hash("unlockedLevel", "2", "0", Utils.Hash("stars", "3"), "1", Utils.Hash("stars", "3"), "2", Utils.Hash("stars", "1"), "3", Utils.Hash("stars", "3"));
		_game.persistence.saveDataToServer("level_data", Utils.Hash("stage_1", stage));
		Assert.Equal(4, Utils.getTotalForStage("stage_1", "stars"));
		Assert.Equal(0, Utils.getTotalForStage("stage_2", "stars"));
	}
}
