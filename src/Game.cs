using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Game : MonoBehaviour
{	
	/// <summary>
	/// MaxStarRating caps the stars per level; MaxTutorialLevel is the tutorial level limit.
	/// </summary>
	public class Constants
	{
		public const int MaxStarRating = 3;
		public const int MaxTutorialLevel = 2;
	}
	
	public class Cheats
	{
		// Always Set this to False before checkin!!
		public const bool autoCompleteLevels = false;
	}
	
	// Layers
	public enum GameLayers {
		UI			= 10,
		/// <summary>
		/// Particles sit on the layer just below UI, so PARTICLES is 9 while UI is 10.
		/// </summary>
		PARTICLES	= UI - 1
	}
	
	public enum IntegrationState {
		None,
		TallaRex,
		OpenEd,
		RaldeRa,
	}
	
	// Game State
	public enum GameState {
		None,
		Load,
		MainMenu,
		TrophyMenu,
		Game,
	}
	
	// Game Back Button Listener Priorities
	public enum BackButtonPriority {
		/// <summary>
		/// Higher values take precedence; removal lowers the current priority by exactly one step,
		/// so values must stay consecutive.
		/// </summary>
		Normal		= 0,
		High		= 1,
	}
	
	public bool loggingOn = true;
	
	private static Game _instance;
	
	public 	 int 	baseCanvasWidth;
	public 	 int 	baseCanvasHeight;
	
	public 	 bool	screenshotMode = false;
	
	private string _levelLoaded;
	
	public 	 IntegrationState	integrationState;
	
	// References to major parts
	public UnityEngine.GameObject		eventSystem;
	public UIManager					uiManager;
	public AssetManager					assetManager;
	public QuestManager					questManager;
	public Persistence					persistence;
	public SoundManager					soundManager;
	public Wuzzit						wuzzit;
	public ParticleFactory				particleFactory;
	public GLJSClient					glJSClient;
	public OpenEdClient					openEdClient;
	public NORNEMEXReporter					nornemexReporter;
	public RoomLoader					roomLoader;
	public ServerConfig					serverConfig;
	public BQInput						bqInput;
	public RaldeRaClient				bpClient;
	public VelneNix					analytics;
	public BQServer						bqServer;
	public SKUProfile					skuProfile;

	// Current stage and level
	public string 						currentStageID;
	public string 						currentLevelID;
		
	// Game State vars
	private Dictionary<GameState, Controller>	_controllers;
	private GameState 							_gameState;
	private Hashtable 							_stateInitProps;
	
	// Back button listener vars
	private Dictionary <BackButtonPriority, List<Utils.AnonFunction>> _backButtonListeners;
	private BackButtonPriority 				 _currBackBtnPri;
	public bool backButtonLocked = false;
	
	
#region Accessor/Whole State Methods

	public static Game instance {
		get {
			// Lazy lookup by object name. It throws if no GameObject named "Game" exists or it
			// lacks a Game component.
			if(_instance == null) {
				GameObject gameGo = GameObject.Find("Game");
				DontDestroyOnLoad(gameGo);
				_instance = gameGo.GetComponent<Game>();
			}
			return _instance;
		}
	}


	
	void Start()
	{	
		// Init backbutton values
		backButtonLocked = false;
		// Created in Start, so addBackButtonListener called before Start throws.
		_backButtonListeners = new Dictionary<BackButtonPriority, List<Utils.AnonFunction>>();
		
		// Set up references to major parts
		eventSystem = GameObject.Find("EventSystem");
		// The event system must outlive scene loads because UI input passes through it.
		DontDestroyOnLoad(eventSystem);
		
		GameObject uiManagerGo = GameObject.Find("UIManager");
		// Create eventSystem before uiManager because it depends on it for passing off inputs
		uiManager = uiManagerGo.GetComponent<UIManager>();
		uiManager.initialize();
		
		// Persistent components
		assetManager 	    = GetComponent<AssetManager>();
		persistence  	    = GetComponent<Persistence>();
		wuzzit 			    = GetComponent<Wuzzit>();
		particleFactory     = GetComponent<ParticleFactory>();
		serverConfig        = GetComponent<ServerConfig>();
		bqInput             = GetComponent<BQInput> ();
		skuProfile          = GetComponent<SKUProfile> ();
		
		// Server components
		glJSClient 			= GameObject.Find("GLJSClient").GetComponent<GLJSClient>();
		openEdClient		= GameObject.Find("OpenEdClient").GetComponent<OpenEdClient>();
		bpClient			= GameObject.Find("RaldeRaClient").GetComponent<RaldeRaClient>();
		bqServer			= GameObject.Find("BQServer").GetComponent<BQServer>();
		
		// initialize input
		bqInput.initialize();
		
		// Create persistent classes that Unity doesn't need to know about	
		nornemexReporter		= new NORNEMEXReporter();
		nornemexReporter.initialize();
		soundManager		= new SoundManager();
		roomLoader			= new RoomLoader();
		
		// Analytics
		analytics			= new VelneNix();
		analytics.googleAnalytics = GameObject.Find("GAv3").GetComponent<GoogleAnalyticsV3>();
		analytics.init();
		
		// Create controllers		

		
		_controllers 					= new Dictionary<GameState, Controller>();
		// Every state but None has a controller; indexing None here would throw in Update.
		_controllers[GameState.Load] 	= new LoadController();
		_controllers[GameState.MainMenu] 	= new MainMenuController();
		_controllers[GameState.TrophyMenu] 	= new TrophyMenuController();
		_controllers[GameState.Game] 	= new GameController();
		
		// Start things off by changing state to load
		changeState(GameState.Load);
	}
	
	void Update()
	{

		
		if(soundManager != null) {
			soundManager.update(Time.deltaTime);
		}
		// Indexing throws if _gameState has no entry, before the null check is reached.
		if(_controllers[_gameState] != null) {
			_controllers[_gameState].update(Time.deltaTime);	
		}
		
		// Back button / escape button check
		if(checkForDeviceBackButton && _backButtonListeners != null  
			&& !backButtonLocked
			&& Input.GetKeyUp(KeyCode.Escape)) 
		{
			
			// If we have listeners for the current priority
			if(_backButtonListeners.ContainsKey(_currBackBtnPri)) {
			
				// Only the highest current priority is served; listeners at lower priorities get
				// nothing while it is set.
				List<Utils.AnonFunction> listenersToCall = _backButtonListeners[_currBackBtnPri];
				
				// call last added function for it's priority
				if(listenersToCall.Count > 0) {
					// Only the most recently added listener at that priority runs, so nested
					// screens unwind last-in first-out.
					Utils.AnonFunction lastFunc = listenersToCall[listenersToCall.Count - 1];
					lastFunc(lastFunc);
				}
			}
		}
		
		if(screenshotMode && Input.GetKeyUp(KeyCode.S)) {
			Utils.takeScreenShot();	
		}
	}
	
	private bool checkForDeviceBackButton {
		get {
			return true;
		}
	}
	
	/// <summary>
	/// OnLevelWasLoaded is the perfect spot to create all the UI and game objects need
	/// for the current game state. This way everything is created and ready to go.
	/// </summary>
	/// <param name="level">
	/// A <see cref="System.Int32"/>
	/// </param>
	void OnLevelWasLoaded(int level)
	{
		// If we load a level and nothing shows on the screen, check the UIManager to
		// make sure that the world camera on the corrent canvas has been set
		uiManager.GetComponent<Canvas>().worldCamera = GameObject.Find("Main Camera").GetComponent<Camera>();

		// initialize the current controller based on the game state the level is loading
		if(_controllers[_gameState] != null) {
			// Props passed to changeState reach the new controller here, either after a real scene
			// load or through the direct call with -1.
			_controllers[_gameState].initialization(this, _stateInitProps);
		}
	}
	
	
#endregion

#region Back Button Listener Methods
		
	public void addBackButtonListener(Utils.AnonFunction listener, 
										BackButtonPriority priority = BackButtonPriority.Normal)
	{
		// add a new listener in for this priority, create a list if none exists
		if(!_backButtonListeners.ContainsKey(priority)) {
			_backButtonListeners.Add(priority, new List<Utils.AnonFunction>());
		}
		
		// add the listener if it doesn't already exist at this priority
		if(!_backButtonListeners[priority].Contains(listener)) {
			_backButtonListeners[priority].Add(listener);
		}
		
		// Raises the active priority only; adding a Normal listener never lowers it.
		if(priority > _currBackBtnPri) {
			_currBackBtnPri = priority;
		}
	}
	
	/// <summary>
	/// removeBackButtonListener removes a liste from all 
	/// priorities
	/// </summary>
	/// <param name="listener">
	/// A <see cref="Utils.AnonFunction"/>
	/// </param>
	public void removeBackButtonListener(Utils.AnonFunction listener)
	{
		// search for the listener
		BackButtonPriority foundPriority = BackButtonPriority.Normal;
		int foundIndex = -1;
		// Stops at the first match, so a listener is removed from one priority only even if it was
		// added to several.
		foreach(KeyValuePair<BackButtonPriority, List<Utils.AnonFunction>> entry in _backButtonListeners) {
			
			for(int i = 0; i < entry.Value.Count; i++) {
				if(entry.Value[i] == listener ) {
					foundPriority = entry.Key;
					foundIndex = i;	
					break;
				}
			}
			
			// early out if we found the listener
			if(foundIndex != -1) {
				break;
			}
		}
		
		if(foundIndex != -1) {
			_backButtonListeners[foundPriority].RemoveAt(foundIndex);
			
			// Steps down one level only when the emptied list is at the current priority.
			if(foundPriority == _currBackBtnPri && _backButtonListeners[foundPriority].Count == 0) {
				
				// set priority back one level if the listed list is empty
				if(_currBackBtnPri != BackButtonPriority.Normal) {
					// Drops one level even if the lower priority also has no listeners, in which
					// case the back button does nothing.
					_currBackBtnPri = (BackButtonPriority )((int)_currBackBtnPri - 1);
				}
			}
		}
	}
	
	public void setBackButtonPriority(BackButtonPriority priority)
	{
		// Overrides the automatic tracking; the next add or remove may change it again.
		_currBackBtnPri = priority;
	}
	
#endregion

	/// <summary>
	/// The old controller is always shut down first, even when the new state equals the old one.
	/// </summary>
	public void changeState(GameState state, Hashtable stateInitProps = null)
	{
		// if there is a valid current state, shut it down
		if(_gameState != GameState.None && _controllers[_gameState] != null) {
			_controllers[_gameState].shutdown();
		}
		
		_gameState 		= state;
		_stateInitProps = stateInitProps;
		switch(state) {
			case GameState.MainMenu:
				// Reloads the scene only when a different one is loaded; otherwise the controller
				// is initialized at once, since OnLevelWasLoaded would never fire.
				if(_levelLoaded != "mainmenu") {
					_levelLoaded = "mainmenu";
					Application.LoadLevel("mainmenu");
				}
				else {
					OnLevelWasLoaded(-1);
				}
				break;
			// Load and TrophyMenu use whatever scene is loaded now and initialize at once.
			case GameState.Load:
				OnLevelWasLoaded(-1);
				break;
			case GameState.TrophyMenu:
				OnLevelWasLoaded(-1);
				break;
			case GameState.Game:
				if(_levelLoaded != "game") {
					_levelLoaded = "game";
					// The new controller starts in OnLevelWasLoaded after Unity finishes loading
					// the scene, not in this call.
					Application.LoadLevel("game");
				}
				else {
					OnLevelWasLoaded(-1);
				}
				break;
		}
	}

	public void quit()
	{
		Application.Quit();
	}
	
}
