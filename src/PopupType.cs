// Most files name the popup kinds as plain PopupType; popups themselves and CoinsShopPopup reach
// them as Popup.PopupType.
global using PopupType = Popup.PopupType;

public partial class Popup
{
	/// <summary>
	/// The kinds of popup that PopupManager spawns, one prefab each in popupsData. Buttons open
	/// them through PopupManager.PopupDisplay(int), so the numbers are fixed: the profile button
	/// passes 27.
	/// </summary>
	public enum PopupType
	{
		Oops = 0,
		Connecting = 1,
		Settings = 2,
		Messages = 3,
		RateUs = 4,
		Congratulations = 5,
		EndOfDemo = 6,
		EveryplayPopup = 7,
		DailyBonus = 8,
		DailyBonusFB = 9,
		CoinShop = 10,
		CoinShopFB = 11,
		HintShop = 12,
		DonutsShop = 13,
		DonutsShopFB = 14,
		LiveShop = 15,
		LivesShop = 16,
		VehicleShop = 17,
		VehicleUnlock = 18,
		VehicleDetailPopup = 19,
		MissileShop = 20,
		MissileDetailPopup = 21,
		MissileOpponent = 22,
		ChallengeNew = 23,
		ChallengeResult = 24,
		ChallengeVehicleRecovery = 25,
		ChallengeVehicleRecoveryFB = 26,
		Profile = 27,
		Achievements = 28,
		AchievementsPopup = 29,
		WeeklyRank = 30,
		TopRanks = 31,
		LocalizationListPopup = 32
	}
}
