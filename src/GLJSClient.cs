using System;
using System.Collections;
using LitJson;

using UnityEngine;

/// <summary>
/// Client for the learning platform. Every public entry point does nothing unless
/// Game.integrationState is TallaRex, and no callback fires in that case either.
/// </summary>
public class GLJSClient : MonoBehaviour
{
	public delegate void onDataLoaded(string response);
	
	public 	string 	endpoint;
	public 	bool 	loggingOn;

	public 	string userID 			= string.Empty;
	public 	JsonData userData;
	private bool 				_isConnected;
	public 	bool isConnected {
		get { return _isConnected; }
	}

	private bool 				_isLoggedIn;
	public 	bool isLoggedIn {
		get { return _isLoggedIn; }
	}

	private Utils.AnonFunction 			_onConnectSuccess;
	private Utils.AnonFunction 			_onConnectFail;
	private Utils.AnonFunction 			_onLoginSuccess;
	private Utils.AnonFunction 			_onLoginFail;
	
	// data loaded callbacks
	private onDataLoaded 		_onInfoLoaded;
	
	private Utils.AnonFunction 			_onSaveSuccess;
	private Utils.AnonFunction 			_onSaveFail;
	
	private onDataLoaded 		_onGetGameDataSuccess;
	private Utils.AnonFunction 			_onGetGameDataFail;

	protected void Start()
	{
		// Kept across scene loads so delayed callbacks and state survive Application.LoadLevel.
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// connect function simulates a connection to the host.
	/// It calls onConnectSuccess after one second.
	/// </summary>
	public void connect(Utils.AnonFunction onConnectSuccess, 
					Utils.AnonFunction onConnectFail = null) {
		
		// Early return if we are not using tallarex as our the integration state
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		// Save pass functions
		_onConnectSuccess 	= onConnectSuccess;
		// The fail callback is stored but the simulated connect always succeeds, so it is never
		// invoked from here.
		_onConnectFail		= onConnectFail;
		
		// Success is reported one second later, never during this call, so callers must not expect
		// isConnected to be true right after connect returns.
		Utils.callFunctionAfterTime(1, delegate(Utils.AnonFunction self) {
			this.onConnectSuccess(null);
		});
	}
	
	/// <summary>
	/// Success callback function for the glassbridge connect function
	/// </summary>
	/// <param name="response">HTML encoded JSON string to parse</param>
	public void onConnectSuccess(string response) {
		
		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		
		// Set before the callback so the callback already sees isConnected as true.
		_isConnected = true;
		
		log("onConnectSuccess");
		if(response != null) {
			log(response);
		}
		
		if(_onConnectSuccess != null) {
			_onConnectSuccess(_onConnectSuccess);
		}
	}
	
	/// <summary>
	/// Failure callback function for the glassbridge connect function
	/// </summary>
	/// <param name="error">String or JSON
	/// string to parse
	/// </param>
	public void onConnectFail(object error) {
		
		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		log("onConnectFail");
	}
	
	/// <summary>
	/// login function simulates a user login.
	/// It calls onLoginSuccess after one second.
	/// </summary>
	public void login(string username, string password, 
					Utils.AnonFunction onLoginSuccess, 
					Utils.AnonFunction onLoginFail = null) {
		
		// Early return if we are not using tallarex as our the integration state
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		// A second login before the first one-second delay ends replaces these, and both delayed
		// calls then invoke the newest callbacks.
		_onLoginSuccess = onLoginSuccess;
		_onLoginFail 	= onLoginFail;
	
		// mimic success
		Utils.callFunctionAfterTime(1, delegate(Utils.AnonFunction self) {
			this.onLoginSuccess(null);
		});
	}
	
	/// <summary>
	/// Success callback function for the glassbridge login function
	/// </summary>
	/// <param name="response">JSON
	/// string to parse
	/// </param>
	private void onLoginSuccess(string response) {
		
		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		
		// Set before the callback so the callback already sees isLoggedIn as true.
		_isLoggedIn = true;
		
		log("onLoginSuccess");
		if(_onLoginSuccess != null) {
			_onLoginSuccess(_onLoginSuccess);
		}
	}
	
	/// <summary>
	/// Failure callback function for the glassbridge login function
	/// </summary>
	/// <param name="error">JSON
	/// string to parse
	/// </param>
	public void onLoginFail(object error) {
		
		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		log("onLoginFail");
		
		if(_onLoginFail != null) {
			_onLoginFail(_onLoginFail);
		}
	}
	
	// Api calls
	// Requires authentication
	
	/// <summary>
	/// getUserInfo function passes fake user info to the callback
	/// </summary>
	public void getUserInfo(onDataLoaded onDataLoaded) {
		
		// Early return if we are not using tallarex as our the integration state
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		// Calls back before returning, unlike connect and login. The fake user data goes through
		// onGetUserInfoSuccess, as the platform's reply would.
		_onInfoLoaded = onDataLoaded;
		onGetUserInfoSuccess(FakeGLResponse.getFakeUserData());
	}
	
	/// <summary>
	/// Success callback function for the glassbridge getUserInfo function
	/// </summary>
	/// <param name="response">JSON
	/// string to parse
	/// </param>
	private void onGetUserInfoSuccess(string response) {
		
		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		log("onGetUserInfoSuccess");
		
		// Throws on malformed JSON, and the indexing below throws if "id" is absent.
		userData = JsonMapper.ToObject(response);
		
		userID = userData["id"].ToString();
		
		log(response);

		// Log login event
		logEvent("logged_in", Utils.Hash(new object[] {
			"user_id", userData["id"].ToString()
		}));
		
		// If we have a callback, call that
		if(_onInfoLoaded != null) {
			_onInfoLoaded(response);
		}
	}
	
	/// <summary>
	/// Failure callback function for the glassbridge getUserInfo function
	/// </summary>
	/// <param name="error">JSON
	/// string to parse
	/// </param>
	private void onGetUserInfoFail(object error) {
		log("onGetUserInfoFail");
	}
	
	/// <summary>
	/// getGameData function passes fake saved game data to the success callback
	/// </summary>
	public void getGameData(onDataLoaded onGetGameDataSuccess, 
							Utils.AnonFunction onGetGameDataFail = null) {

		// Early return if we are not using tallarex as our the integration state
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
	
		// Calls back before returning; the fail callback is never used on this path.
		onGetGameDataSuccess(FakeGLResponse.getFakeServerBlob());
	}

	
	
	/// <summary>
	/// Success callback function for the glassbridge getGameData function
	/// </summary>
	/// <param name="response">JSON
	/// string to parse
	/// </param>
	private void onGetGameDataSuccess(string response) {
		if(_onGetGameDataSuccess != null) {
			_onGetGameDataSuccess(response);
		}
	}
	
	/// <summary>
	/// Failure callback function for the glassbridge getGameData function
	/// </summary>
	/// <param name="error">JSON
	/// string to parse
	/// </param>
	private void onGetGameDataFail(object error) {
		if(_onGetGameDataFail != null) {
			_onGetGameDataFail(_onGetGameDataFail);
		}
	}
	
	/// <summary>
	/// saveGameData does not save anything yet
	/// </summary>
	public void saveGameData(string dataBlob,
					Utils.AnonFunction onSaveSuccess = null, 
					Utils.AnonFunction onSaveFail = null) {
		
		// Early return if we are not using tallarex as our the integration state
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
	}	
	/// <summary>
	/// Success callback function for the glassbridge saveGameData function
	/// </summary>
	/// <param name="response">JSON
	/// string to parse
	/// </param>
	private void onSaveGameDataSuccess(string response) {
		log("onSaveGameDataSuccess");
		if(_onSaveSuccess != null) {
			_onSaveSuccess(_onSaveSuccess);
		}
	}
	
	/// <summary>
	/// Failure callback function for the glassbridge saveGameData function
	/// </summary>
	/// <param name="error">JSON
	/// string to parse
	/// </param>
	private void onSaveGameDataFail(object error) {
		log("onSaveGameDataFail");
		if(_onSaveFail != null) {
			_onSaveFail(_onSaveFail);
		}
	}
	
	/// <summary>
	/// log function calls debug log. Attempt to make it easy to log everything
	/// </summary>
	private void log(string logMessage) {
		// Uses this component's own flag and then Debug.Log, which also checks Game.loggingOn;
		// both must be true for output.
		if(loggingOn) {
			Debug.Log("GLJSClient - " + logMessage);
		}
	}
	
	/// <summary>
	/// logEvent calls startSession(), then saveTelemEvent and
	/// then endSessionAndFlush().
	/// </summary>
	public void logEvent(string eventName, Hashtable eventData) {
		
		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		// Order matters: the event is written between session start and flush.
		startSession();
		
		saveTelemEvent(eventName, eventData);
		endSessionAndFlush();
	}
	
	/// <summary>
	/// startSession does not start a session yet
	/// </summary>
	public void startSession() {
		
		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
	}
	
	// response callbacks
	private void onStartSessionSuccess(string response) {
		log("onStartSessionSuccess");
		log(response);
	}
	
	// error callbacks
	private void onStartSessionFail(string error) {
		log("onStartSessionFail");
		log(error);
	}
	
	/// <summary>
	/// saveTelemEvent takes a Hashtable of data and serializes it into a json string
	/// and logs it.
	/// </summary>
	public void saveTelemEvent(string eventName, Hashtable eventData) {
		
		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
		
		
		if(loggingOn) {
			Debug.Log("Event Name: " + eventName);
		}
	
		// Serialize event info
		string json = JsonMapper.ToJson(eventData);

		if(loggingOn) {
			Debug.Log(json);
		}
	}
	
	private void onSaveTelemEventSuccess(string response) {
		log("saveTelemEventSuccess");
		log(response);
	}
	
	private void onSaveTelemEventFail(string error) {
		log("saveTelemEventFail");
		log(error);
	}
	
	/// <summary>
	/// endSessionAndFlush does not flush anything yet
	/// </summary>
	public void endSessionAndFlush() {
		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
	}
	
	// response callbacks
	private void onEndSessionAndFlushSuccess(string response) {
		log("onEndSessionAndFlushSuccess");
		log(response);
	}
	
	// error callbacks
	private void onEndSessionAndFlushFail(string error) {
		log("onEndSessionAndFlushFail");
		log(error);
	}
	
	public void saveAchievement(string item, string group, string subGroup) {

		// Keep the function from getting called due to Application.ExternalCall, when the GLJS client is running as a standalone
		if(Game.instance.integrationState != Game.IntegrationState.TallaRex)
			return;
	}

	private void onSaveAchievementSuccess(string response) {
		log("onSaveAchievementSuccess");
		log(response);
	}
	
	// error callbacks
	private void onSaveAchievementFail(string error) {
		log("onSaveAchievementFail");
		log(error);
	}
}
