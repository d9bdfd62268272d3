using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base class for one game state. Game calls initialization when the state's level is ready, update
/// every frame and shutdown before moving to another state.
/// </summary>
public class Controller
{
	protected Game _game;
	
	// Initialization properties
	private bool 				_controllerInited;
	protected bool 				_controllerIsDone;
	
	// Controller Objects
	private Hashtable 				_controllerObjectsTable;		// Sorted InteractiveObjects
	private List<InteractiveObject> _controllerObjects;				// All interactive objects in the controller
	private bool 					_pauseControllerObjects;
	
	private string _id = string.Empty;

	public Controller(string id) {
		_id = id;
	}
	
	public Game game {
		get { return _game; }
		set { _game = value; }
	}
	
	public bool controllerInited {
		get { return _controllerInited; }
	}
	
	public virtual bool controllerIsDone {
		get { return _controllerIsDone; }
		set { _controllerIsDone = value; }
	}
	
	public Hashtable controllerObjectsTable {
		get {
			return _controllerObjectsTable;
		}
	}
	
	public List<InteractiveObject> controllerObjects {
		get { return _controllerObjects; }
	}
	
	public bool pauseControllerObjects {
		get { return _pauseControllerObjects; }
		set { _pauseControllerObjects = value; }
	}
	
	public string id {
		get {
			return _id;
		}
	}
	
	public virtual void initialization(Game game, Hashtable initProps = null) {
		_game = game;
		_controllerInited = true;
		_controllerIsDone = false;
	}
	
	public void addObjectToController(InteractiveObject obj) {
		if (_controllerObjectsTable == null) {
			_controllerObjectsTable = new Hashtable();
			
		}
		// Objects are grouped under their runtime type name, so a subclass lands in its own list,
		// not its base class's list.
		string objClassName = obj.GetType().ToString();
		if (!_controllerObjectsTable.ContainsKey(objClassName)) {
			_controllerObjectsTable[objClassName] = new ArrayList();
		}
		((ArrayList)_controllerObjectsTable[objClassName]).Add(obj);
		
	}
	
	public void removeObjectFromController(InteractiveObject obj) {
		// Throws if nothing was ever added, because the table is only created by
		// addObjectToController.
		ArrayList tempList = (ArrayList)_controllerObjectsTable[obj.GetType().ToString()];
		
		if (tempList == null) {
			Debug.LogError("Couldn't remove " + obj.gameObject.name + " because its type is: " + obj.GetType().ToString());
			return;
		}
		
		// Removes only the first match; an object added twice stays once.
		int index = tempList.IndexOf(obj);
		if (index != -1) {
			tempList.RemoveAt(index);
		}
	}
	
	/// <summary>
	/// shutdown this controller and all objects within it. Ideally, when implementing this method,
	/// you only do what is different from normal the cleanup processs of a Controller
	///
	/// Normally Controllers and Interactive Objects should be cleaned up before unloading a level
	//  so don't forget to call this base when implementing it.
	/// </summary>
	public virtual void shutdown() {
		// The table is null when no object was ever added, so this guard avoids touching it.
		if (_controllerObjectsTable != null) {
			removeAllInteractiveObjects();
		}
		_controllerInited = false;
	}
	
	/// <summary>
	/// removeAllInteractiveObjects destroys all objects in the controller
	/// </summary>
	protected void removeAllInteractiveObjects()
	{	
		// Tell all objects in table to cleanup
		foreach(DictionaryEntry entry in _controllerObjectsTable)
		{
			ArrayList objArray = (ArrayList) entry.Value;
			
			// Have each object in array cleanup and destroy themselves
			foreach(InteractiveObject obj in objArray)
			{
				// Objects flagged noCleanupOnShutdown are still dropped from the table below, just
				// not cleaned up.
				if (!obj.noCleanupOnShutdown) {
					obj.cleanup (false);
				}
			}
		}
		
		// After destroy tell the InteractiveObjectsManager to remove all
		// from lists it manages
		_controllerObjectsTable.Clear();
	}

	
	/// <summary>
	/// Controller update. For the time being, not handling local controllers as a separate list
	///
	/// Return true if you want to keep processing, false when done
	/// </summary>
	/// <param name="timeStep">
	/// A <see cref="float"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public virtual bool update(float timeStep) {
		// Game ignores this return value, so returning true does not end the state by itself.
		return controllerIsDone;
	}
}
