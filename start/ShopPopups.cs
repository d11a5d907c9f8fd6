using System.Collections.Generic;

/// <summary>The shop, settings, messages and other map popups' prefabs.</summary>
public static class ShopPopups
{
	public static IEnumerable<PopupData> All()
	{
		yield break;
	}
}
