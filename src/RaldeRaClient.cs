/*
 * Tracks a player's login and saved game session through a REST backend at endpoint. getPlayerData
 * chains the calls: it asks whether the player is logged in, reads the session if so, and creates
 * one from fresh player data when none comes back. The _playerID field is shared along the chain
 * and overwritten at each step, first with the player's EntryID and then with a session's EntryID,
 * and updatePlayerSession builds its URL from that value. Session data travels base64-encoded,
 * while the callbacks receive decoded JSON text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using LitJson;

public class RaldeRaClient : MonoBehaviour
{
    public static string PlayerType_Student = "student";
    public static string PlayerType_Teacher = "teacher";
    public static string PlayerType_Generic = "generic";

    /// <summary>
    /// Base URL without a trailing slash, since each request path starts with "/".
    /// </summary>
    public string endpoint;
    public string gameID;

    REST _restAPI;
    string _playerID;
    string _playerType;
    /// <summary>
    /// Set only by getPlayerData.
    /// </summary>
    bool _loggedIn;

    public string playerID {
        get {
            return _playerID;
        }
    }
    
    public string playerType {
        get {
            return _playerType;
        }
    }
    
    public bool loggedin {
        get {
            return _loggedIn;
        }
    }
    
    /// <summary>
    /// The REST component is fetched in Start, so requests made before Start runs find _restAPI
    /// null.
    /// </summary>
    void Start()
    {
        DontDestroyOnLoad(gameObject);

        _restAPI = GetComponent<REST>();
    }

    public void isPlayerLoggedIn(Utils.AnonFunction onSuccess, Utils.AnonDataReplyFunction onFail = null)
    {
        _restAPI.doGet(endpoint+"/api/players/logged-in", null, delegate(object reply) {
            JsonData jsonObj = JsonMapper.ToObject(reply as string);

            Debug.Log(jsonObj.ToJson());

            // With no EntryID, _playerID becomes null, which getPlayerData reads as logged out.
            if (Utils.doesJsonContainsKey(jsonObj, "EntryID")) {
                _playerID   = jsonObj["EntryID"].ToString();
            } else {
                _playerID   = null;
            }

            // Without player_type the previous value is kept.
            if (Utils.doesJsonContainsKey(jsonObj, "player_type")) {
                _playerType = jsonObj["player_type"].ToString();
            }

            // Runs only on a successful request; on error onFail gets the error.
            if (onSuccess != null) { onSuccess(onSuccess); }
        }, delegate(object reply) {
            Debug.LogError("isPlayerLoggedIn() ERROR: " + reply);
            if (onFail != null) { onFail(reply); }
        });
    }

    public void getPlayerData(Utils.AnonDataReplyFunction onDataLoaded)
    {
        // A failed request counts as not logged in: the caller gets the empty string, and saves
        // stay in memory rather than going to a session that was not read.
        Utils.AnonDataReplyFunction onFail = delegate(object reply) {
            _loggedIn = false;
            if (onDataLoaded != null) { onDataLoaded(string.Empty); }
        };
        // The delegate takes an AnonFunction because isPlayerLoggedIn passes its own onSuccess as
        // the argument.
        isPlayerLoggedIn(delegate(Utils.AnonFunction self) {
            // Logged-in status comes from whether the reply held an EntryID.
            _loggedIn = !string.IsNullOrEmpty(_playerID);
            Debug.Log("RaldeRaClient - is player logged in?: " + _loggedIn);
            if (_loggedIn) {
                getPlayerSession(delegate(object reply) {
                    if (reply != null) {
                        if (onDataLoaded != null) { onDataLoaded(reply); }
                    } else {

                        // Reached when the session reply held no data, so a session is created
                        // from the default new-player data.
                        Hashtable newPlayerData     = Game.instance.persistence.getNewPlayerData();
                        string newPlayerDataJSON    = JsonMapper.ToJson(newPlayerData);

                        // Holds plain JSON until encoded on the next line; the name describes its
                        // final value.
                        string newPlayerBase64   = newPlayerDataJSON;
                        if (newPlayerBase64 != null) {
                            newPlayerBase64 = Utils.Base64Encode(newPlayerBase64);
                        } else {
                            Debug.LogError("new player data, pre-base64 wasn't valid");
                        }

                        createPlayerSession(newPlayerBase64, delegate(object createreply) {
                            JsonData jsonObj = JsonMapper.ToObject(createreply as string);
                            if (Utils.doesJsonContainsKey(jsonObj, "EntryID")) {
                                _playerID   = jsonObj["EntryID"].ToString();
                            }
                            // The caller gets the unencoded JSON it sent, not the server reply.
                            if (onDataLoaded != null) { onDataLoaded(newPlayerDataJSON); }
                        }, onFail);
                    }
                }, onFail);
            } else {
                if (onDataLoaded != null) { onDataLoaded(string.Empty); }
            }
        }, onFail);
    }

    public void getPlayerSession(Utils.AnonDataReplyFunction sessionSuccess, Utils.AnonDataReplyFunction sessionFail = null)
    {
        Dictionary<string, string> getData = new Dictionary<string, string>();
        getData.Add("player_id", _playerID);
        getData.Add("player_type", _playerType);
        getData.Add("game_id", gameID);

        _restAPI.doGet(endpoint+"/api/players-game-sessions", getData, delegate(object reply) {
            // Only the first element is examined because of the break: with two sessions the first
            // wins, and an empty array yields null, which getPlayerData answers by creating a
            // session.
            System.String[] jsonArray   = reply as string[];
            string dataStr              = null;
            for (int i = 0; i < jsonArray.Length; i++) {
                Debug.Log("Reply array index: " + jsonArray[i]);
                JsonData jsonObj        = JsonMapper.ToObject(jsonArray[i]);
                if (Utils.doesJsonContainsKey(jsonObj, "EntryID")) {
                    _playerID           = jsonObj["EntryID"].ToString();
                }
                if (Utils.doesJsonContainsKey(jsonObj, "data")) {
                    dataStr = jsonObj["data"].ToString();
                    if (dataStr != null) {
                        // Decoded here, so sessionSuccess receives JSON text, or null when no
                        // element held data.
                        dataStr = Utils.Base64Decode(dataStr);
                    } else {
                        Debug.LogError("loaded player data, pre-base64 wasn't valid");
                    }
                }

                break;
            }

            if (sessionSuccess != null) { sessionSuccess(dataStr); }
        }, delegate(object reply) {
            Debug.LogError("getPlayerSession() ERROR: " + reply);
            if (sessionFail != null) { sessionFail(reply); }
        });
    }

    public void createPlayerSession(string sessionJSON, Utils.AnonDataReplyFunction createSuccess, Utils.AnonDataReplyFunction createFail = null)
    {
        // The data is sent as given, so callers must base64-encode it first, whereas
        // updatePlayerSession encodes for itself.
        Hashtable postData      = Utils.Hash("game_id", gameID, "data", sessionJSON);

        _restAPI.doPost(endpoint+"/api/players-game-sessions", postData, delegate(object reply) {
            Debug.Log(reply as string);

            JsonData jsonObj    = JsonMapper.ToObject(reply as string);
            if (Utils.doesJsonContainsKey(jsonObj, "EntryID")) {
                _playerID       = jsonObj["EntryID"].ToString();
            }

            if (createSuccess != null) { createSuccess(reply); }
        }, delegate(object reply) {
            Debug.LogError("createPlayerSession() ERROR: " + reply);
            if (createFail != null) { createFail(reply); }
        });
    }

    public void updatePlayerSession(string sessionJSON, Utils.AnonDataReplyFunction updateSuccess)
    {
        Hashtable postData      = Utils.Hash("data", Utils.Base64Encode(sessionJSON));

        // The URL uses _playerID, which by this point holds the session entry ID from
        // getPlayerSession or createPlayerSession.
        _restAPI.doPost(endpoint+"/api/players-game-sessions/"+_playerID, postData, delegate(object reply) {
        }, delegate(object reply) {
        });
    }
}
