/*
 * Looks up a flag sprite by country code in a sprite holder. The code comes from the country field
 * of Parse user data, for a given user or the current one; a null or empty code gives null.
 */
using UnityEngine;

public class FlagsManager : Singleton<FlagsManager>
{
	public VehiclesHolder FlagsHolder;
	
	public Sprite GetFlagForCountry(string countryCode)
	{
		if (string.IsNullOrEmpty(countryCode))
		{
			return null;
		}
		
		return FlagsHolder.GetSpriteByName(countryCode);
	}
	
	public Sprite GetFlagForUser(Parse.ParseObject userData)
	{
		string countryCode = ParseManager.user.GetData<string>(userData, "country");
		return GetFlagForCountry(countryCode);
	}
	
	public Sprite GetFlagForCurrentUser()
	{
		return GetFlagForUser(ParseManager.user.userData);
	}
}
