/*
 * Rebuilds the map's vehicles and avatar markers for every level from Facebook friends, the local
 * player and bots. UpdateLocations is the main entry: it returns pooled objects, refreshes cells,
 * loads stored friend positions, runs ShowPlayersOnLevel for each level, then saves overtake
 * results, sorts and checks overlaps. On each level the sorted occupants get one car and one
 * marker for the first entry. The local player reuses the shared playerCar and playerAvatar
 * instead of spawned ones. When the player's car is broken, police, fire and ambulance vehicles
 * are placed on the four levels around the player. previousLevels survives rebuilds so a leader
 * who moved up is animated from the level below.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class MapLocationManager : Singleton<MapLocationManager>
{
	/// <summary>
	/// One occupant of a level, built from a Parse user object, a bot or a Facebook friend id, and
	/// sorted so the local player comes first.
	/// </summary>
	public class PlayerData : IComparable<PlayerData>
	{
		public bool FbUser;
		public string FbId;
		public string ObjectId;
		public string VehicleId;
		public int VehicleCost;
		public List<ParseUserData.BrokenVehicle> BrokenVehicles;

		/// <summary>
		/// FbUser is set when the id is non-empty and not "N/A", then cleared while logged out of
		/// Facebook if the id equals the local user's own stored id.
		/// </summary>
		public PlayerData(ParseObject player)
		{
			FbId = ParseManager.user.GetData< string >(player , "playerFacebookId");
			if (!string.IsNullOrEmpty(FbId) && FbId != "N/A")
			{
				FbUser = true;
			}
			if (!FB.IsLoggedIn && FbId == ParseManager.user.GetData< string >("playerFacebookId"))
			{
				FbUser = false;
			}
			ObjectId = player.ObjectId;
			VehicleId = ParseManager.user.GetData< string >(player , "selectedVehicle");
			VehicleCost = VehicleDatabase.Instance.GetVehicleWithId(VehicleId).cost;
			BrokenVehicles = ParseManager.user.GetBrokenVehicles(player);
		}

		public PlayerData(BotData bot)
		{
			FbUser = false;
			ObjectId = bot.Id.ToString();
			VehicleId = bot.SelectedVehicle;
			VehicleCost = VehicleDatabase.Instance.GetVehicleWithId(VehicleId).cost;
			BrokenVehicles = new List<ParseUserData.BrokenVehicle>();
		}

		/// <summary>
		/// ObjectId stays null when the friend has no Parse data, so ShowPlayersOnLevel leaves such
		/// entries out of previousLevels and PlayersCars.
		/// </summary>
		public PlayerData(string fbId)
		{
			FbId = fbId;
			FbUser = true;
			VehicleId = VehicleDatabase.Instance.GetVehicleForFriend(fbId);
			VehicleCost = VehicleDatabase.Instance.GetVehicleWithId(VehicleId).cost;
			ParseObject data = VehicleDatabase.Instance.GetDataForFriend(fbId);
			BrokenVehicles = ParseManager.user.GetBrokenVehicles(data);
			if (data != null)
			{
				ObjectId = data.ObjectId;
				VehicleId = ParseManager.user.GetData< string >(data , "selectedVehicle");
			}
		}

		/// <summary>
		/// Each Build overload maps its input one-to-one into a new array in the same order; an
		/// empty input gives an empty array.
		/// </summary>
		public static PlayerData[] Build(IEnumerable<ParseObject> objects)
		{
			ParseObject[] array = objects.ToArray();
			PlayerData[] result = new PlayerData[array.Length];
			for (int i = 0 , count = array.Length; i < count; i++)
			{
				ParseObject player = array[i];
				result[i] = new PlayerData(player);
			}
			return result;
		}

		public static PlayerData[] Build(IEnumerable<BotData> objects)
		{
			BotData[] array = objects.ToArray();
			PlayerData[] result = new PlayerData[array.Length];
			for (int i = 0 , count = array.Length; i < count; i++)
			{
				BotData bot = array[i];
				result[i] = new PlayerData(bot);
			}
			return result;
		}

		public static PlayerData[] Build(string[] fbIds)
		{
			PlayerData[] result = new PlayerData[fbIds.Length];
			for (int i = 0 , count = fbIds.Length; i < count; i++)
			{
				string fbUserId = fbIds[i];
				result[i] = new PlayerData(fbUserId);
			}
			return result;
		}

		/// <summary>
		/// The local player always sorts first (and equal to itself), so the player's level shows
		/// the player's car; everyone else is ordered by vehicle cost, most expensive first.
		/// Example: costs 100, 500, 300 sort as 500, 300, 100.
		/// </summary>
		public int CompareTo(PlayerData other)
		{
			// When logged in to Facebook, identity is matched on FbId against the current access
			// token and the ObjectId branches are skipped; when logged out, the Parse ObjectId is
			// used.
			if (FB.IsLoggedIn)
			{
				if (FbId == AccessToken.CurrentAccessToken.UserId)
				{
					return other.FbId == FbId ? 0 : -1;
				}
				if (other.FbId == AccessToken.CurrentAccessToken.UserId)
				{
					return 1;
				}
			}
			else if (ObjectId == ParseManager.user.userData.ObjectId)
			{
				return other.ObjectId == ObjectId ? 0 : -1;
			}
			else if (other.ObjectId == ParseManager.user.userData.ObjectId)
			{
				return 1;
			}
			return -1 * VehicleCost.CompareTo(other.VehicleCost);
		}
	}

	public GameObject markerPrefab;
	public GameObject pointsLayer;
	public GameObject playerLocation;

	public Transform target;
	public MapLogic map;

	public Transform policePrefab;
	public Transform firetruckPrefab;
	public Transform ambulancePrefab;
	public Transform carPrefab;
	public Transform imagePrefab;

	/// <summary>
	/// The last level each ObjectId was shown on. ClearAll does not reset it, so the next rebuild
	/// can tell a leader has moved up.
	/// </summary>
	protected Dictionary< string , int > previousLevels = new Dictionary< string , int >();
	/// <summary>
	/// Keyed by level and holding only spawned, non-local objects, so ClearAll never despawns
	/// playerCar or playerAvatar.
	/// </summary>
	protected Dictionary< int , MapLocationAvatar > avatars = new Dictionary< int , MapLocationAvatar >();
	protected Dictionary< int , CarLogic > cars = new Dictionary< int , CarLogic >();
	/// <summary>
	/// Keyed by the ObjectId of each level's first entry, including playerCar when the local player
	/// leads a level.
	/// </summary>
	public Dictionary< string , CarLogic > PlayersCars = new Dictionary< string , CarLogic >();
	protected Dictionary< int , CarLogic > specialCars = new Dictionary< int , CarLogic >();
	public Dictionary< Cell , string > OverlappingVehicles = new Dictionary< Cell , string >();

	protected int latestLevel = -1;

	public Transform carParent;
	public Transform imageParent;

	public RectTransform flyVehiclesTarget;
	public CarLogic playerCar;
	public MapLocationAvatar playerAvatar;

	public Vector3 pointMarkerOffset; //the offset for the point marker that is above the image marker

	public RectTransform TopLimiter;

	/// <summary>
	/// Four special-vehicle levels per player level, computed once and never cleared here, so later
	/// changes to map.maxLevel are not reflected.
	/// </summary>
	private Dictionary< int , int[] > _specialLevelsCache = new Dictionary< int , int[] >();
	/// <summary>
	/// Filled from the stored positions before a rebuild, updated per level by TrackOvertakes, then
	/// saved and emptied by CheckOvertakes.
	/// </summary>
	private List< string > _friendsAhead = new List< string >();
	private List< string > _friendsBehind = new List< string >();
	private List< string > _wereOvertaken = new List< string >();
	private List< string > _haveOvertook = new List< string >();

	/// <summary>
	/// Returns spawned markers, cars and special vehicles to the pool. previousLevels and the
	/// overtake lists are left intact.
	/// </summary>
	protected void ClearAll()
	{
		ClearMarkers();
		ClearVehicles();
		ClearSpecial();
		PlayersCars.Clear();
	}

	protected void ClearMarkers()
	{
		foreach (KeyValuePair< int , MapLocationAvatar > kvp in avatars)
		{
			if (kvp.Value != null)
			{
				// Markers live under a car's markerPosition, so they are moved back under
				// carParent and stop following before being despawned on their own.
				kvp.Value.transform.SetParent(carParent);
				kvp.Value.GetComponent< TargetFollower >().target = null;
				PoolBoss.Despawn(kvp.Value.transform);
			}
		}
		avatars.Clear();
	}

	private void ClearSpecial()
	{
		foreach (KeyValuePair< int , CarLogic > kvp in specialCars)
		{
			if (kvp.Value != null)
			{
				PoolBoss.Despawn(kvp.Value.transform);
			}
		}
		specialCars.Clear();
	}

	private void ClearVehicles()
	{
		foreach (KeyValuePair< int , CarLogic > kvp in cars)
		{
			if (kvp.Value != null)
			{
				kvp.Value.DeselectCar();
				PoolBoss.Despawn(kvp.Value.transform);
			}
		}
		cars.Clear();
	}

	/// <summary>
	/// The player's gameplayLevel always maps to playerCar; any other level gives the spawned car
	/// or null.
	/// </summary>
	public CarLogic GetCarLogicForLevel(int level)
	{
		if (ParseManager.user.GetData< int >("gameplayLevel") == level)
		{
			return playerCar;
		}
		if (!cars.ContainsKey(level))
		{
			return null;
		}
		return cars[level];
	}

	public CarLogic GetCarLogicForUser(string objectId)
	{
		if (ParseManager.user.userData.ObjectId == objectId)
		{
			return playerCar;
		}
		if (!PlayersCars.ContainsKey(objectId))
		{
			return null;
		}
		return PlayersCars[objectId];
	}

	/// <summary>
	/// Returns two levels below and two above, skipping level itself and shifted to stay in range.
	/// Example: level 5 gives 3,4,6,7; level 0 gives 1,2,3,4; level 1 gives 0,2,3,4; with maxLevel
	/// 10, level 10 gives 6,7,8,9.
	/// </summary>
	private int[] GetLevelsForSpecialVehicles(int level)
	{
		if (_specialLevelsCache.ContainsKey(level))
		{
			return _specialLevelsCache[level];
		}

		int[] result = new int[4];
		int shift = 0;
		if (level < 2)
		{
			shift += (2 - level);
		}
		if (level > map.maxLevel - 2)
		{
			shift -= (level - (map.maxLevel - 2));
		}

		for (int i = 0 , count = 4; i < count; i++)
		{
			int newLevel = level - 2 + i;
			newLevel += shift;
			if (newLevel >= level)
			{
				newLevel++;
			}
			result[i] = newLevel;
		}
		_specialLevelsCache.Add(level , result);
		return result;
	}

	private void ShowPlayersOnLevel(int level)
	{
		// Levels at or above maxLevel are skipped; friends on maxLevel are shown on the level
		// below by GetFriendsOnLevel.
		if (level >= map.maxLevel)
		{
			return;
		}
		if (!VehicleDatabase.Instance.areFriendsVehiclesLoaded)
		{
			return;
		}

		// This level's slot (0 to 3) among the emergency-vehicle levels around the player, or -1
		// when the car isn't broken or the level isn't one of them.
		int indexBroken = -1;
		if (playerCar.IsBroken)
		{
			int[] levels = GetLevelsForSpecialVehicles(ParseManager.user.GetData< int >("gameplayLevel"));
			indexBroken = Array.IndexOf(levels , level);
		}

		string[] fbIds = GetFriendsOnLevel(level);
		List< PlayerData > players = PlayerData.Build(fbIds).ToList();
		// While logged out, GetFriendsOnLevel returns nothing, so the local player is added from
		// their own user data on their level.
		if (!FB.IsLoggedIn && ParseManager.user.GetData< int >("gameplayLevel") == level)
		{
			players.Add(new PlayerData(ParseManager.user.userData));
		}

		List< PlayerData > finalPlayerList;
		if (BotsManager.Instance.Bots.Count > 0)
		{
			List< PlayerData > botPlayers = PlayerData.Build(BotsManager.Instance.Bots.Where(p => p.Get< int >("gameplayLevel") == level)).ToList();
			finalPlayerList = players.Concat(botPlayers.ToArray()).ToList();
		}
		else
		{
			finalPlayerList = players;
		}

		// The sort puts the local player first, then the others by vehicle cost, highest first.
		// Only the first entry gets a car; the whole list goes to its marker.
		finalPlayerList.Sort();
		if (finalPlayerList.Count <= 0 && indexBroken < 0)
		{
			return;
		}

		// Only Facebook ids are tracked, and only for levels that have occupants or an emergency
		// vehicle.
		TrackOvertakes(level , fbIds);

		// The cell starts hidden and is shown again at the SetActiveCell call below only when a
		// car is placed on it.
		Cell point = InitCell(level);
		if (point == null)
		{
			return;
		}

		// If the leader was last recorded on a lower level, prevLevel becomes level - 1 so the car
		// drives in from the previous cell; otherwise the car is placed directly.
		int prevLevel = -1;
		if (finalPlayerList.Count > 0 && !string.IsNullOrEmpty(finalPlayerList[0].ObjectId))
		{
			if (previousLevels.ContainsKey(finalPlayerList[0].ObjectId) && previousLevels[finalPlayerList[0].ObjectId] < level)
			{
				prevLevel = level - 1;
			}
		}
		Cell prevPoint = map.GetCellForLevel(prevLevel);

		// Entries without an ObjectId are skipped because they can't be keyed.
		foreach (PlayerData pd in finalPlayerList)
		{
			if (string.IsNullOrEmpty(pd.ObjectId))
			{
				continue;
			}
			if (previousLevels.ContainsKey(pd.ObjectId))
			{
				previousLevels[pd.ObjectId] = level;
			}
			else
			{
				previousLevels.Add(pd.ObjectId , level);
			}
		}
		bool isPlayerLevel = false;
		bool pending = false;
		CarLogic carScript = null;
		MapLocationAvatar markerScript = null;
		if (finalPlayerList.Count > 0)
		{
			if (FB.IsLoggedIn)
			{
				isPlayerLevel = finalPlayerList[0].FbId == AccessToken.CurrentAccessToken.UserId;
			}
			else
			{
				isPlayerLevel = finalPlayerList[0].ObjectId == ParseManager.user.userData.ObjectId;
			}

			if (ChallengeController.Instance.Manager.PendingOpponents.Contains(finalPlayerList[0].ObjectId))
			{
				pending = true;
			}
			// For the local player these return the shared playerCar and playerAvatar instead of
			// spawning new objects.
			carScript = InitCarLogic(point , prevPoint , finalPlayerList[0].BrokenVehicles , isPlayerLevel);
			markerScript = InitMapLocationAvatar(carScript , isPlayerLevel);
		}
		CarLogic special = null;
		if (indexBroken >= 0)
		{
			special = InitSpecialVehicle(point , indexBroken , level);
		}

		// Dictionary.Add throws on a duplicate level, so ClearAll must run before the per-level
		// loop.
		if (special != null)
		{
			specialCars.Add(level , special);
		}

		if (carScript != null)
		{
			// The local player's car keeps its own vehicle selection.
			if (!isPlayerLevel)
			{
				carScript.SelectCar(finalPlayerList[0].VehicleId , map.useSnow , false , pending);
			}

			point.SetActiveCell(map.ShouldShowCellForLevel(level , carScript));
			if (isPlayerLevel)
			{
				markerScript.Bounce();
			}
			else
			{
				avatars.Add(level , markerScript);
				cars.Add(level , carScript);
			}

			if (!string.IsNullOrEmpty(finalPlayerList[0].ObjectId))
			{
				PlayersCars.Add(finalPlayerList[0].ObjectId , carScript);
			}

			markerScript.InitWithPlayers(finalPlayerList.ToArray());
			// UserFbId falls back to the ObjectId when there is no usable Facebook id.
			if (string.IsNullOrEmpty(finalPlayerList[0].FbId) || finalPlayerList[0].FbId == "N/A")
			{
				markerScript.UserFbId = finalPlayerList[0].ObjectId;
				carScript.UserFbId = finalPlayerList[0].ObjectId;
			}
			else
			{
				markerScript.UserFbId = finalPlayerList[0].FbId;
				carScript.UserFbId = finalPlayerList[0].FbId;
			}

			// When an emergency vehicle stands on this level, the car model and its fly image are
			// hidden; otherwise both are shown again, since the pooled car may keep its last
			// state.
			if (indexBroken >= 0 && special != null)
			{
				carScript.car.SetActive(false);
				if (carScript.FlyImage != null)
				{
					carScript.FlyImage.gameObject.SetActive(false);
				}
			}
			else
			{
				carScript.car.SetActive(true);
				if (carScript.FlyImage != null)
				{
					carScript.FlyImage.gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Returns nothing while logged out. For the last playable level, friends on maxLevel are
	/// appended; with maxLevel 20, level 19 also lists level-20 friends.
	/// </summary>
	private string[] GetFriendsOnLevel(int level)
	{
		if (!FB.IsLoggedIn)
		{
			return new string[0];
		}

		string[] fbUsers = FacebookController.GetFriendsOnLevel(level);
		if (level + 1 == map.maxLevel)
		{
			string[] fbUsersNextLevel = FacebookController.GetFriendsOnLevel(level + 1);
			fbUsers = fbUsers.Concat(fbUsersNextLevel).ToArray();
		}
		return fbUsers;
	}

	private Cell InitCell(int level)
	{
		Cell point = map.GetCellForLevel(level);
		if (point == null)
		{
			return null;
		}
		point.SetActiveCell(false);
		return point;
	}

	/// <summary>
	/// The marker is spawned under carParent as the first sibling, then reparented to the car's
	/// markerPosition and made to follow it with no offset.
	/// </summary>
	private MapLocationAvatar InitMapLocationAvatar(CarLogic carScript , bool isPlayerLevel = false)
	{
		if (isPlayerLevel)
		{
			return playerAvatar;
		}

		Transform spawnedMapLocObject = PoolBoss.Spawn(imagePrefab , carParent.transform.position , Quaternion.identity , carParent);
		spawnedMapLocObject.localScale = Vector3.one;
		spawnedMapLocObject.SetAsFirstSibling();
		MapLocationAvatar markerScript = spawnedMapLocObject.GetComponent< MapLocationAvatar >();
		markerScript.transform.SetParent(carScript.markerPosition);
		markerScript.GetComponent< TargetFollower >().target = carScript.markerPosition;
		markerScript.GetComponent< TargetFollower >().offset = Vector3.zero;
		carScript.SetMarker(markerScript);
		return markerScript;
	}

	/// <summary>
	/// The car moves from prevPoint unless there is no previous cell, it is the same cell, or that
	/// cell is marked skip; then it is placed directly.
	/// </summary>
	private CarLogic InitCarLogic(Cell point , Cell prevPoint , List< ParseUserData.BrokenVehicle > brokenVehicles , bool isPlayerLevel = false)
	{
		if (isPlayerLevel)
		{
			return playerCar;
		}

		Transform spawnedCarObj = PoolBoss.Spawn(carPrefab , carParent.transform.position , Quaternion.identity , carParent);
		spawnedCarObj.localScale = Vector3.one;
		CarLogic carScript = spawnedCarObj.GetComponent< CarLogic >();
		carScript.RandomFly = false;
		if (prevPoint == null || prevPoint == point || prevPoint.skip)
		{
			carScript.SetPos(point);
		}
		else
		{
			carScript.Move(point , prevPoint);
		}
		carScript.flyTarget = flyVehiclesTarget;
		carScript.brokenVehicles = brokenVehicles;
		return carScript;
	}

	/// <summary>
	/// Slots 0 and 3, the outermost levels, get police cars, slot 1 a fire truck and slot 2 an
	/// ambulance. Vehicles above the player's level face the opposite way.
	/// </summary>
	private CarLogic InitSpecialVehicle(Cell point , int index , int level)
	{
		Transform spawnedCarObj = null;
		if (index == 0 || index == 3)
		{
			spawnedCarObj = PoolBoss.Spawn(policePrefab , carParent.transform.position , Quaternion.identity , carParent);
		}
		else if (index == 1)
		{
			spawnedCarObj = PoolBoss.Spawn(firetruckPrefab , carParent.transform.position , Quaternion.identity , carParent);
		}
		else if (index == 2)
		{
			spawnedCarObj = PoolBoss.Spawn(ambulancePrefab , carParent.transform.position , Quaternion.identity , carParent);
		}
		spawnedCarObj.localScale = Vector3.one;
		CarLogic carScript = spawnedCarObj.GetComponent< CarLogic >();
		carScript.RandomFly = false;
		carScript.oppositeDirection = level > ParseManager.user.GetData< int >("gameplayLevel");
		carScript.SetPos(point);
		carScript.flyTarget = flyVehiclesTarget;
		carScript.useSnow = map.useSnow;
		carScript.TryAnimate();
		return carScript;
	}

	/// <summary>
	/// A friend seen below the player who was ahead counts as overtaken and joins behind. One seen
	/// above who was behind counts as having overtaken and joins ahead. One on the player's level
	/// joins behind only if in neither list. Example: a stored-ahead friend now on level 3 with the
	/// player on 5 moves to behind.
	/// </summary>
	public void TrackOvertakes(int level , string[] friends)
	{
		int playerLevel = ParseManager.user.GetData< int >("gameplayLevel");
		if (level < playerLevel)
		{
			foreach (string id in friends)
			{
				if (_friendsAhead.Contains(id))
				{
					_friendsAhead.Remove(id);
					_wereOvertaken.Add(id);
				}
				if (!_friendsBehind.Contains(id))
				{
					_friendsBehind.Add(id);
				}
			}
		}
		if (level > playerLevel)
		{
			foreach (string id in friends)
			{
				if (_friendsBehind.Contains(id))
				{
					_friendsBehind.Remove(id);
					_haveOvertook.Add(id);
				}
				if (!_friendsAhead.Contains(id))
				{
					_friendsAhead.Add(id);
				}
			}
		}
		if (level == playerLevel)
		{
			foreach (string id in friends)
			{
				if (!_friendsAhead.Contains(id) && !_friendsBehind.Contains(id))
				{
					_friendsBehind.Add(id);
				}
			}
		}
	}

	/// <summary>
	/// Replaces both lists with the stored positions, so it must run before the per-level loop.
	/// </summary>
	public void GetOvertakesData()
	{
		string[] behind;
		string[] ahead;
		ParseManager.user.GetRelativeFriendsPositions(out behind , out ahead);
		_friendsBehind = behind.ToList();
		_friendsAhead = ahead.ToList();
	}

	/// <summary>
	/// Saves the new positions and fires the Overtake event only if the player passed someone. It
	/// then empties all four lists so the next rebuild starts from storage.
	/// </summary>
	public void CheckOvertakes()
	{
		ParseManager.user.SetRelativeFriendsPositions(_friendsBehind.ToArray() , _friendsAhead.ToArray());
		if (_wereOvertaken.Count > 0)
		{
			new SMEvents.Overtake().FireEvent();
		}
		_wereOvertaken.Clear();
		_haveOvertook.Clear();
		_friendsAhead.Clear();
		_friendsBehind.Clear();
	}

	/// <summary>
	/// Only spawned cars are checked; playerCar is not in this dictionary.
	/// </summary>
	public void CheckForOverlapping()
	{
		foreach (KeyValuePair< int , CarLogic > kvp in cars)
		{
			kvp.Value.CheckForOverlap();
		}
	}

	/// <summary>
	/// Levels run from 0 to maxLevel inclusive.
	/// </summary>
	public void UpdateChallengeMarkersPositions()
	{
		for (int level = 0; level <= map.maxLevel; level++)
		{
			UpdateChallengeMarkerPosition(level);
		}
	}

	public void UpdateChallengeMarkerPosition(int level)
	{
		ChallengeMarker marker = ChallengeController.Instance.GetMarkerForLevel(level);
		if (marker == null)
		{
			return;
		}

		Cell flag = map.GetCellForLevel(level);
		CarLogic carLogic = null;
		if (cars.ContainsKey(level))
		{
			carLogic = cars[level];
		}
		// The player's car replaces any spawned car on the map's current level; a level with
		// neither passes null.
		if (map.currentLevel == level)
		{
			carLogic = playerCar;
		}
		marker.SetMarkerPosition(flag , carLogic);
	}

	/// <summary>
	/// Order matters: the clear must precede the loop's Dictionary.Add calls, the stored positions
	/// must load before tracking, and saving, sorting and overlap checks need every level placed.
	/// </summary>
	public void UpdateLocations()
	{
		if (!VehicleDatabase.Instance.areFriendsVehiclesLoaded)
		{
			return;
		}

		ClearAll();
		map.UpdateCells();
		GetOvertakesData();
		for (int i = 0; i <= map.maxLevel; i++)
		{
			ShowPlayersOnLevel(i);
		}
		CheckOvertakes();
		map.SortObjects();
		CheckForOverlapping();
	}

	/// <summary>
	/// Any pending retry is cancelled, then retried every 0.2 seconds until friend vehicles are
	/// loaded. Invoke uses the method name as a string, so a rename must update both strings.
	/// </summary>
	public void UpdateFriendsLocations()
	{
		Logger.Log(">>---> MapLocationManager.UpdateFriendsLocations() called");
		CancelInvoke("UpdateFriendsLocations");
		if (carParent == null)
		{
			return;
		}
		if (!VehicleDatabase.Instance.areFriendsVehiclesLoaded)
		{
			Invoke("UpdateFriendsLocations" , 0.2f);
			return;
		}
		UpdateLocations();
		UpdateChallengeMarkersPositions();
	}

	public void UpdateBotsLocations()
	{
		Logger.Log(">>---> MapLocationManager.UpdateBotsLocations() called");
		UpdateLocations();
		UpdateChallengeMarkersPositions();
	}

	public void UpdatePlayerLocation()
	{
		// Scales the avatar by the inverse of its parent's x scale so its net scale stays 1.
		// Example: parent 0.5 gives 2; Abs keeps a mirrored parent from flipping it.
		playerAvatar.transform.localScale = Vector3.one * Mathf.Abs(1f / playerAvatar.transform.parent.localScale.x);
	}

	public void SetPlayerImage(Sprite image)
	{
		playerAvatar.mainAvatar.sprite = image;
		playerAvatar.mainAvatar.enabled = true;
	}
}
