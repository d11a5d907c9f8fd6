using UnityEngine;

/// <summary>
/// A list of sprites set in the scene (vehicle images, flags, achievement icons), found by index or
/// by sprite name.
/// </summary>
public class VehiclesHolder : MonoBehaviour
{
	public Sprite[] Sprites = new Sprite[0];

	/// <summary>
	/// Null when the index is outside the list.
	/// </summary>
	public Sprite GetSpriteByIndex(int index)
	{
		if (Sprites == null || index < 0 || index >= Sprites.Length)
		{
			return null;
		}
		return Sprites[index];
	}

	/// <summary>
	/// The first sprite with that name, or null when there is none.
	/// </summary>
	public Sprite GetSpriteByName(string spriteName)
	{
		if (Sprites == null || string.IsNullOrEmpty(spriteName))
		{
			return null;
		}
		foreach (Sprite sprite in Sprites)
		{
			if (sprite != null && sprite.name == spriteName)
			{
				return sprite;
			}
		}
		return null;
	}
}
