using UnityEngine;

/// <summary>
/// Base of the game's one-per-scene components. Instance gives the scene's object of T: the one
/// found before while it is alive (a destroyed object compares equal to null), else the first
/// active one in the scene, else, only when there is none, a new GameObject named after T with a
/// T added. Nothing here runs from Awake, so subclasses keep their own private Awake.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
			}
			// The new component's Awake may already read Instance; it then finds itself in the
			// scene.
			if (_instance == null)
			{
				_instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// True when the scene holds an object of T; unlike Instance, it never creates one.
	/// </summary>
	public static bool IsInstantiated
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
			}
			return _instance != null;
		}
	}
}
