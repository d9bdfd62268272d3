using UnityEngine;


/// <summary>
/// non-monobehavior wrapper class for the unity debug class. for easily turning
/// on and off debug logging in release builds
/// </summary>
public class Debug {

	//wrap the log. if the logging is off, nothing is logged
	public static void Log(string msg)
	{
		// Reads Game.instance on every call, so logging before the Game object exists in the scene
		// fails there.
		if(Game.instance.loggingOn)
			UnityEngine.Debug.Log(msg);
	}
	
	public static void LogWarning(string msg)
	{
		if(Game.instance.loggingOn)
			UnityEngine.Debug.LogWarning(msg);
	}
	
	public static void LogError(string msg)
	{
		if(Game.instance.loggingOn)
			UnityEngine.Debug.LogError(msg);
	}
}
