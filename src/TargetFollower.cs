/*
 * Each frame after Update, places this object at the target's world position plus an offset, then
 * zeroes its local z so it stays on its parent's plane; the target's position can optionally be
 * logged.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetFollower : MonoBehaviour
{

    public RectTransform target;
    public Vector3 offset = Vector3.zero;
    public bool log;

    protected Vector3 newPosition;
    private Transform _followerTransform;


    private Transform FollowerTransform
    {
        get
        {
            // Caches the transform on first access so later frames reuse it.
            if (_followerTransform == null)
            {
                _followerTransform = transform;
            }
            return _followerTransform;
        }
    }

    public void Follow()
    {

        if (target != null)
        {
            (FollowerTransform as RectTransform).position = target.position + offset;

            // Flattens depth after the world-space move, e.g. a local result of (4, 2, 7) becomes
            // (4, 2, 0).
            newPosition = FollowerTransform.localPosition;
            newPosition.z = 0;
            FollowerTransform.localPosition = newPosition;
        }

        if (log == true && target != null)
            Debug.Log(target.transform.position);
    }

    /// <summary>
    /// Runs after every Update, so a target moved during this frame is followed in the same frame.
    /// </summary>
    private void LateUpdate()
    {
        Follow();
    }
}
