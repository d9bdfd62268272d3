/*
 * Runs the main menu screen: it starts the looping theme music, asks the UI manager to show the
 * main menu, and then reacts to callbacks from the menus and popups it opens. A shade and
 * grayscale go over the main menu whenever a stage select menu or popup sits above it, and are
 * undone when that layer hides. The controller clears the UI manager's menu references as each
 * menu reports itself hidden. A level choice sets a flag that changes how shutdown tears down the
 * menu and the music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuController : Controller
{
	/// <summary>
	/// Set only when initProps carries anim_transition; unlike the other flags it is not reset in
	/// initialization, so a missing key keeps the value from an earlier call on this instance.
	/// </summary>
	private bool												_needsAnimTransition;
	public bool													needsAnimTransition { get { return _needsAnimTransition; } }

	private bool												_autobackToLevelSelect;
	public bool													autobackToLevelSelect { get { return _autobackToLevelSelect; } }

	/// <summary>
	/// Shade over the main menu, shared by backFromGame, onPlayButtonPressed and onPopUpShow;
	/// onStageSelectGoingToHide and onPopUpHidden destroy it, so each show must come before its
	/// matching hide or the destroy reads null.
	/// </summary>
	private UIComponent											_mainmenuShade;
	private UIComponent											_stageselectShade;
	private UIComponent											_levelselectShade;

	/// <summary>
	/// True once a stage and level were chosen; shutdown reads it to pick the fade-out and the
	/// immediate teardown.
	/// </summary>
	private bool												_goingToPuzzle;
	private GameObject											_themeSong;				// reference to our theme song, play this thing the whole time we're in the main menu (fade out when we hide).

	public MainMenuController() : base("mainmenu_controller"){}

	public override void initialization(Game game, Hashtable initProps=null)
	{
		base.initialization(game);

		// The (bool) cast throws InvalidCastException if the key holds a value that is not a bool.
		if(initProps != null && initProps[ "anim_transition" ] != null) { _needsAnimTransition = (bool)initProps[ "anim_transition" ]; }

		_autobackToLevelSelect = false;
		if(initProps != null && initProps[ "back_to_levelselect" ] != null) { _autobackToLevelSelect = (bool)initProps[ "back_to_levelselect" ]; }

		_goingToPuzzle = false;

		// When shutdown takes the non-puzzle path the song is not faded or cleared, so a second
		// initialization on this instance keeps that loop instead of starting another.
		if(_themeSong == null)		// if no theme song, then let's play it.
		{
			_themeSong = Game.instance.soundManager.playSound("Sounds/goomy_theme.mp3", SoundManager.PlayType.Loop, SoundManager.SoundType.Music, "theme_song", null);
		}

		Game.instance.uiManager.showMainMenu( this );
	}

	public override void shutdown()
	{
		base.shutdown();
		
		if(_goingToPuzzle == true)
		{
			// Fades the music over 0.6 seconds; the callback then kills the sound and nulls
			// _themeSong, so a later initialization starts the song fresh.
			Game.instance.soundManager.fadeSound(_themeSong, SoundManager.SoundType.Music, SoundManager.FadeType.Out, 0.6f, delegate(GameObject soundObj){ Game.instance.soundManager.killSound(_themeSong); _themeSong = null; });

			Game.instance.uiManager.mainmenu.destroyImmediate();
		}
		else
		{
			Game.instance.uiManager.mainmenu.destroy();
		}
	}

	public void backFromGame()
	{
		// Shades and grays the menu again on return from a game; this overwrites any shade
		// reference already held in _mainmenuShade.
		_mainmenuShade = Game.instance.uiManager.createScreenShade( Game.instance.uiManager.mainmenu.gameObject );

		Game.instance.uiManager.mainmenu.makeGrayScale(true);
	}

	public bool canGoToStageSelect(){ return (Game.instance.uiManager.stageselectmenu == null); }

	public void onPlayButtonPressed()
	{
		// Same guard as canGoToStageSelect, so a repeated press while a stage select menu exists
		// does nothing and no second shade is made.
		if(Game.instance.uiManager.stageselectmenu == null)
		{
			_mainmenuShade = Game.instance.uiManager.createScreenShade( Game.instance.uiManager.mainmenu.gameObject );

			Game.instance.uiManager.mainmenu.makeGrayScale(true);
			// The reversed order is undone by restoreImmediateChildrenOrder when the stage select
			// hides with the reason mainmenu.
			Game.instance.uiManager.mainmenu.reverseMyImmediateChildrenOrder(false);

			Game.instance.uiManager.showStageSelectMenu( this );
		}
	}

	public void onMainMenuHidden()
	{
		Game.instance.uiManager.mainmenu = null;
	}

	public void onStageSlotPressed(string stageID)
	{
		Game.instance.uiManager.showLevelSelectMenu( this, stageID );
	}

	public void onStageSelectGoingToHide(string reason)
	{
		// Only the mainmenu reason undoes the shade, grayscale and child order; any other reason
		// leaves the menu covered.
		if(reason == "mainmenu")
		{
			GameObject.Destroy( _mainmenuShade.gameObject );
			_mainmenuShade = null;

			Game.instance.uiManager.mainmenu.revertGrayScale(true);
			Game.instance.uiManager.mainmenu.restoreImmediateChildrenOrder();
			Game.instance.uiManager.mainmenu.toggleElements(true);
		}
	}

	public void onStageSelectHidden()
	{ 
		// Nulling this reference is what lets canGoToStageSelect and onPlayButtonPressed open the
		// stage select menu again.
		Game.instance.uiManager.stageselectmenu = null; 
	}

	public void onLevelSelectHidden(string stageID, string levelID)
	{
		Game.instance.uiManager.levelselectmenu = null;

		// A null stage or level means no level was chosen, so the stage select menu is shown again
		// instead of starting a game.
		if(stageID != null && levelID != null)
		{ 
			// Set before changeState so the flag is already true if that state change leads to
			// shutdown.
			_goingToPuzzle = true;
			Game.instance.changeState(Game.GameState.Game, Utils.Hash( "stage_id", stageID, "level_id", levelID ) ); 
		}
		else
		{
			Game.instance.uiManager.showStageSelectMenu( this );
		}
	}                                                   

	public void onPopUpShow(UIComponent popup)
	{		
		_mainmenuShade = Game.instance.uiManager.createScreenShade( Game.instance.uiManager.mainmenu.gameObject );

		// Builds the set of objects that keep their colors: the popup, the new shade and every
		// UIComponent under the popup.
		Dictionary<GameObject, bool> childrenToIgnore = new Dictionary<GameObject, bool>();
		childrenToIgnore.Add(popup.gameObject, true);
		childrenToIgnore.Add(_mainmenuShade.gameObject, true);
		UIComponent[] kids = popup.gameObject.GetComponentsInChildren<UIComponent>();
		for(int i=0; i<kids.Length; i++)
		{
			// GetComponentsInChildren also returns the popup's own component, whose object is
			// already in the set; the check keeps Dictionary.Add from throwing on that duplicate
			// key.
			if(childrenToIgnore.ContainsKey(kids[i].gameObject) == false)
			{
				childrenToIgnore.Add(kids[i].gameObject, true);
			}
		}
		Game.instance.uiManager.mainmenu.makeGrayScale(true, childrenToIgnore);
		Game.instance.uiManager.mainmenu.reverseMyImmediateChildrenOrder(false);
		// Unity draws later siblings on top, so moving the popup last keeps it above the shade and
		// the grayed menu.
		popup.transform.SetAsLastSibling();
	}

	public void onPopUpHidden(UIComponent popup)
	{
		// Must follow onPopUpShow, which created the shade this call destroys.
		GameObject.Destroy( _mainmenuShade.gameObject );
		_mainmenuShade = null;

		// The shade is left out of this set because it was just destroyed; only the popup and its
		// UIComponents are excluded from the revert.
		Dictionary<GameObject, bool> childrenToIgnore = new Dictionary<GameObject, bool>();
		childrenToIgnore.Add(popup.gameObject, true);
		UIComponent[] kids = popup.gameObject.GetComponentsInChildren<UIComponent>();
		for(int i=0; i<kids.Length; i++)
		{
			if(childrenToIgnore.ContainsKey(kids[i].gameObject) == false)
			{
				childrenToIgnore.Add(kids[i].gameObject, true);
			}
		}
		Game.instance.uiManager.mainmenu.revertGrayScale(true, childrenToIgnore);
		Game.instance.uiManager.mainmenu.restoreImmediateChildrenOrder();
	}

	public void onCreditsPopUpShow(){}

	public void onCreditsPopUpHidden(UIComponent settingsPopUp){}

	public void onResetGamePopUpHidden(UIComponent settingsPopUp){}

	public void onResetGamePopUpShow () {}

	public void onStageLockedPopUpShown()
	{
		// This shade covers the stage select menu and is kept in its own field, apart from the
		// main menu shade, so onStageLockedPopUpHidden can remove it.
		_stageselectShade = Game.instance.uiManager.createScreenShade( Game.instance.uiManager.stageselectmenu.gameObject );
	}

	public void onTutorialGoalPopUpShown()
	{
		// Same pattern over the level select menu; onTutorialGoalPopUpHidden removes it.
		_levelselectShade = Game.instance.uiManager.createScreenShade( Game.instance.uiManager.levelselectmenu.gameObject );
	}

	public void onStageLockedPopUpHidden()
	{
		GameObject.Destroy( _stageselectShade.gameObject );
		_stageselectShade = null;
	}

	public void onTutorialGoalPopUpHidden()
	{
		GameObject.Destroy( _levelselectShade.gameObject );
		_levelselectShade = null;
	}
}
