using UnityEngine;

/// <summary>
/// Destroy gameObject with splash screen that doesn't need actual splash screen
/// </summary>
public class LoadScreenSelector : MonoBehaviour {
    public SplashSelector mobile;
    public SplashSelector fb;

    void Awake()
    {
        // Always removes the fb splash object while the mobile one stays.
        Destroy(fb.gameObject);
    }
}
