/// <summary>
/// Phase of a BQTouch. Touches that are stationary or cancelled are None.
/// </summary>
public enum BQInputPhase
{
	None,
	Began,
	Moved,
	Ended
}
