/// <summary>
/// Holds a bot's profile: name, gender, selected vehicle, guest avatar id, country and gameplay
/// level, with the numeric id stored as its decimal string.
/// </summary>
public class BotData
{
	public string Id;
	public string Name;
	public string Gender;
	public string SelectedVehicle;
	public int GuestAvatarId;
	public string Country;
	public int GameplayLevel;


	public BotData(int id, string name, string gender, string selectedVehicle, int gAvatarId, string country, int gameplayLevel)
	{
		Id = id.ToString();
		Name = name;
		Gender = gender;
		SelectedVehicle = selectedVehicle;
		GuestAvatarId = gAvatarId;
		Country = country;
		GameplayLevel = gameplayLevel;
	}
}
