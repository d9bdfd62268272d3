/*
 * Sends log records as analytics events: the hashtable is turned into JSON, printed to the console
 * and used as the event label with value 0. googleAnalytics starts null and must be assigned
 * before log is called.
 */
using UnityEngine;
using System.Collections;

// https://github.com/nowsprinting/UnityGoogleAnalyticsV3 //

public class VelneNix
{
    public static string Category_Log       = "Log";
    public static string Category_Warning   = "Warning";
    public static string Category_Error     = "Error";

    public GoogleAnalyticsV3 googleAnalytics = null;

    public void init()
    {
    }

    public void log(Hashtable data, string eventCategory = "Log", string eventAction = "")
    {
        Debug.Log("VelneNix - log()");

        Debug.Log(LitJson.JsonMapper.ToJson(data));
        string eventLabel = LitJson.JsonMapper.ToJson(data);

        googleAnalytics.LogEvent(eventCategory, eventAction, eventLabel, 0);
    }
}
