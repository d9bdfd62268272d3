/*
 * Keeps progress counters for seventeen watch-out, shout-out and achievement checks and turns
 * changes in them into telemetry events and achievements sent through Game.instance.glJSClient.
 * initialize builds two tables keyed by the same ids: _reporters holds each id's persisted
 * reportParams and per-session logParams, and _reporterFuncs holds its report and log callbacks,
 * so initialize must run before any other member. Game code feeds values in with trackReport,
 * trackLog and the increment methods. readInReports and writeOutReports move reportParams to and
 * from the "report_data" save entry, and doAllReporting and doAllLogging, or their single-id
 * forms, run the callbacks. Most report callbacks compare a stored counter before and after
 * checking saved level data and send only on a change; so7 keeps no counter and sends whenever its
 * move check passes.
 */
using System.Collections;
using LitJson;
using UnityEngine;

/// <summary>
/// Holds no static state, so each instance needs its own initialize call, and both tables stay null
/// until then.
/// </summary>
public class NORNEMEXReporter
{
    /// <summary>
    /// Both delegate types take no arguments because each callback reads its inputs from its own
    /// id's entry in _reporters and from game-wide state such as Utils and Game.instance.
    /// </summary>
    public delegate void reportFunc();
    public delegate void logFunc();

    /// <summary>
    /// Maps each id to a Hashtable with two entries. "reportParams" holds the counters that
    /// writeOutReports persists. "logParams" holds per-session values that are never saved and are
    /// discarded by the reset methods.
    /// </summary>
    private Hashtable _reporters;
    /// <summary>
    /// Maps the same ids to Hashtables holding a "report" reportFunc and a "log" logFunc.
    /// doSingleReport and doSingleLog check the id against _reporters but call through this table,
    /// so both tables must keep the same keys.
    /// </summary>
    private Hashtable _reporterFuncs;

    /// <summary>
    /// When false, log() drops its console messages; telemetry events and achievements are still
    /// sent.
    /// </summary>
    public bool loggingOn = true;

    public NORNEMEXReporter()
    {
    }
    
    // Shout/Watch Out formulas
    // ========================

    private Hashtable constructAllReporterParams(Hashtable reportParams, Hashtable logParams)
    {
        // Pairs the two tables under the fixed keys "reportParams" and "logParams", which every
        // accessor below looks up by name.
        return Utils.Hash(
                                "reportParams", reportParams,
                                "logParams", logParams);
    }

    public void initialize()
    {
        // Every id starts with one counter at 0 in its reportParams: watchout_counter for wo ids,
        // shoutout_counter for so ids, achievement_counter for a ids. The report callbacks parse
        // that counter without checking for it, so it must still be present after readInReports
        // replaces these tables.
        _reporters = Utils.Hash(
                               "wo1", constructAllReporterParams(Utils.Hash("watchout_counter", 0), new Hashtable()),
                               "wo2", constructAllReporterParams(Utils.Hash("watchout_counter", 0), new Hashtable()),
                               "wo3", constructAllReporterParams(Utils.Hash("watchout_counter", 0), new Hashtable()),
                               "wo4", constructAllReporterParams(Utils.Hash("watchout_counter", 0), new Hashtable()),
                               "so1", constructAllReporterParams(Utils.Hash("shoutout_counter", 0), new Hashtable()),
                               "so2", constructAllReporterParams(Utils.Hash("shoutout_counter", 0), new Hashtable()),
                               "so3", constructAllReporterParams(Utils.Hash("shoutout_counter", 0), new Hashtable()),
                               "so4", constructAllReporterParams(Utils.Hash("shoutout_counter", 0), new Hashtable()),
                               "so5", constructAllReporterParams(Utils.Hash("shoutout_counter", 0), new Hashtable()),
                               "so6", constructAllReporterParams(Utils.Hash("shoutout_counter", 0), new Hashtable()),
                               "so7", constructAllReporterParams(Utils.Hash("shoutout_counter", 0), new Hashtable()),

                               "a1", constructAllReporterParams(Utils.Hash("achievement_counter", 0), new Hashtable()),
                               "a2", constructAllReporterParams(Utils.Hash("achievement_counter", 0), new Hashtable()),
                               "a3", constructAllReporterParams(Utils.Hash("achievement_counter", 0), new Hashtable()),
                               "a4", constructAllReporterParams(Utils.Hash("achievement_counter", 0), new Hashtable()),
                               "a5", constructAllReporterParams(Utils.Hash("achievement_counter", 0), new Hashtable()),
                               "a6", constructAllReporterParams(Utils.Hash("achievement_counter", 0), new Hashtable())
                               );

        // Gets one entry for each id in _reporters. An id added to _reporters but not here makes
        // the as-cast in doSingleReport or doSingleLog yield null, and the delegate call then
        // fails.
        _reporterFuncs = new Hashtable();
        _reporterFuncs["wo1"] = Utils.Hash(
                                 "report", new reportFunc(watchout_one_Report),
                                 "log", new logFunc(watchout_one_Log)
                                );
        _reporterFuncs["wo2"] = Utils.Hash(
                                 "report", new reportFunc(watchout_two_Report),
                                 "log", new logFunc(watchout_two_Log)
                                );
        _reporterFuncs["wo3"] = Utils.Hash(
                                 "report", new reportFunc(watchout_three_Report),
                                 "log", new logFunc(watchout_three_Log)
                                );
        _reporterFuncs["wo4"] = Utils.Hash(
                                 "report", new reportFunc(watchout_four_Report),
                                 "log", new logFunc(watchout_four_Log)
                                );

        _reporterFuncs["so1"] = Utils.Hash(
                                 "report", new reportFunc(shoutout_one_Report),
                                 "log", new logFunc(shoutout_one_Log)
                                );
        _reporterFuncs["so2"] = Utils.Hash(
                                 "report", new reportFunc(shoutout_two_Report),
                                 "log", new logFunc(shoutout_two_Log)
                                );
        _reporterFuncs["so3"] = Utils.Hash(
                                 "report", new reportFunc(shoutout_three_Report),
                                 "log", new logFunc(shoutout_three_Log)
                                );
        _reporterFuncs["so4"] = Utils.Hash(
                                 "report", new reportFunc(shoutout_four_Report),
                                 "log", new logFunc(shoutout_four_Log)
                                );
        _reporterFuncs["so5"] = Utils.Hash(
                                 "report", new reportFunc(shoutout_five_Report),
                                 "log", new logFunc(shoutout_five_Log)
                                );
        _reporterFuncs["so6"] = Utils.Hash(
                                 "report", new reportFunc(shoutout_six_Report),
                                 "log", new logFunc(shoutout_six_Log)
                                );
        _reporterFuncs["so7"] = Utils.Hash(
                                 "report", new reportFunc(shoutout_seven_Report),
                                 "log", new logFunc(shoutout_seven_Log)
                                );

        _reporterFuncs["a1"] = Utils.Hash(
                                 "report", new reportFunc(achievement_one_Report),
                                 "log", new logFunc(achievement_one_Log)
                                );
        _reporterFuncs["a2"] = Utils.Hash(
                                 "report", new reportFunc(achievement_two_Report),
                                 "log", new logFunc(achievement_two_Log)
                                );
        _reporterFuncs["a3"] = Utils.Hash(
                                 "report", new reportFunc(achievement_three_Report),
                                 "log", new logFunc(achievement_three_Log)
                                );
        _reporterFuncs["a4"] = Utils.Hash(
                                 "report", new reportFunc(achievement_four_Report),
                                 "log", new logFunc(achievement_four_Log)
                                );
        _reporterFuncs["a5"] = Utils.Hash(
                                 "report", new reportFunc(achievement_five_Report),
                                 "log", new logFunc(achievement_five_Log)
                                );
        _reporterFuncs["a6"] = Utils.Hash(
                                 "report", new reportFunc(achievement_six_Report),
                                 "log", new logFunc(achievement_six_Log)
                                );
    }

    public void readInReports()
    {
        // Reads the same "report_data" entry that writeOutReports saves.
        Hashtable allReports = Game.instance.persistence.getDataAsHashtable("report_data");
        // When nothing has been saved yet, the counters set up by initialize stay in place.
        if(allReports == null) {
            return;
        }
        // Only ids already built by initialize are restored. Saved ids that are unknown here are
        // skipped, and ids missing from the save keep their fresh counters.
        foreach (string reportKey in allReports.Keys) {
            if(_reporters.ContainsKey(reportKey)) {
                // The saved params go through LitJson to JSON text and back. The persistence
                // helper turns the result into the Hashtable that becomes this id's reportParams.
                // It replaces the initial table rather than merging into it, and logParams is left
                // alone.
                Hashtable reportParams = allReports[reportKey] as Hashtable;
                string jsonString = LitJson.JsonMapper.ToJson(reportParams);
                (_reporters[reportKey] as Hashtable)["reportParams"] = Game.instance.persistence.getDataAsHashtable(LitJson.JsonMapper.ToObject(jsonString));
            }
        }
    }

    public void writeOutReports()
    {
        // Starting from the existing save keeps entries under ids this instance does not know;
        // when nothing is saved, an empty table is used instead.
        Hashtable allReports = Game.instance.persistence.getDataAsHashtable("report_data");
        if(allReports == null) {
            allReports = new Hashtable();
        }
        // Only reportParams is written. logParams is session data and is never persisted.
        foreach(string reportKey in _reporters.Keys) {
            Hashtable reportData = _reporters[reportKey] as Hashtable;
            // Each value is stored after the same LitJson round trip through the persistence
            // helper, giving the shape readInReports reads back.
            allReports[reportKey] = Game.instance.persistence.getDataAsHashtable(LitJson.JsonMapper.ToObject(LitJson.JsonMapper.ToJson(reportData["reportParams"])));
        }
        // Sends the whole merged table to the server in one call under a single key.
        Game.instance.persistence.saveDataToServer("report_data", allReports);
    }

    public void trackReport(string reportID, string actionKey, object actionVal)
    {
        // Unknown ids are ignored silently. An existing key is overwritten, so the last tracked
        // value wins.
        if(_reporters.ContainsKey(reportID)) {
            ((_reporters[reportID] as Hashtable)["reportParams"] as Hashtable)[actionKey] = actionVal;
        }
    }

    public object getReportValue(string reportID, string actionKey)
    {
        // Returns null both for an unknown id and for a key never tracked; callers cannot tell the
        // two apart.
        if(_reporters.ContainsKey(reportID) && ((_reporters[reportID] as Hashtable)["reportParams"] as Hashtable).ContainsKey(actionKey)) {
            return ((_reporters[reportID] as Hashtable)["reportParams"] as Hashtable)[actionKey];
        }
        return null;
    }

    public void incrementReportVal(string reportID, string actionKey, int incrementVal)
    {
        // Goes through getReportValue and trackReport. For an unknown id the read gives null and
        // the write is dropped, so nothing changes.
        object val = getReportValue(reportID, actionKey);
        // A missing counter starts from 0.
        int prevVal = val == null ? 0 : (int.Parse(val.ToString()));
        // Values are parsed from their string form, so counters stored as strings, such as the "1"
        // set by report callbacks, work as well as ints. Example: a stored "2" incremented by 3 is
        // saved back as the int 5. A stored value that is not an integer string makes int.Parse
        // throw.
        prevVal += incrementVal;
        trackReport(reportID, actionKey, prevVal);
    }

    public void trackLog(string reportID, string logKey, object logVal)
    {
        // Same lookup as trackReport, but it writes into logParams, which resetLogForReport
        // discards.
        if (_reporters.ContainsKey(reportID)) {
            ((_reporters[reportID] as Hashtable)["logParams"] as Hashtable)[logKey] = logVal;
        }
    }

    public object getLogVal(string reportID, string logKey)
    {
        if (_reporters.ContainsKey(reportID) && ((_reporters[reportID] as Hashtable)["logParams"] as Hashtable).ContainsKey(logKey)) {
            return ((_reporters[reportID] as Hashtable)["logParams"] as Hashtable)[logKey];
        }
        return null;
    }

    public void incrementLogVal(string reportID, string logKey, object incrementVal)
    {
        object val = getLogVal(reportID, logKey);
        // Same rule as incrementReportVal: a missing value counts as 0. incrementVal must be a
        // boxed int or the cast throws.
        int prevVal = val == null ? 0 : (int.Parse(val.ToString()));
        // Example: a stored log value "4" plus a boxed 2 saves the int 6 under the same key.
        prevVal += (int)incrementVal;
        trackLog(reportID, logKey, prevVal);
    }

    public void resetLogForReport(string reportID)
    {
        // Assigns a new table instead of clearing the old one, so a Hashtable read out of the old
        // logParams earlier keeps its contents.
        if (_reporters.ContainsKey(reportID)) {
            (_reporters[reportID] as Hashtable)["logParams"] = new Hashtable();
        }
    }

    public void resetLogsForAllReports()
    {
        // Resets only logParams for each id; reportParams and their counters are kept.
        foreach(string key in _reporters.Keys) {
            resetLogForReport(key);
        }
    }
    
    // Go player session related functions
    // ========================

    public void beginReportSession()
    {
        // Both session methods only forward to glJSClient and touch no state held by this class.
        Game.instance.glJSClient.startSession();
    }
    
    public void endReportSession()
    {
        Game.instance.glJSClient.endSessionAndFlush();
    }

    // Place where were actually send the reports to the server
    // ================================================
    public void doAllReporting(Hashtable idsToNotReport = null)
    {
        // Only the keys of the exclusion table matter and its values are ignored; null means every
        // id is reported.
        Hashtable _idsToNotReport = idsToNotReport == null ? new Hashtable() : idsToNotReport;
        // Hashtable enumeration order is not guaranteed to follow initialize, so report callbacks
        // must not rely on running in a set order.
        foreach (string key in _reporters.Keys)
        {
            if (!_idsToNotReport.ContainsKey(key)) {
                doSingleReport(key);
            }
        }
    }

    public void doAllLogging(Hashtable idsToNotLog = null)
    {
        // Same exclusion rule as doAllReporting, applied to the log callbacks.
        Hashtable _idsToNotLog = idsToNotLog == null ? new Hashtable() : idsToNotLog;
        foreach (string key in _reporters.Keys)
        {
            if(!_idsToNotLog.ContainsKey(key)) {
                doSingleLog(key);
            }
        }
    }

    public void doSingleReport(string reportID)
    {
        // Runs the id's report callback, which decides for itself whether to send anything; an
        // unknown id does nothing.
        if(_reporters.ContainsKey(reportID)) {
            ((_reporterFuncs[reportID] as Hashtable)["report"] as reportFunc)();
        }
    }

    public void doSingleLog(string reportID)
    {
        // Writes the current glJSClient user id into logParams before the callback runs; the value
        // stays there until the next reset.
        if (_reporters.ContainsKey(reportID)) {
            ((_reporters[reportID] as Hashtable)["logParams"] as Hashtable)["user_id"] = Game.instance.glJSClient.userID;
            ((_reporterFuncs[reportID] as Hashtable)["log"] as logFunc)();
        }
    }

    // Logic related to watch out count
    // ================================

    public string getWatchOutLevelLabel(int counter)
    {
        // Maps a watch-out counter to the severity text sent in its event. Any value outside 1 to
        // 4, 0 included, falls through to Warning. The counters reached below are 1 and 2 for wo1
        // to wo3 and up to 3 for wo4, so wo4's highest level is sent as Caution.
        string result = "none";
        //Alert is 1 and 2
        //Caution is 3 and 4
        //Warning is 5
        if (counter == 1 || counter == 2) {
            result = "Alert";
        } else if (counter == 3 || counter == 4) {
            result = "Caution";
        } else {
            result = "Warning";
        }
        return result;
    }

    private void watchout_one_Report()
    {
        int completeLevelCount = Utils.completedLevelCount;
        Hashtable reportData = (_reporters["wo1"] as Hashtable)["reportParams"] as Hashtable;
        // Negative rotation counts as unused only when both counters are missing or zero. Either
        // one above zero blocks any raise of the level in this call.
        bool noNegativeRotationUse = (!reportData.ContainsKey("negative_rot_count") || int.Parse(reportData["negative_rot_count"].ToString()) == 0)
                                 && (!reportData.ContainsKey("mult_negative_rot_count") || int.Parse(reportData["mult_negative_rot_count"].ToString()) == 0);
        // Taken before the checks so that the event below fires only when this call changes the
        // counter.
        int prevLevel = int.Parse(reportData["watchout_counter"].ToString());
        if (noNegativeRotationUse) {
            // Both ifs run in order, so 25 or more completed levels ends at "2". Example: 12
            // levels gives "1" and 30 gives "2". Nothing here lowers the counter, so using
            // negative rotation later does not clear a raised level.
            if (completeLevelCount >= 9) {
                reportData["watchout_counter"] = "1";
            }
            if (completeLevelCount >= 25) {
                reportData["watchout_counter"] = "2";
            }
        }
        
        // Example: at 12 levels the first call moves 0 to 1 and sends an Alert event. A later call
        // still at 12 finds 1 against 1 and sends nothing. Reaching 25 sends a second event, also
        // labelled Alert.
        if(prevLevel != int.Parse(reportData["watchout_counter"].ToString())) {
            string watchOutLevel = getWatchOutLevelLabel(int.Parse(reportData["watchout_counter"].ToString()));
            //trigger event
            Hashtable eventData = Utils.Hash(
                               "user_id", Game.instance.glJSClient.userID,
                               "watch_out", "Watch Out #1 - Student seems to not understand how to count backwards to solve puzzles.",
                               "watch_out_level", watchOutLevel);

            log("***** Shout/Watch Out: Watch out for WO1 *****");
            log("Watch-Out level: " + watchOutLevel);
            // The telemetry event name is the report id itself.
            Game.instance.glJSClient.saveTelemEvent("wo1", eventData);
        }
    }

    private void watchout_one_Log()
    {
        Hashtable logParams = (_reporters["wo1"] as Hashtable)["logParams"] as Hashtable;
        // If no per-level table was tracked, an empty one is sent that holds only user_id. A
        // tracked table gets user_id added in place inside logParams.
        Hashtable negTurnForLevel = logParams.ContainsKey("negative_turn_for_level") ? ((Hashtable)logParams["negative_turn_for_level"]) : new Hashtable();
        negTurnForLevel["user_id"] = Game.instance.glJSClient.userID;
        Game.instance.glJSClient.saveTelemEvent("Efficiency_NegRot_ForLevel", negTurnForLevel);

        Hashtable reportData = (_reporters["wo1"] as Hashtable)["reportParams"] as Hashtable;
        // Counts default to 0 when they were never tracked, so all three wo1 log events are sent
        // on every call.
        Hashtable negRot1Data = Utils.Hash(
                               "user_id", Game.instance.glJSClient.userID,
                               "count", reportData.ContainsKey("negative_rot_count") ? int.Parse(reportData["negative_rot_count"].ToString()) : 0
                               );
        Game.instance.glJSClient.saveTelemEvent("Efficiency_NegRot1", negRot1Data);

        Hashtable multNegRot1Data = Utils.Hash(
                               "user_id", Game.instance.glJSClient.userID,
                               "count", reportData.ContainsKey("mult_negative_rot_count") ? int.Parse(reportData["mult_negative_rot_count"].ToString()) : 0
                               );
        Game.instance.glJSClient.saveTelemEvent("Efficiency_MultNegRot1", multNegRot1Data);
    }

    private void watchout_two_Report()
    {
        int completeLevelCount = Utils.completedLevelCount;
        Hashtable reportData = (_reporters["wo2"] as Hashtable)["reportParams"] as Hashtable;
        // Same scheme as wo1 but with a single counter, and the first raise comes at 11 completed
        // levels instead of 9.
        bool noMultiplicationUse = !reportData.ContainsKey("multiple_rot_count") || int.Parse(reportData["multiple_rot_count"].ToString()) == 0;
        int prevLevel = int.Parse(reportData["watchout_counter"].ToString());
        if (noMultiplicationUse) {
            if (completeLevelCount >= 11) {
                reportData["watchout_counter"] = "1";
            }
            if (completeLevelCount >= 25) {
                reportData["watchout_counter"] = "2";
            }
        }

        if(prevLevel != int.Parse(reportData["watchout_counter"].ToString())) {
            string watchOutLevel = getWatchOutLevelLabel(int.Parse(reportData["watchout_counter"].ToString()));
            //trigger event
            Hashtable eventData = Utils.Hash(
                               "user_id", Game.instance.glJSClient.userID,
                               "watch_out", "Watch Out #2 - Student seems to not understand how to use multiplication to solve puzzles more efficiently.",
                               "watch_out_level", watchOutLevel);

            log("***** Shout/Watch Out: Watch out for WO2 *****");
            log("Watch-Out level: " + watchOutLevel);
            Game.instance.glJSClient.saveTelemEvent("wo2", eventData);
        }
    }

    private void watchout_two_Log()
    {
        Hashtable logParams = (_reporters["wo2"] as Hashtable)["logParams"] as Hashtable;
        Hashtable reportData = (_reporters["wo2"] as Hashtable)["reportParams"] as Hashtable;
        // Hashtable's indexer returns null for a missing key, so when no per-level table was
        // tracked neither wo2 event is sent.
        Hashtable multTurnForLevel = logParams["mult_turn_for_level"] as Hashtable;
        if (multTurnForLevel != null) {
            multTurnForLevel["user_id"] = Game.instance.glJSClient.userID;
            Game.instance.glJSClient.saveTelemEvent("Efficiency_MultRot_ForLevel", multTurnForLevel);

            Hashtable multRot1Data = Utils.Hash(
                                   "user_id", Game.instance.glJSClient.userID,
                                   "count", reportData.ContainsKey("multiple_rot_count") ?
                                            int.Parse(reportData["multiple_rot_count"].ToString()) : 0
                                  );
            Game.instance.glJSClient.saveTelemEvent("Efficiency_MultRot1", multRot1Data);
        }
    }

    private void watchout_three_Report()
    {
        int completeLevelCount = Utils.completedLevelCount;
        Hashtable reportData = (_reporters["wo3"] as Hashtable)["reportParams"] as Hashtable;
        // The predicate keeps only three-star totals on stage_1 levels whose id parses to 15 or
        // more. levelID must be numeric or int.Parse throws.
        int threeStarCount = Utils.getTotalForStage(
                                                    "stage_1",
                                                    "stars",
                                                    (stageID, levelID, totalType, total) => {
                                                        return stageID == "stage_1" && totalType == "stars" && total == 3 && int.Parse(levelID) >= 15;
                                                    });
        threeStarCount /= 3; //We need to do this, because it counts the total for each star (so if 3 levels with 3 stars, we get 9)
        // Example: six qualifying levels sum to 18, giving 6, which counts as strategic thinking;
        // four levels give 4, which is below the threshold of 5.
        bool showsStrategicThinking = threeStarCount >= 5;
        int prevLevel = int.Parse(reportData["watchout_counter"].ToString());
        // The level rises only while fewer than five such levels exist: to "1" at 25 completed
        // levels and to "2" at 35. Once raised, it is not lowered if the player reaches five
        // later.
        if (! showsStrategicThinking) {
            if (completeLevelCount >= 25) {
                reportData["watchout_counter"] = "1";
            }
            if (completeLevelCount >= 35) {
                reportData["watchout_counter"] = "2";
            }
        }

        if(prevLevel != int.Parse(reportData["watchout_counter"].ToString())) {
            string watchOutLevel = getWatchOutLevelLabel(int.Parse(reportData["watchout_counter"].ToString()));
            //trigger event
            Hashtable eventData = Utils.Hash(
                               "user_id", Game.instance.glJSClient.userID,
                               "watch_out", "Watch Out #3 - The student has not shown signs of the strategic thinking required to obtain a multi-step solution.",
                               "watch_out_level", watchOutLevel);

            log("***** Shout/Watch Out: Watch out for WO3 *****");
            log("Watch-Out level: " + watchOutLevel);
            Game.instance.glJSClient.saveTelemEvent("wo3", eventData);
        }
    }

    private void watchout_three_Log()
    {
        Hashtable logParams = (_reporters["wo3"] as Hashtable)["logParams"] as Hashtable;
        // Both tables must have been tracked since the last log reset. They are read without a
        // null check and used directly below.
        Hashtable starEarnedForLevel = logParams["stars_earned_for_level"] as Hashtable;
        Hashtable threeStarTracking = logParams["3_stars_tracking"] as Hashtable;
        // Inside 3_stars_tracking, a missing count defaults to 0.
        int threeStars = threeStarTracking.ContainsKey("three_stars") ? int.Parse(threeStarTracking["three_stars"].ToString()) : 0;
        int threeStarsAfterFifteen = threeStarTracking.ContainsKey("three_stars_after_fifteen") ? int.Parse(threeStarTracking["three_stars_after_fifteen"].ToString()) : 0;

        // user_id is written into the tracked table itself, so it stays inside logParams until the
        // next reset.
        starEarnedForLevel["user_id"] = Game.instance.glJSClient.userID;
        Game.instance.glJSClient.saveTelemEvent("Efficiency_Stars_ForLevel", starEarnedForLevel);

        Hashtable level1FwdData = Utils.Hash(
                               "user_id", Game.instance.glJSClient.userID,
                               "three_star_count", threeStars
                              );
        Game.instance.glJSClient.saveTelemEvent("Efficiency_level1-fwd", level1FwdData);

        Hashtable level15FwdData = Utils.Hash(
                               "user_id", Game.instance.glJSClient.userID,
                               "three_star_count", threeStarsAfterFifteen
                              );
        Game.instance.glJSClient.saveTelemEvent("Efficiency_level15-fwd", level15FwdData);
    }

    private void watchout_four_Report()
    {
        Hashtable reportData = (_reporters["wo4"] as Hashtable)["reportParams"] as Hashtable;
        // The save must hold a "level_data" table. A save without stage_2 leaves the counter
        // unchanged and sends nothing.
        Hashtable jsonLevelData = Game.instance.persistence.getDataAsHashtable("level_data");
        Hashtable stageData = jsonLevelData.ContainsKey("stage_2") ? jsonLevelData["stage_2"] as Hashtable : null;
        int prevLevel = int.Parse(reportData["watchout_counter"].ToString());
        if (stageData != null) {
            Hashtable levelData = null;
            // Levels 6 and 9 are checked only when the save has a key "2". A missing key for
            // either reads as null and is skipped.
            if(stageData.ContainsKey("2")) {
                levelData = stageData["2"] as Hashtable;
                if (levelData != null && levelData.ContainsKey("stars") && int.Parse(levelData["stars"].ToString()) > 0) {
                    // Later checks overwrite earlier ones, so the highest of levels 2, 6 and 9
                    // with stars decides. Example: stars on 2 and 6 give "2" (Alert); stars on 9
                    // give "3" (Caution) even if level 2 has none.
                    reportData["watchout_counter"] = "1";
                }
                levelData = stageData["6"] as Hashtable;
                if (levelData != null && levelData.ContainsKey("stars") && int.Parse(levelData["stars"].ToString()) > 0) {
                    reportData["watchout_counter"] = "2";
                }
                levelData = stageData["9"] as Hashtable;
                if (levelData != null && levelData.ContainsKey("stars") && int.Parse(levelData["stars"].ToString()) > 0) {
                    reportData["watchout_counter"] = "3";
                }
            }
        }

        if(prevLevel != int.Parse(reportData["watchout_counter"].ToString())) {
            string watchOutLevel = getWatchOutLevelLabel(int.Parse(reportData["watchout_counter"].ToString()));
            //trigger event
            Hashtable eventData = Utils.Hash(
                               "user_id", Game.instance.glJSClient.userID,
                               "watch_out", "Watch Out #4 - The player seems unable to decompose an integer into a sum of two multiples. This is a curcial skill for algebra.",
                               "watch_out_level", watchOutLevel);

            log("***** Shout/Watch Out: Watch out for WO4 *****");
            log("Watch-Out level: " + watchOutLevel);
            Game.instance.glJSClient.saveTelemEvent("wo4", eventData);
        }
    }
    
    private void watchout_four_Log()
    {
        Hashtable logParams = (_reporters["wo4"] as Hashtable)["logParams"] as Hashtable;
        Hashtable reportData = (_reporters["wo4"] as Hashtable)["reportParams"] as Hashtable;

        if (logParams.ContainsKey("unfinished_level"))
        {
            // unfinished_level is a nested table whose own unfinished_level key holds the level.
            // That inner key must exist or ToString throws.
            string unfinishedLevel = (logParams["unfinished_level"] as Hashtable)["unfinished_level"].ToString();
            Hashtable forLevelData = Utils.Hash(
                               "level", unfinishedLevel,
                               "user_id", Game.instance.glJSClient.userID
                              );
            Game.instance.glJSClient.saveTelemEvent("Efficiency_ForLevel", forLevelData);
        }

        // Sends the current counter on every call, whether or not it changed.
        int watchOutCounter = reportData.ContainsKey("watchout_counter") ? int.Parse(reportData["watchout_counter"].ToString()) : 0;
        Hashtable intSumData = Utils.Hash(
                               "counter", watchOutCounter,
                               "user_id", Game.instance.glJSClient.userID
                              );
        Game.instance.glJSClient.saveTelemEvent("Efficiency_IntSum1", intSumData);
    }

    // Logic related to shout outs
    // ===========================

    private void shoutout_one_Report()
    {
        // Shout-outs one to six differ only in id, message, and the stage and level that must
        // reach three stars. Their log callbacks are empty, so doSingleLog does nothing for them
        // beyond stamping user_id.
        doLevelCompleteShoutOut("so1", "Shout Out #1 - Player has discovered multi-rotation and used it successfully.", "stage_1", "3");
    }
    private void shoutout_one_Log()
    {
    }

    private void shoutout_two_Report()
    {
        doLevelCompleteShoutOut("so2", "Shout Out #2 - Player has discovered negative-rotation and used it successfully.", "stage_1", "4");
    }
    private void shoutout_two_Log()
    {
    }

    private void shoutout_three_Report()
    {
        doLevelCompleteShoutOut("so3", "Shout Out #3 - Player has successfully used negative multi-rotation.", "stage_1", "5");
    }
    private void shoutout_three_Log()
    {
    }

    private void shoutout_four_Report()
    {
        doLevelCompleteShoutOut("so4", "Shout Out #4 - Player has successfully combined positive and negative rotations.", "stage_1", "6");
    }
    private void shoutout_four_Log()
    {
    }

    private void shoutout_five_Report()
    {
        doLevelCompleteShoutOut("so5", "Shout Out #5 - Player has exhibited good strategic thinking.", "stage_1", "15");
    }
    private void shoutout_five_Log()
    {
    }

    private void shoutout_six_Report()
    {
        doLevelCompleteShoutOut("so6", "Shout Out #6 - Player has demonstrated the ability to decompose an integer into a sum of two multiples.", "stage_2", "2");
    }
    private void shoutout_six_Log()
    {
    }
    private void shoutout_seven_Report()
    {
        // Reads the level just played from logParams. current_stage_id, current_level_index and
        // current_moves must therefore be tracked with trackLog before this runs, and
        // resetLogForReport clears them.
        Hashtable logParams = (_reporters["so7"] as Hashtable)["logParams"] as Hashtable;
        Hashtable jsonLevelData = Game.instance.persistence.getDataAsHashtable("level_data");
        string stageID = logParams["current_stage_id"].ToString();
        string levelID = logParams["current_level_index"].ToString();
        int currentMoveCount = int.Parse(logParams["current_moves"].ToString());
        // Only levels already present in the saved level data are checked.
        Hashtable stageData = jsonLevelData[stageID] as Hashtable;
        if(stageData.ContainsKey(levelID))
        {
            // The target move counts come from the puzzle data bundled with the game, not from the
            // save.
            JsonData includedLocalFileData = Game.instance.assetManager.getJsonData("Data/puzzledata.json");
            // The level index from the log is one-based, like the save's level keys; the bundled
            // puzzle data's levels array is zero-based.
            JsonData levelData = includedLocalFileData[stageID]["levels"][int.Parse(levelID) - 1];
            int threeStarRate = int.Parse(levelData["starRates"]["threeStars"].ToString());
            // Needs strictly fewer moves than the threeStars rate. Example: with a rate of 8,
            // seven moves sends the event and eight moves does not.
            if(currentMoveCount < threeStarRate) //THE PLAYER HAS ACHIEVED MORE THAN 3 STARS!!!
            {
                //trigger event
                Hashtable eventData = Utils.Hash(
                                   "user_id", Game.instance.glJSClient.userID,
                                   "shout_out", "Shout Out #7 - Player has solved the problem in fewer moves than the target threshold. This shows considerable creative mathematical thinking ability.");
                // No counter is kept for so7, so every report call that passes the check sends
                // this event again.
                Game.instance.glJSClient.saveTelemEvent("so7", eventData);
            }
        }
    }
    private void shoutout_seven_Log()
    {
    }

    // Logic related to achievements
    // ===========================
    private void achievement_one_Report()
    {
        // a1 needs exactly one star on at least 16 stage_1 levels.
        doRoomAchievementTracking(
                                  Utils.Hash(
                                             "achID", "a1",
                                             "stageID", "stage_1",
                                             "starRate", 1,
                                             "levelCount", 16,
                                             "compareType", "equal"),
                                  Utils.Hash(
                                             "name", "WT_ach_1_aa", //aa is why they are confirming a1 to group a, subGroup a (proper name for achievement)
                                             "group", "a",
                                             "subGroup", "a"
                                             )
                                  );
    }
    private void achievement_one_Log()
    {
    }

    private void achievement_two_Report()
    {
        // With no compareType, the default greater-or-equal rule applies: at least 16 stage_1
        // levels need two or more stars.
        doRoomAchievementTracking(
                Utils.Hash(
                           "achID", "a2",
                           "stageID", "stage_1",
                           "starRate", 2,
                           "levelCount", 16),
                Utils.Hash(
                           "name", "WT_ach_2_ab", //ab is why they are confirming a2 to group a, subGroup b (proper name for achievement)
                           "group", "a",
                           "subGroup", "b"
                           )
                );
    }
    private void achievement_two_Log()
    {
    }

    private void achievement_three_Report()
    {
        // a3 needs exactly two stars on at least 16 stage_2 levels.
        doRoomAchievementTracking(
                                  Utils.Hash(
                                             "achID", "a3",
                                             "stageID", "stage_2",
                                             "starRate", 2,
                                             "levelCount", 16,
                                             "compareType", "equal"),
                                  Utils.Hash(
                                             "name", "WT_ach_3_ac", //ac is why they are confirming a3 to group a, subGroup c (proper name for achievement)
                                             "group", "a",
                                             "subGroup", "c"
                                             )
                                  );
    }
    private void achievement_three_Log()
    {
    }

    private void achievement_four_Report()
    {
        // a4 counts stage_2 levels with two or more stars, but only levels whose id parses to 8 or
        // more, and it needs 11 of them.
        Hashtable trackingData = Utils.Hash(
                                            "achID", "a4",
                                            "stageID", "stage_2",
                                            "starRate", 2,
                                            "levelCount", 11
                                           );
        // The filter is read back with an as cast to achLevelFilter, so it must be created as that
        // delegate type or it is treated as absent.
        trackingData["levelFilter"] = new achLevelFilter((int levelIdx) => {
            return levelIdx >= 8;
        });
        doRoomAchievementTracking(
                                  trackingData,
                                  Utils.Hash(
                                             "name", "WT_ach_4_ad", //ad is why they are confirming a4 to group a, subGroup d (proper name for achievement)
                                             "group", "a",
                                             "subGroup", "d"
                                             )
                                  );
    }
    private void achievement_four_Log()
    {
    }

    private void achievement_five_Report()
    {
        // a5 needs exactly two stars on at least 13 stage_3 levels.
        doRoomAchievementTracking(
                                  Utils.Hash(
                                             "achID", "a5",
                                             "stageID", "stage_3",
                                             "starRate", 2,
                                             "levelCount", 13,
                                             "compareType", "equal"),
                                  Utils.Hash(
                                             "name", "WT_ach_5_ae", //ae is why they are confirming a5 to group a, subGroup e (proper name for achievement)
                                             "group", "a",
                                             "subGroup", "e"
                                             )
                                  );
    }
    private void achievement_five_Log()
    {
    }

    private void achievement_six_Report()
    {
        // a6 needs three or more stars on at least 13 stage_3 levels.
        doRoomAchievementTracking(
                                  Utils.Hash(
                                             "achID", "a6",
                                             "stageID", "stage_3",
                                             "starRate", 3,
                                             "levelCount", 13),
                                  Utils.Hash(
                                             "name", "WT_ach_6_ae", //ae is why they are confirming a6 to group a, subGroup e (proper name for achievement)
                                             "group", "a",
                                             "subGroup", "e"
                                             )
                                  );
    }
    private void achievement_six_Log()
    {
    }

    // Shout Outs

    private void doLevelCompleteShoutOut(string soID, string soMsg, string stageID, string levelID)
    {
        // soID must be an id built by initialize, since its reportParams are read without a check.
        Hashtable reportData = (_reporters[soID] as Hashtable)["reportParams"] as Hashtable;
        Hashtable jsonLevelData = Game.instance.persistence.getDataAsHashtable("level_data");
        // A save without the stage, or without that level, leaves the counter unchanged and sends
        // nothing.
        Hashtable stage = jsonLevelData.ContainsKey(stageID) ? (Hashtable)jsonLevelData[stageID] : null;
        int prevSOCounter = int.Parse(reportData["shoutout_counter"].ToString());
        if (stage != null && stage.ContainsKey(levelID)) {
            Hashtable levelData = stage[levelID] as Hashtable;
            // Three or more stars sets the flag. Nothing here clears it, so once the stored
            // counter is 1 no further event is sent for this id.
            if (levelData.ContainsKey("stars") && int.Parse(levelData["stars"].ToString()) >= 3) {
                reportData["shoutout_counter"] = "1";
            }
        }

        // Example: the first report after stage_1 level 3 reaches three stars moves 0 to 1 and
        // sends so1. Later reports find 1 against 1 and stay silent.
        if(prevSOCounter != int.Parse(reportData["shoutout_counter"].ToString())) {
            log("*** Doing Shout Out " + soID + " ***");
            Game.instance.glJSClient.saveTelemEvent(soID,
                                                    Utils.Hash(
                                                               "user_id", Game.instance.glJSClient.userID,
                                                               "shout_out", soMsg)
                                                   );
        }
    }

    // Achievements

    private delegate bool achLevelFilter(int levelIdx);
    private void doRoomAchievementTracking(Hashtable trackingData, Hashtable achievementData)
    {
        // trackingData must carry achID, stageID, starRate and levelCount, with starRate and
        // levelCount as boxed ints for the casts below. compareType and levelFilter are optional.
        string achievementID = trackingData["achID"] as string;
        Hashtable reportData = (_reporters[achievementID] as Hashtable)["reportParams"] as Hashtable;

        // getTotalForStage sums the passing levels' stars; the achievement counts the levels.
        int satisfiedCountCriteriaCount = 0;
        Utils.getTotalForStage(
                                                    trackingData["stageID"] as string,
                                                    "stars",
                                                    (stageID, levelID, totalType, total) => {
                                                        // The filter and compareType are looked up again on
                                                        // every predicate call. Both come from the same
                                                        // trackingData, so the result stays the same across
                                                        // calls.
                                                        achLevelFilter filterFunc = trackingData.ContainsKey("levelFilter") ? trackingData["levelFilter"] as achLevelFilter : null;
                                                        // With no compareType the default is
                                                        // greater-or-equal: the level total is at least
                                                        // starRate.
                                                        string compareType = trackingData.ContainsKey("compareType") ? trackingData["compareType"] as string : "greater-or-equal";
                                                        // When a filter is given, levelID must parse as an
                                                        // int.
                                                        bool validLevel = filterFunc == null || filterFunc(int.Parse(levelID));

                                                        if(compareType == "equal") {
                                                            // Example for a1: starRate 1 with equal accepts a
                                                            // level total of exactly 1 and rejects 2 or 3.
                                                            validLevel = ((int)trackingData["starRate"] == total) && validLevel;
                                                        } else {
                                                            // e.g. starRate 2 accepts levels with 2 or 3 stars.
                                                            validLevel = (total >= (int)trackingData["starRate"]) && validLevel;
                                                        }
                                                        // The lambda increments the captured local, which is
                                                        // how the number of accepted levels reaches the code
                                                        // below.
                                                        if (validLevel) { satisfiedCountCriteriaCount++; }
                                                        return validLevel;

                                                    });
        int prevCount = int.Parse(reportData["achievement_counter"].ToString());

        // Example for a4: ten qualifying levels leave the flag unchanged, and the eleventh sets
        // it.
        if (satisfiedCountCriteriaCount >= (int)trackingData["levelCount"]) {
            reportData["achievement_counter"] = "1"; //Cute way to set a flag (we just need a number with a range from 0 to 1)
        }

        // saveAchievement is called only on the change from 0 to 1. For that flag to survive into
        // a later session, writeOutReports must have saved it.
        if (prevCount != int.Parse(reportData["achievement_counter"].ToString()))
        {
            log("*** Reporting " + achievementID + " Achievement! ***");
            // Sends only the name, group and subGroup from achievementData; the tracking criteria
            // are not sent.
            Game.instance.glJSClient.saveAchievement(
                                                     achievementData["name"] as string,
                                                     achievementData["group"] as string,
                                                     achievementData["subGroup"] as string
                                                    );
        }
    }

    // General logging
    // ===========================

    private void log(string msg)
    {
        // Each message gets the "NORNEMEXReporter - " prefix and is written through Unity's
        // Debug.Log.
        if(loggingOn) {
            Debug.Log("NORNEMEXReporter - " + msg);
        }
    }
}
