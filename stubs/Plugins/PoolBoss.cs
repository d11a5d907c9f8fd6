// Stand-in for the PoolBoss object pool: Spawn makes a live copy of the prefab under the parent,
// Despawn destroys it (no objects are kept for reuse).
using UnityEngine;

public static class PoolBoss
{
	public static Transform Spawn(Transform transToSpawn, Vector3 position, Quaternion rotation, Transform parentTransform)
	{
		Transform spawned = Object.Instantiate(transToSpawn, position, rotation, parentTransform);
		if (!spawned.gameObject.activeSelf) spawned.gameObject.SetActive(true);
		return spawned;
	}

	public static void Despawn(Transform transToDespawn)
	{
		if (transToDespawn != null) Object.Destroy(transToDespawn.gameObject);
	}
}
