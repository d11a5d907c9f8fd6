using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The citizens walking on the map: a pool of CitizensCount objects made from CitizenPrefab under
/// CitizensLayer. Prewarm puts them on the map, ReleaseAll takes them off (they stay in the pool).
/// The map calls both behind the clouds, around a level.
/// </summary>
public class CitizenController : Singleton<CitizenController>
{
	public GameObject CitizenPrefab;
	public Transform CitizensLayer;
	public int CitizensCount = 8;
	/// <summary>Half the size of the area, around the layer's origin, where citizens are put.</summary>
	public Vector2 AreaExtents = new Vector2(300f, 500f);

	/// <summary>
	/// Set by the map while it rebuilds itself behind the clouds, around ReleaseAll and Prewarm.
	/// </summary>
	public bool InitializationTime { get; set; }

	private readonly List<GameObject> _citizens = new List<GameObject>();

	/// <summary>
	/// Makes the missing citizens of the pool and puts every citizen at a random place on the map.
	/// </summary>
	public void Prewarm()
	{
		_citizens.RemoveAll(c => c == null);
		if (CitizenPrefab == null)
		{
			return;
		}

		Transform layer = CitizensLayer != null ? CitizensLayer : transform;
		while (_citizens.Count < CitizensCount)
		{
			GameObject citizen = Instantiate(CitizenPrefab, layer);
			citizen.name = CitizenPrefab.name;
			_citizens.Add(citizen);
		}

		foreach (GameObject citizen in _citizens)
		{
			citizen.transform.localPosition = new Vector3(Random.Range(-AreaExtents.x, AreaExtents.x), Random.Range(-AreaExtents.y, AreaExtents.y), 0f);
			citizen.SetActive(true);
		}
	}

	/// <summary>
	/// Takes every citizen off the map; the next Prewarm uses them again.
	/// </summary>
	public void ReleaseAll()
	{
		_citizens.RemoveAll(c => c == null);
		foreach (GameObject citizen in _citizens)
		{
			citizen.SetActive(false);
		}
	}
}
