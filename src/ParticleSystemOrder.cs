using UnityEngine;

public class ParticleSystemOrder : MonoBehaviour
{
	public ParticleSystem system;
	public int zOrder;

	// Update is called once per frame
	private void Update()
	{
		// The sorting order is set again every frame, so zOrder changes in the Inspector apply
		// while running.
		system.GetComponent<Renderer>().sortingOrder = zOrder;
	}
}
