// Stand-in for the Unity engine's UnityEngine.EventSystems.UIBehaviour: the base of the UI
// components, a MonoBehaviour whose Awake and Start are virtual so subclasses (SmallGear.GearButton)
// can override them.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{}

		protected virtual void Start()
		{}

		// Active and enabled: the object is active in the hierarchy and the component is enabled.
		public virtual bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}

		// True once the component has been destroyed (Unity's null semantics).
		public bool IsDestroyed()
		{
			return this == null;
		}
	}
}
