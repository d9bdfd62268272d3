// Stand-in for the GoogleAnalyticsV3 plug-in (an analytics service that can't be had here): a plain
// MonoBehaviour whose LogEvent prints the event as one line on standard output and keeps it in the
// static list Events, where a test can read it (Player.Reset empties it). Nothing is sent anywhere; no other member of the
// plug-in is offered.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Host;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public class LoggedEvent
	{
		public string category;
		public string action;
		public string label;
		public long value;
	}

	public static readonly List<LoggedEvent> Events = new List<LoggedEvent>();

	static GoogleAnalyticsV3()
	{
		Player.Resetting += Events.Clear;
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Events.Add(new LoggedEvent { category = eventCategory, action = eventAction, label = eventLabel, value = value });
		Console.WriteLine("GoogleAnalyticsV3 event: category=" + eventCategory + " action=" + eventAction + " label=" + eventLabel + " value=" + value);
	}
}
