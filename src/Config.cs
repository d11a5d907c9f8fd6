using System.Collections.Generic;
using Parse;

/// <summary>
/// Game switches and the admin check. Admins (players whose e-mail is in the server config's
/// AdminEmails list) also see the unpublished vehicles.
/// </summary>
public static class Config
{
	/// <summary>
	/// When set, loading the game level waits for the player data, so that IsAdmin can answer
	/// before the vehicles are loaded.
	/// </summary>
	public static bool WaitForAdminCheck = true;

	/// <summary>
	/// True when the player data has loaded and its e-mail is in AdminEmails of the last config
	/// fetched from the server. Uses no engine call, so the vehicle download thread may call it.
	/// </summary>
	public static bool IsAdmin()
	{
		ParseUserData user = ParseManager.user;
		if (ReferenceEquals(user, null) || !user.isDataLoaded)
		{
			return false;
		}

		string email = user.GetData<string>(ParseUserData.emailId);
		if (string.IsNullOrEmpty(email) || email == ParseUserData.nonGivenId)
		{
			return false;
		}

		ParseConfig config = ParseConfig.CurrentConfig;
		List<object> adminEmails;
		if (config == null || !config.TryGetValue("AdminEmails", out adminEmails) || adminEmails == null)
		{
			return false;
		}

		foreach (object adminEmail in adminEmails)
		{
			if (adminEmail != null && adminEmail.ToString() == email)
			{
				return true;
			}
		}
		return false;
	}
}
