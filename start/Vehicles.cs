using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// The vehicle pictures that the inspector put in VehicleDatabase's sprite holder: for each vehicle
/// the server lists, its still images, named as the database looks them up.
/// </summary>
public static class Vehicles
{
	public static string[] Ids()
	{
		string file = Path.Combine(Application.dataPath, "server", "VehicleData.json");
		if (!File.Exists(file)) return new string[0];
		return JsonNode.Parse(File.ReadAllText(file)).AsArray().Select(v => (string)v["vehicleId"]).ToArray();
	}

	public static string[] SpriteNames()
	{
		return Ids().SelectMany(id => Enumerable.Range(0, 6).Select(type => VehicleImageParams.Filename(id, type).Replace(".png", ""))).ToArray();
	}
}
