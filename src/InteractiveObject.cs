/*
 * Base behaviour for scene objects driven by a string-keyed state machine. addState stores, under
 * each state name, a Hashtable holding enter, update and exit delegates and a physicsState flag;
 * assigning currentState runs the old state's exit and then the new state's enter. Update runs the
 * current state's update with Time.deltaTime unless the state is flagged as physics, and
 * FixedUpdate runs it only when flagged, so a state updates in exactly one of the two loops. Both
 * loops skip the step while the controller reports pauseControllerObjects. hookIntoController
 * registers the object with a Controller, and cleanup destroys its GameObject.
 */
using UnityEngine;
using System.Collections;

public class InteractiveObject : MonoBehaviour
{
    public delegate void onStateEnter();
    public delegate void onStateExit();
    public delegate void onStateUpdate(float timeStep);
    
    protected Controller _controller;
    protected string _interactiveId;
    protected string _currentState = string.Empty;
    
    private bool _isClickable = true;
    private bool _noCleanupOnShutdown;
    
    /// <summary>
    /// Null until the first addState; the currentState setter reads this table without a null
    /// check, so states must be added before currentState is assigned.
    /// </summary>
    protected Hashtable _stateMachine;
    
    
    public Controller controller
    {
        get { return _controller; }
        set { _controller = value; }
    }
    
    public string interactiveId
    {
        get { return _interactiveId; }
    }
    
    public string currentState
    {
        get { return _currentState; }
        set { 
            // The exit callback runs after the field already holds the new name, so an exit
            // handler that reads currentState sees the state being entered.
            string oldState = _currentState;
            _currentState = value;
            
            // Names with no registered state are skipped, so leaving the initial empty state runs
            // no exit. Assigning the current name again runs its exit and then its enter.
            if(_stateMachine.ContainsKey(oldState))
            {
                ((onStateExit)((Hashtable)_stateMachine[oldState])["exit"])();
            }
            
            if(_stateMachine.ContainsKey(_currentState)) {
                ((onStateEnter)((Hashtable)_stateMachine[_currentState])["enter"])();
            }
        }
    }
    
    public bool isClickable 
    {
        get { return _isClickable; }
        set { _isClickable = value; }
    }
    
    public bool noCleanupOnShutdown
    {
        get { return _noCleanupOnShutdown; }
        set { _noCleanupOnShutdown = value; }
    }
    
    protected virtual void Awake() { }
    
    protected virtual void Start() { }
    
    protected virtual void Update()
    {
        // With no controller the object counts as not paused and keeps updating.
        bool isPaused = ((controller != null) && controller.pauseControllerObjects);
        
        if (!isPaused)
        {
            updateCurrentState();
        }
    }
    
    protected virtual void FixedUpdate()
    {
        bool isPaused = ((controller != null) && controller.pauseControllerObjects);
        if (!isPaused) {
            updateCurrentPhysicsState();
        }
    }
    
    public virtual void cleanup(bool selfDestruct = false)
    {
        // Unity defers Destroy until the end of the frame, so the removal below still runs on a
        // live object; selfDestruct needs _controller to be set, for example by
        // hookIntoController.
        Destroy(this.gameObject);
        
        if (selfDestruct) { _controller.removeObjectFromController(this); }
    }
    
    public virtual void hookIntoController(Controller currController)
    {
        _controller = currController;
        _controller.addObjectToController(this);
    }
    
    /// <summary>
    /// The input hooks do nothing and return false here; subclasses override them.
    /// </summary>
    public virtual bool onInputTouch() { return false; }
    
    public virtual bool onInputRelease(Vector2 releasePosition) { return false; }
    
    public virtual bool onInputTouchPositionUpdate(Vector2 newPosition, float xDelta, float yDelta)
    {
        return false;
    }
    
    protected virtual void updateCurrentState()
    {
        if(_stateMachine != null && _stateMachine.ContainsKey(_currentState))
        {
            // The unboxing cast relies on every entry coming from addState, which always stores
            // physicsState.
            bool isPhysicsState = (bool)(((Hashtable)_stateMachine[_currentState])["physicsState"]);
            if(isPhysicsState == false) {
                ((onStateUpdate)((Hashtable)_stateMachine[_currentState])["update"])(Time.deltaTime);
            }
        }
    }
    
    protected virtual void updateCurrentPhysicsState()
    {
        if(_stateMachine != null && _stateMachine.ContainsKey(_currentState))
        {
            bool isPhysicsState = (bool)(((Hashtable)_stateMachine[_currentState])["physicsState"]);
            if(isPhysicsState == true) {
                ((onStateUpdate)((Hashtable)_stateMachine[_currentState])["update"])(Time.deltaTime);
            }
        }
    }
    
    /// <summary>
    /// Calling this again with an existing name overwrites all four entries of that state. Because
    /// physicsState defaults to false, such states update from Update rather than FixedUpdate.
    /// </summary>
    public void addState(string stateName, onStateEnter enter, onStateUpdate update, onStateExit exit, bool physicsState = false)
    {
        if(_stateMachine == null) {
            _stateMachine = new Hashtable();
        }
        
        if(_stateMachine.ContainsKey(stateName) == false) {
            _stateMachine[stateName] = new Hashtable();
        }
        
        ((Hashtable)_stateMachine[stateName])["enter"] = enter;
        ((Hashtable)_stateMachine[stateName])["update"] = update;
        ((Hashtable)_stateMachine[stateName])["exit"] = exit;
        ((Hashtable)_stateMachine[stateName])["physicsState"] = physicsState;
    }
}
