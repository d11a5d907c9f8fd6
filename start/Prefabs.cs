using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs that the game loads from Resources by path: the map's background (plain and snow),
/// parts of tiles that follow their target, and the mask layer drawn over the vehicles.
/// </summary>
public static class Prefabs
{
	/// <summary>The map is cut into parts from bottom to top, each of three tiles.</summary>
	const int Parts = 8;
	const int TilesPerPart = 3;

	public static void Register()
	{
		Engine.RegisterPrefab("BackgroundMap", Background("BackgroundMap", "map"));
		Engine.RegisterPrefab("BackgroundMapSnow", Background("BackgroundMapSnow", "snowmap"));
		Engine.RegisterPrefab("MaskLayer", Mask("MaskLayer", "map"));
		Engine.RegisterPrefab("MaskLayerSnow", Mask("MaskLayerSnow", "snowmap"));
	}

	/// <summary>MapLogic keys the tiles by their place and swaps their pictures in and out.</summary>
	static GameObject Background(string name, string tiles)
	{
		return Ui.Prefab(name, go =>
		{
			go.AddComponent<TargetFollower>();
			for (int p = 1; p <= Parts; p++)
			{
				var part = Ui.Go("Part" + p, go.transform);
				((RectTransform)part.transform).anchoredPosition = new Vector2(0f, -8925f + 2550f * (p - 1));
				for (int t = 1; t <= TilesPerPart; t++)
					Ui.Add<Image>(part.transform, "Tile" + t, i => i.sprite = Ui.Sprite(tiles + "_" + p.ToString("00") + "_" + t.ToString("00")));
			}
		});
	}

	/// <summary>Trees and roofs that the vehicles drive behind; the map sorts them with the vehicles by height.</summary>
	static GameObject Mask(string name, string tiles)
	{
		return Ui.Prefab(name, go =>
		{
			var rect = (RectTransform)go.transform;
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			string[] pieces = { "Tree", "House", "Tree", "Bridge", "Tree", "House" };
			for (int i = 0; i < pieces.Length; i++)
			{
				var piece = Ui.Add<Image>(go.transform, pieces[i] + (i + 1), img => img.sprite = Ui.Sprite(tiles + "_mask_" + pieces[i].ToLowerInvariant()));
				piece.rectTransform.anchoredPosition = new Vector2(i % 2 == 0 ? -250f : 250f, -9000f + 3400f * i);
			}
		});
	}
}
