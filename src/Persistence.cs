/*
 * Keeps the player's saved data as one LitJson document in memory and loads or writes it through
 * the backend chosen by saveOption: local PlayerPrefs, the GL client or the BP client.
 * syncFromServer fills the document and falls back to default player data when there is none.
 * syncGameStateFromPersistence then pushes that data into level data, quests and sound volumes.
 * saveDataToServer merges a Hashtable into one top-level key and writes the whole document back
 * each time, while the getters read subtrees as JsonData or Hashtable.
 */
using System.Collections;
using LitJson;
using UnityEngine;

public class Persistence : MonoBehaviour
{
	public enum SaveOption
	{
		Server_Local = 0,
		Server_Parse,
		Server_GL,
		Server_BP
	}

	public delegate void					OnSyncDone						();

	private const string					relativeSaveURL					= "Persistence/";
	private const bool						logPlayerDataJson				= false;
	private const bool						flushPlayerData					= false;
	
	private JsonData						_persistence					= null;			// the main db object
	public JsonData							root { get{ return _persistence; } }			// public access to db object

	public SaveOption						saveOption;

	public bool								readGearDataBackwards;

	public bool 							hasPersistence					{ get { return _persistence != null; } }

	/// <summary>
	/// Every default value is a string, matching copyData, which stores all leaves as strings;
	/// syncGameStateFromPersistence parses musicOn and soundOn back with bool.Parse.
	/// </summary>
	public Hashtable 						getNewPlayerData()
											{
												return Utils.Hash("player_data", Utils.Hash("soundOn", "true", "musicOn", "true", "needsFTUE", "true"));
											}
	
	public void 							syncFromServer( OnSyncDone onDone )
											{
												switch(saveOption)
												{
													case SaveOption.Server_Local:
														// The local load is synchronous, so onDone runs
														// before syncFromServer returns; the GL and BP
														// branches call it later from their callbacks.
														doLocalPrefLoad();	
														if(onDone != null){ onDone(); }
														break;
														
													case SaveOption.Server_GL:
														// GL chain: user info, then game data, then
														// handleDataFromServer; for a reply without
														// player_data the defaults are sent back to GL
														// before onDone runs.
														Game.instance.glJSClient.getUserInfo(delegate(string response)
														{
															// once we KNOW we have an account, let's try to read in the game data if we can
															Game.instance.glJSClient.getGameData( delegate(string gameDataResponse)
															{ 
																// awesome, we actually got game data back
																handleDataFromServer( gameDataResponse,
																                      
																                      delegate(Utils.AnonFunction self){ 
																															// this is a new game data response;
																															Game.instance.glJSClient.saveGameData( _persistence.ToJson(), 
																																								   delegate(Utils.AnonFunction selftwo){ Debug.Log("Persistence - GL saveGameData success!"); }, 
																																								   delegate(Utils.AnonFunction selftwo){ Debug.Log("Persistence - GL saveGameData failed!"); } );
																														},
																	
																					  		delegate(Utils.AnonFunction self){
																															// all is well!
																															if(onDone != null){ onDone(); }
																					  									}	);
															}, null);
														});					
	                 									break;

	                case SaveOption.Server_BP:
	                    Game.instance.bpClient.getPlayerData(delegate(object response)
	                    {
	                    	string sResponse = response as string;

	                    	// An empty response means a player not logged in (or a failed request),
	                    	// who gets default data without a parse.
	                    	if(sResponse != string.Empty)
	                    	{
	                        	handleDataFromServer( sResponse, 
	                        	                      delegate(Utils.AnonFunction self){ },
	                            	                  delegate(Utils.AnonFunction self){ if(onDone != null){ onDone(); } } );
	                    	}
	                    	else
	                    	{
	                    		// Converts the Hashtable to JsonData by serialising it to JSON
	                    		// text and parsing that back with JsonMapper.
	                    		_persistence = JsonMapper.ToObject(JsonMapper.ToJson( getNewPlayerData() ) );
	                    		if(onDone != null){ onDone(); }
	                    	}
							});
	                    break;

		}//switch
	}

	private void handleDataFromServer(string response, Utils.AnonFunction newDataHandler, Utils.AnonFunction onDone )
	{
		// Replaces the whole in-memory document with the parsed response.
		_persistence = JsonMapper.ToObject( response );

		// if we don't have player data, then we need to ask for new data on the server, and repopulate _persistence.
		if(Utils.doesJsonContainsKey( _persistence, "player_data" ) == false)
		{
			// A reply without player_data is discarded entirely, other keys included, and replaced
			// by defaults; newDataHandler runs only in this case, and before onDone.
			_persistence = JsonMapper.ToObject( JsonMapper.ToJson( getNewPlayerData() ) );
			if(newDataHandler != null){ newDataHandler( newDataHandler ); }
		}
		
		// all is well!
		if(onDone != null){ onDone( onDone ); }
	}
	
	public void 							saveDataToServer( string dataKey, Hashtable data )
											{ 
												// The key is created empty when missing, so copyData
												// has a node to write into.
												if(Utils.doesJsonContainsKey(_persistence, dataKey) == false)
												{
													// make new entry
													_persistence[ dataKey ] = new JsonData();	
												}
											
												// Merges into the existing entry: sibling keys
												// absent from data survive, but a nested Hashtable
												// replaces its whole subtree.
												copyData(dataKey, data, _persistence);
							
												switch(saveOption)
												{
													case SaveOption.Server_Local:
													// Local saves write the whole document to
													// PlayerPrefs and call Save to flush it to disk.
													doLocalPrefsSave( _persistence.ToJson() );
													break;
													
													case SaveOption.Server_GL:						
													// GL receives the full document text on every save,
													// not just the changed key.
													Game.instance.glJSClient.saveGameData( _persistence.ToJson(), 
													                                       	delegate(Utils.AnonFunction self){ Debug.Log("Persistence - GL saveGameData success!"); }, 
													                                        delegate(Utils.AnonFunction self){ Debug.Log("Persistence - GL saveGameData failed!"); } );
													break;

												case SaveOption.Server_BP:
													// When the player is not logged in, the change stays
													// only in the in-memory document.
													if(Game.instance.bpClient.loggedin == true)
													{
														Game.instance.bpClient.updatePlayerSession( _persistence.ToJson(), delegate(object reply){ Debug.Log("Persistence - BP saveGameData success!"); } );
													}
													else
													{
														Debug.Log("Persistence - BP saveGameData success! BUT...the player wasn't logged in. A GHOST!");
													}
													break;

												}//switch
											}

	public void 							deleteDataFromServer(string dataKey)
											{
												// The Local, GL and BP options write the clear out;
												// Server_Parse has no client, so the call does nothing.
												switch(saveOption)
												{
												case SaveOption.Server_Local:
													if(Utils.doesJsonContainsKey(_persistence, dataKey) == true)
													{
														// Clear empties the subtree but leaves the key
														// present, so a later getData returns an empty node
														// rather than null.
														_persistence[dataKey].Clear();
													}
													doLocalPrefsSave( _persistence.ToJson() );
													break;
												case SaveOption.Server_GL:													
													if(Utils.doesJsonContainsKey(_persistence, dataKey) == true)
													{
														_persistence[dataKey].Clear();
													}
													Game.instance.glJSClient.saveGameData( _persistence.ToJson(), 
													                                       delegate(Utils.AnonFunction self){ Debug.Log("Persistence - GL saveGameData success!"); }, 
													                                       delegate(Utils.AnonFunction self){ Debug.Log("Persistence - GL saveGameData failed!"); } );
													break;
												case SaveOption.Server_BP:
													// BP clears the key locally through deleteData even
													// when logged out; the upload happens only when
													// logged in.
													deleteData(dataKey);
													if(Game.instance.bpClient.loggedin == true)
													{
														Game.instance.bpClient.updatePlayerSession( _persistence.ToJson(), delegate(object reply){ Debug.Log("Persistence - BP saveGameData success!"); } );
													}
													break;
												}
											}
	
	public void 							deleteData(string dataKey)
											{
												if(Utils.doesJsonContainsKey(_persistence, dataKey) == true)
												{
													_persistence[dataKey].Clear();
												}
											}
	
	public JsonData 						getData(string dataKey = "")
											{
												// An empty key returns the root document; a missing
												// key returns null.
												if(dataKey == string.Empty)
												{
													return _persistence;
												}
												
												if(Utils.doesJsonContainsKey(_persistence, dataKey) == true)
												{								
													return _persistence[ dataKey ];
												}
												
												return null;
											}

	public System.Collections.Hashtable 	getDataAsHashtable( string dataKey="" )
											{
												JsonData corrected = null;

												// if we don't pass a string or we want the root node (player_data, level_data, etc.) we should just return the root (a.k.a. _persistence)
												if(dataKey == string.Empty)
												{
													corrected = _persistence;
												}

												// otherwise, let's find the correct SUB TREE and pass that to getDataAsHashtable( JsonData dataToConvert )
												if(Utils.doesJsonContainsKey(_persistence, dataKey) == true)
												{								
													corrected = _persistence[ dataKey ];
												}

												// For a missing key corrected stays null, and the
												// overload turns that into a null result.
												return getDataAsHashtable( corrected );
											}
		
	public System.Collections.Hashtable 	getDataAsHashtable( JsonData dataToConvert )
											{
												if(dataToConvert == null)
												{
													return null;
												}

								 				bool success = false;											    
								 				// Converts by going through JSON text into the JSON
								 				// decoder; the as cast gives null whenever the
								 				// decoded value is not a Hashtable, and a failed
								 				// decode also returns null.
								 				System.Collections.Hashtable converted = JSON.JsonDecode( dataToConvert.ToJson(), ref success) as System.Collections.Hashtable;
												
												if(success == false)
												{																	
													return null;
												}

												return converted;
											}
	
	// after getting data!
	public void 							syncGameStateFromPersistence()
											{
												// level data sync!
												JsonData levelData = getData( "level_data" );
												if(levelData == null)// the player doesn't have ANY level data.
												{
													// put in a new player data dude, level 0, no attempts, but unlocked
													Hashtable stageDataUpdate = Utils.Hash("unlockedLevel", "1", 
						                                       							   "0", Utils.Hash("score", "0","stars", "0", "moves", "0"));
													// Goes through saveDataToServer, so the seeded level
													// data is written to the active backend right away.
													saveDataToServer( "level_data", Utils.Hash( "stage_1", stageDataUpdate ) );
												}

												// quest data sync
												JsonData playerData = getData( "player_data" );
												JsonData questData = null;
												// Without a quests key, questManager.sync receives
												// null.
												if ( Utils.doesJsonContainsKey(playerData, "quests")){
													questData = playerData[ "quests" ];
												}
												Game.instance.questManager.sync( questData );

												if(saveOption == SaveOption.Server_GL)
												{
													Game.instance.nornemexReporter.readInReports();
												}
												
												// Relies on player_data existing, which every
												// default path creates. bool.Parse accepts true in
												// any letter case, so both the default strings and
												// copyData's True text work; musicOn false gives a
												// music volume of 0, and any other text throws
												// FormatException.
												bool musicMuted = !bool.Parse( playerData["musicOn"].ToString() );
												bool soundMuted = !bool.Parse( playerData["soundOn"].ToString() );									

												Game.instance.soundManager.musicVolume = musicMuted ? 0.0f : 1.0f;
												Game.instance.soundManager.soundVolume = soundMuted ? 0.0f : 1.0f;
												Game.instance.soundManager.liveUpdateSoundVolumes();
											}
	
	public string							convertLevelIDForPersistence(string levelID)
											{
												// Shifts a zero-based ID by one: 0 becomes 1 and 4
												// becomes 5; non-numeric text throws
												// FormatException.
												return (int.Parse(levelID) + 1).ToString();
											}
	
	// the recursive copy that works for our dict!
	private void copyData(string key, Hashtable data, JsonData root)
	{
		// Example: saving key level_data with stage_1 mapped to a Hashtable makes
		// level_data.stage_1 a new node, then recurses with stage_1 as the key and level_data's
		// node as the root, so each level of nesting becomes its own JsonData.
		JsonData leaf = root[ key ];
		
		foreach(DictionaryEntry entry in data)
		{		
			if(entry.Value is Hashtable)
			{	
				// we have a nested hash, so we need to handle it correctly, but closer to the leaf of the key.
				leaf[ entry.Key.ToString() ] = new JsonData();
				copyData( entry.Key.ToString(), entry.Value as Hashtable, leaf );
			}
			else
			{
				// Leaf values are stored as their ToString text, so the int 3 becomes the string 3
				// and true becomes True; a null value throws NullReferenceException.
				leaf[ entry.Key.ToString() ] = entry.Value.ToString();		
			}
		}

		root[ key ] = leaf;		
	}
	
	private void 							doLocalPrefLoad()
											{
												// PlayerPrefs holds the whole document as one JSON
												// string under the persistence key.
												if(PlayerPrefs.HasKey( "persistence" ) == true)
												{
													Debug.Log("Persistence:doLocalPrefLoad() - Subsequent load, read from disk");

													_persistence = JsonMapper.ToObject( PlayerPrefs.GetString( "persistence" ) );
													return;
												}
												
												Debug.Log("Persistence:doLocalPrefLoad() - First time load, create data, then save.");
										
												// The same defaults as getNewPlayerData, stored in
												// PlayerPrefs at once so that the next load takes
												// the branch that reads from disk.
												_persistence = JsonMapper.ToObject(JsonMapper.ToJson( Utils.Hash("player_data", Utils.Hash("soundOn", "true", "musicOn", "true", "needsFTUE", "true")) ) );

												PlayerPrefs.SetString( "persistence", _persistence.ToJson() );
											}
	
	private void							doLocalPrefsSave(string jsonStr)
											{
												PlayerPrefs.SetString( "persistence", jsonStr );
												PlayerPrefs.Save ();
											}
}
