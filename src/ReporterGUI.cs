/*
 * Forwards every Unity OnGUI call to the Reporter on this GameObject.
 */
using UnityEngine;

public class ReporterGUI : MonoBehaviour
{
    private Reporter reporter;

    void Awake()
    {
        this.reporter = this.gameObject.GetComponent<Reporter>();
    }

    private void OnGUI()
    {
        this.reporter.OnGUIDraw();
    }
}
