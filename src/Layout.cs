using System;
using UnityEngine;

/// <summary>
/// A gameplay layout prefab for one screen aspect (height over width) and the popup scale that
/// goes with it.
/// </summary>
[Serializable]
public class Layout
{
	public float aspect;
	public float popupScale = 1f;
	public GameObject layoutPrefab;
}
