/*
 * Generic base for scene components with one globally reachable instance. Awake publishes the
 * component and registers it for leak tracking, and Destroy reverses the publication.
 */
using UnityEngine;

public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
{
	public static T instance;

	protected MonoBehaviourSingleton()
	{

	}

	protected virtual void Awake()
	{
		Debug.Log(GetType() + " <color=green> Inited </color>");
		// Each Awake overwrites the static instance, so with several objects the last one to wake
		// wins. Subclasses that override must call base.Awake.
		instance = (T) this;
        LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);
	}

	public virtual void Destroy()
	{
		Destroy(gameObject);
		// instance is cleared at once, even though Unity destroys the object only at the end of
		// the frame.
		instance = null;
	}
}
