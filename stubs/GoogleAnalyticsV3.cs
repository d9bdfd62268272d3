// Stand-in for the GoogleAnalyticsV3 plug-in (an analytics service that can't be had here): a plain
// MonoBehaviour whose LogEvent prints the event as one line on standard output. Nothing is sent
// anywhere; no other member of the plug-in is offered.
using System;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Console.WriteLine("GoogleAnalyticsV3 event: category=" + eventCategory + " action=" + eventAction + " label=" + eventLabel + " value=" + value);
	}
}
