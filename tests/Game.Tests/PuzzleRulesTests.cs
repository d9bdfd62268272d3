using System.Reflection;
using System.Runtime.CompilerServices;
using LitJson;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

// The rules the puzzle jobs rest on: the winding pointer's sectors, the tooth under the large
// gear's pointer, the star rating, and the gear queue with its checks at the end of each turn.
public class PuzzleRulesTests
{
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

	[Theory]
	[InlineData(90f, 1)]
	[InlineData(91f, 2)]
	[InlineData(314f, 6)]
	[InlineData(316f, 0)]
	public void ThePointerAngleFallsInOneOfSevenSectors(float angle, int sector)
	{
		Player.Reset();
		SmallGear.GearButton button = new GameObject("bg").AddComponent<SmallGear.GearButton>();
		typeof(SmallGear.GearButton).GetMethod("Start", Private).Invoke(button, null);
		Assert.Equal(sector, typeof(SmallGear.GearButton).GetMethod("getSectorIndexFromAngle", Private).Invoke(button, new object[] { angle }));
	}

	[Theory]
	[InlineData(0f, 0)]
	[InlineData(38.77f, 7)]
	[InlineData(-38.77f, 58)]
	public void TheToothUnderThePointerWrapsRoundSixtyFiveTeeth(float z, int tooth)
	{
		LargeGear gear = (LargeGear)RuntimeHelpers.GetUninitializedObject(typeof(LargeGear));
		Assert.Equal(tooth, gear.getToothFromRotation(z));
	}

	[Theory]
	[InlineData(2, 3)]
	[InlineData(3, 2)]
	[InlineData(4, 2)]
	[InlineData(5, 1)]
	public void StarsComeFromTheMovesAgainstTheLevelsLimits(int moves, int stars)
	{
		GameController controller = new GameController();
		typeof(GameController).GetField("_levelData", Private).SetValue(controller, JsonMapper.ToObject("{\"starRates\":{\"threeStars\":\"2\",\"twoStars\":\"4\"}}"));
		controller.currentMoves = moves;
		Assert.Equal(stars, controller.starsForCurrentMoves);
	}

	[Fact]
	public void AQueuedGearTakesNoNewWindAndOnlyTheEndOfATurnCollects()
	{
		PuzzleTests puzzle = new PuzzleTests();
		// Gear Four turns 7, 14, 21, passing the obstacle at 16 inside its third turn; gear One
		// waits, and a second wind on it while it waits is refused.
		string[] shows = puzzle.run("click ok_button; wait 1; " + PuzzleTests.wind("gear_four", 3) + PuzzleTests.wind("gear_one", 1)
			+ PuzzleTests.wind("gear_one", 1) + "wait 10; show");
		Assert.Contains("pointer_text \"24\"", shows[0]);
		Assert.Contains("moves_text \"2\"", shows[0]);
		Assert.Contains("points_text \"0\"", shows[0]);
		Assert.Contains("obstacle_spikes_16 sprite=obstacle_spikes", shows[0]);
	}
}
