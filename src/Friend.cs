using UnityEngine;

/// <summary>
/// What every Facebook person the game shows has: the id, the picture address and the picture once
/// it has been downloaded (null until then).
/// </summary>
public class Friend
{
	public string id;
	public string pictureUrl;
	public Sprite image;
}
