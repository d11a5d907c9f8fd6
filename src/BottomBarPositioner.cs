/*
 * Moves the target transform onto one of two preset anchor transforms, chosen by whether ads are
 * shown.
 */
using UnityEngine;

public class BottomBarPositioner : MonoBehaviour
{
    public Transform adsPosition;
    public Transform noadsPosition;

    public Transform target;

    public void SetAds(bool ads)
    {
        if (ads)
        {
            SetPosition(adsPosition);
        }
        else
        {
            SetPosition(noadsPosition);
        }
    }

    public void SetPosition(Transform position)
    {
        // Copies world position only; the target keeps its own rotation and scale.
        target.position = position.position;
    }
}
