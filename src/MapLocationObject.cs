/*
 * Holds the top, bottom, vehicle-animation and avatar image references for one map location.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapLocationObject : MonoBehaviour
{
	public Image topImage;
	public Image bottomImage;
	public Image vehicleAnimation;
	public Image[] avatars;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
