// Stand-in for the Unity engine's UnityEngine.Events (UnityAction, UnityEventBase, UnityEvent):
// a plain list of parameterless listeners, as Button.onClick uses it.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public abstract class UnityEventBase
	{
		protected readonly List<UnityAction> listeners = new List<UnityAction>();

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		// Calls the listeners in the order they were added; a listener that adds or removes
		// listeners does not change this call's list.
		public void Invoke()
		{
			UnityAction[] calls = listeners.ToArray();
			for(int i = 0; i < calls.Length; i++)
			{
				calls[i]();
			}
		}
	}
}
