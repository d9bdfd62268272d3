/*
 * Holds the login and data calls of a platform client on an object that persists across scenes.
 * init, login, getPlayerData and getAllResources each store their callbacks in fields and schedule
 * the matching success handler after one second; that handler logs and then calls the stored
 * callback, and getPlayerData and getAllResources pass it an empty response. silentLogin instead
 * asks the game server for a signed request and reports only through the callbacks it is given.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class OpenEdClient : MonoBehaviour
{
	public string												endpoint;										// User Session API
	/// <summary>
	/// Sent as the sid argument of the signed request in silentLogin.
	/// </summary>
	public string												clientID;
	private bool												_inited;										// bool to prevent us from calling init multiple times.

	private bool												_loggingOn = true;

	public delegate void onDataLoaded						( string response );

	private Utils.AnonFunction									_onInitSuccess;
	private Utils.AnonFunction									_onLogin;											// the function we'll call when we're logged in.
	/// <summary>
	/// Single slots shared by getPlayerData and getAllResources: a second request before the first
	/// one's delay ends replaces them, and both scheduled calls then reach the newer callbacks.
	/// </summary>
	private OpenEdClient.onDataLoaded							_onRequestSuccess;
	private OpenEdClient.onDataLoaded							_onRequestFailed;									// the function we'll call when stuff Fails. #jokes

	/// <summary>
	/// Turns true only when the delayed onInitSuccess runs, so it reads false for the first second
	/// after init.
	/// </summary>
	public bool inited { get{ return _inited; } }

	protected void Start()
	{
		// Keeps this object alive across scene loads, so the stored callbacks and the inited flag
		// survive a scene change.
		GameObject.DontDestroyOnLoad( this.gameObject );
	}

	public void init( Utils.AnonFunction onInitSuccess )
	{
		_onInitSuccess = onInitSuccess;

		Utils.callFunctionAfterTime( 1.0f, delegate(Utils.AnonFunction self){ this.onInitSuccess(); } );
	}

	private void onInitSuccess()
	{
		log( "onInitSuccess()" );
		_inited = true;

		// Each Utils.AnonFunction in this class is called with itself as its argument.
		if( _onInitSuccess != null ){ _onInitSuccess( _onInitSuccess ); }
	}

	public void login( Utils.AnonFunction onLogin )
	{
		_onLogin = onLogin;

		Utils.callFunctionAfterTime( 1.0f, delegate(Utils.AnonFunction self){ onLoginSuccess(); } );
	}

	public void silentLogin( string username, Utils.AnonFunction onLogin, Utils.AnonFunction onFail = null )
	{
		// Asks the game server for a signed request for this username. onLogin only runs when the
		// reply has no "error" key; an error reply or a failed call runs onFail instead.
		Game.instance.bqServer.openedCreateSignedRequest( username,
													  Game.instance.openEdClient.clientID,  											// sid
													  delegate(JsonData dataReply)
													  {
														  if(Utils.doesJsonContainsKey(dataReply, "error") == false)
														  {
															  string sig = dataReply["signed_request"].ToString();

															  if(onLogin != null)
															  {
																  onLogin( onLogin );
															  }
														  }
														  else
														  {
															  Debug.LogError("Silent login failed: " + dataReply["error"].ToString());
															  if(onFail != null){ onFail( onFail ); }
														  }
													  },
													  delegate(Utils.AnonFunction self){ Debug.LogError("OpenEd SignedRequest - internal server error."); if(onFail != null){ onFail( onFail ); } } );
	}

	private void onSilentLoginSuccess()
	{
		Debug.Log ("OpenEdClient - silent login success!");

		if(_onLogin != null)
		{
			_onLogin( _onLogin );
		}
	}

	private void onSilentLoginFail(string response)
	{
		Debug.LogError ("OpenEdClient - silent login FAIL!");

		Debug.LogError (response.ToString ());
	}

	private void onLoginSuccess()
	{
		log( "onLoginSuccess()" );
		
		if( _onLogin != null ){ _onLogin( _onLogin ); }
	}
	
	private void onLoginFail(string response)
	{
		log( "onLoginFail()" );

	}

	public void getPlayerData( OpenEdClient.onDataLoaded onPlayerDataLoaded, OpenEdClient.onDataLoaded onPlayerDataLoadedFailed )
	{
		_onRequestSuccess = onPlayerDataLoaded;
		_onRequestFailed = onPlayerDataLoadedFailed;

		// The success path is given string.Empty as its response, one second after the call.
		Utils.callFunctionAfterTime( 1.0f, delegate(Utils.AnonFunction self){ onRequestSuccess( string.Empty ); } );
	}


	public void getAllResources( OpenEdClient.onDataLoaded onResourcesDataLoaded, OpenEdClient.onDataLoaded onResourceDataFailed )
	{
		_onRequestSuccess = onResourcesDataLoaded;
		_onRequestFailed = onResourceDataFailed;

		Utils.callFunctionAfterTime( 1.0f, delegate(Utils.AnonFunction self){ onRequestSuccess( string.Empty ); } );
	}
	
	
	private void onRequestSuccess(string response)
	{
		log( "onResourcesDataLoaded()" );
		
		if( _onRequestSuccess != null ){ _onRequestSuccess( response ); }
	}
	
	private void onRequestFailed(string error)
	{
		log( "onResourcesDataLoadedFailed()" );
		
		if( _onRequestFailed != null ){ _onRequestFailed( error ); }
	}

	private void log(string msg)
	{
		// _loggingOn starts true and is never changed here, so every log call prints with the
		// class prefix.
		if(_loggingOn == true)
		{
			Debug.Log( "OpenEdClient - " + msg );
		}
	}
}
