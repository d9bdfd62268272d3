using UnityEngine;

/// <summary>
/// DestroyInvoker is a component that can call a PassFunction when destroyed. Attach this componenet
/// to any gameObject with a pass function and the invoker will run when the object is destroyed. Pretty nice.
/// </summary>
public class DestroyInvoker : MonoBehaviour
{
	public Utils.AnonFunction onDestroyCallback;
	public Utils.AnonFunction onUpdateCallback;
	
	// Use this for initialization
	void Start() {
		
	}
	
	/// <summary>
	/// The callback gets itself as its argument and runs every frame while the component is
	/// enabled.
	/// </summary>
	void Update() {
		if (onUpdateCallback != null) {
			onUpdateCallback(onUpdateCallback);
		}
	}
	
			
	/// <summary>
	/// Ondestroy is the callback that invoked the PassFunction
	/// </summary>
	void OnDestroy() {
		// Also runs when the scene unloads or the object is destroyed any other way, not just on
		// an explicit Destroy.
		if (onDestroyCallback != null) {
			onDestroyCallback(onDestroyCallback);
		}
	}
}
