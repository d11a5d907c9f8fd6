/*
 * Component that holds an icon texture set in the Inspector, with no behaviour.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SharingManager : MonoBehaviour
{
    public Texture2D icon;
}
