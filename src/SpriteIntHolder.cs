/// <summary>
/// Sprites with a number for each, in step: the guest avatars and the gender of each one (Ints[i]
/// is the gender of Sprites[i]).
/// </summary>
public class SpriteIntHolder : VehiclesHolder
{
	public int[] Ints = new int[0];
}
