using System.Collections.Generic;

/// <summary>The challenge, profile, achievement and ranking popups' prefabs.</summary>
public static class ChallengePopups
{
	public static IEnumerable<PopupData> All()
	{
		yield break;
	}
}
