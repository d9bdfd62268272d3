/*
 * Base for a gear piece: the constructor creates a background root and a transform root as
 * children of the given UI root. Its build, update, gray-state, win, cleanup and reset hooks are
 * empty for subclasses to override, while pause and unpause only toggle a shared flag.
 */
using System.Collections;
using UnityEngine;

public class Gear
{
	protected GameObject _controllerRoot;
	protected UIComponent _root;
	protected UIComponent _transformRoot;
	protected UIComponent _backgroundRoot;
	protected UIComponent _bg;
	public GearController gearController;
	public GameController gameController;

	/// <summary>
	/// Written only by pause and unpause here, for subclasses to read.
	/// </summary>
	protected bool _paused = false;

	public Gear( GameObject root, UIComponent gearRoot )
	{
		_controllerRoot = root;
		_root = gearRoot;

		_backgroundRoot = Game.instance.uiManager.createEmptyUIObject( _root.gameObject, "center", "center", Vector2.zero, Vector2.zero );
		// Parented before the transform root, so it comes earlier in the sibling order.
		_backgroundRoot.transform.SetParent( _root.transform );
		_backgroundRoot.name = "background_root";

		_transformRoot = Game.instance.uiManager.createEmptyUIObject( _root.gameObject, "center", "center", Vector2.zero, Vector2.zero );
		_transformRoot.transform.SetParent( _root.transform );
		_transformRoot.name = "transform_root";
	}

	public UIComponent transformRoot
	{
		get
		{
			return _transformRoot;
		}
	}

	public virtual void build( Hashtable buildProps )
	{

	}

	public virtual void update( float delta )
	{

	}

	public virtual void handleGrayState( bool inGrayState )
	{

	}

	public virtual void handleWin()
	{

	}

	public virtual void cleanup()
	{

	}

	public virtual void pause()
	{
		_paused = true;
	}

	public virtual void unpause()
	{
		_paused = false;
	}

	public virtual void reset()
	{
	}
}
