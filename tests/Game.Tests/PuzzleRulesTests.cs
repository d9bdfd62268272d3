using System.Runtime.CompilerServices;
using Xunit;

// The rule the puzzle jobs rest on beside the runs: the tooth under the large gear's pointer.
public class PuzzleRulesTests
{
	[Theory]
	[InlineData(38.77f, 7)]
	[InlineData(-38.77f, 58)]
	public void TheToothUnderThePointerWrapsRoundSixtyFiveTeeth(float z, int tooth)
	{
		LargeGear gear = (LargeGear)RuntimeHelpers.GetUninitializedObject(typeof(LargeGear));
		Assert.Equal(tooth, gear.getToothFromRotation(z));
	}
}
