/// <summary>Scene 1, the game: the map, the managers, the popups and the level's screen.</summary>
public static class GameScene
{
	public static void Build()
	{
	}
}
