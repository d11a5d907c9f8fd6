using UnityEngine;

/// <summary>
/// The collider at the front of a map vehicle that citizens bump into. Its place in the prefab is
/// the front of a vehicle driving up; driving down puts it at the opposite corner. The left and
/// right cases need nothing here, because CarLogic mirrors the whole vehicle for them.
/// </summary>
public class CarCollideCitizen : MonoBehaviour
{
	public Collider ColliderComponent;

	private Vector3 _frontPosition;
	private bool _hasFrontPosition;

	public void SwitchCarDirection(CarLogic.CarDirection direction)
	{
		Transform colliderTransform = ColliderComponent != null ? ColliderComponent.transform : transform;
		if (!_hasFrontPosition)
		{
			_frontPosition = colliderTransform.localPosition;
			_hasFrontPosition = true;
		}

		bool drivingDown = direction == CarLogic.CarDirection.DawnLeft || direction == CarLogic.CarDirection.DawnRight;
		colliderTransform.localPosition = drivingDown ? -_frontPosition : _frontPosition;
	}
}
