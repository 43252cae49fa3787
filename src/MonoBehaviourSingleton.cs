using UnityEngine;
using Wellezo.Casino;

/// <summary>
/// A component of which the scene holds one: the first one that wakes is the Singleton, a later
/// one destroys itself. Reading Singleton before any woke finds one in the scene, or, for a
/// concrete type, adds one on a new GameObject kept across scene loads. An abstract type with
/// none in the scene gives null.
/// </summary>
public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Singleton
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(T)) as T;
				if (instance == null && !typeof(T).IsAbstract)
				{
					GameObject host = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(host);
					instance = host.AddComponent<T>();
				}
			}
			return instance;
		}
	}

	protected virtual void Awake()
	{
		if (instance == null)
		{
			instance = this as T;
		}
		else if (instance != this)
		{
			Log.instance.Warning("MonoBehaviourSingleton.Awake found a second {0} on {1}, destroying it", typeof(T).Name, gameObject.name);
			Destroy(this);
		}
	}

	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
