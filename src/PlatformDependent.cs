/*
 * On enable, shows the object tied to the current MapScaler resolution and hides the rest. A match
 * activates its object, deactivates every other dependency's object, and hides Default unless
 * Default is that same object. With no match, Default is shown and all dependency objects are
 * hidden.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class PlatformDependent : MonoBehaviour
{
    public GameObject Default;
    public List<Dependency> Dependencies = new List<Dependency>();

    void OnEnable()
    {
        var noDependentObjectFound = true;
        // If several entries match, each later match hides the earlier matches' objects, so the
        // last match wins.
        foreach (var dependency in Dependencies)
        {
            if (Singleton<MapScaler>.Instance.Resolution == dependency.Platform)
            {
                dependency.DependentObject.SetActive(true);
                noDependentObjectFound = false;
                Debug.Log(Singleton<MapScaler>.Instance.Resolution + " " + dependency.Platform + " " + dependency.DependentObject.activeSelf);
                var dependenciesToDisable = Dependencies.Where(dd => dd.DependentObject != dependency.DependentObject).
                    ToList();
                dependenciesToDisable.ForEach(dd => dd.DependentObject.SetActive(false));
                Debug.Log(Singleton<MapScaler>.Instance.Resolution + " " + dependency.Platform + " " + dependency.DependentObject.activeSelf);
                if (Default != null && Default != dependency.DependentObject)
                    Default.SetActive(false);
            }
        }
        if (noDependentObjectFound && Default != null)
        {
            Default.SetActive(true);
            Dependencies.ForEach(dd => dd.DependentObject.SetActive(false));
        }
    }
}
