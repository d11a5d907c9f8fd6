/*
 * Restarts the game by loading the Splash scene while tearing down objects that are kept across
 * scene loads. Reloader and ReloadReferenceHolder both survive loads; Reload merges the holder's
 * objects into its own list, deactivates them and loads Splash, and once the load finishes it
 * destroys them and then itself.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReloadReferenceHolder : MonoBehaviour
{
    public GameObject[] HoldedObjects;

    void Start()
    {
        DontDestroyOnLoad(this);
    }
}

public class Reloader : MonoBehaviour
{
    public GameObject[] DontDestroyObjects;
    private bool _fired;

    void Start()
    {
        DontDestroyOnLoad(this);
    }

    public void DelayedReload(float delay)
    {
        Invoke("Reload", delay);
    }

    public void Reload()
    {
        _fired = true;

        AdController adController = FindObjectOfType<AdController>();
        if (adController != null)
        {
            adController.HideBanner();
            adController.HideNativeBanner();
        }

        ReloadReferenceHolder holder = FindObjectOfType<ReloadReferenceHolder>();
        if (holder != null)
        {
            // The holder's objects join this list so they are destroyed after the new scene loads.
            DontDestroyObjects = DontDestroyObjects.Concat(holder.HoldedObjects).ToArray();
            Destroy(holder.gameObject);
        }

        foreach (var item in DontDestroyObjects)
        {
            if (item == null)
            {
                continue;
            }
            item.SetActive(false);
        }
        SceneManager.LoadScene("Splash");
    }

    void OnLevelWasLoaded()
    {
        // Ignores scene loads not started by Reload.
        if (!_fired)
        {
            return;
        }
        for (int i = 0; i < DontDestroyObjects.Length; i++)
        {
            if (DontDestroyObjects[i] != null)
            {
                Destroy(DontDestroyObjects[i]);
            }
        }
        Destroy(gameObject);
    }
}
