/// <summary>The prefabs that the game loads from Resources by path.</summary>
public static class Prefabs
{
	public static void Register()
	{
	}
}
