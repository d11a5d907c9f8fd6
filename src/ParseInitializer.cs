/*
 * Replaces the base Awake with an empty one, so no base initialization runs on Awake.
 */
using UnityEngine;
using Parse;

public class ParseInitializer : ParseInitializeBehaviour
{

    [SerializeField]
    public string HostURL;

    public override void Awake()
    {
    }
}
