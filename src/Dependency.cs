using System;
using UnityEngine;

/// <summary>
/// The object PlatformDependent shows when the device resolution is Platform.
/// </summary>
[Serializable]
public class Dependency
{
	public MapScaler.DeviceResolution Platform;
	public GameObject DependentObject;
}
