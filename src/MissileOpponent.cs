using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using Facebook.Unity;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Localization;

public class MissileOpponent : ListPopup {
	/// <summary>
	/// The layout displayed when the user is logged in.
	/// </summary>
	public GameObject LoggedInLayout;

	/// <summary>
	/// The Layout displayed when the user is a guest.
	/// </summary>
	public GameObject GuestLayout;

	/// <summary>
	/// The friends players Layout.
	/// </summary>
	public GameObject FriendsLayout;

	/// <summary>
	/// The random players Layout.
	/// </summary>
	public GameObject RandomsLayout;

	// Invite friends
	public GameObject InviteLayout;
	public GameObject FriendsListLayout;
	public InputField SearchInput;
	public Button SearchClearButton;
	// -------

	public bool AlterateItems;

	public bool AlterateGridItems;

	/// <summary>
	/// The confirm challenge button.
	/// </summary>
	public Button ConfirmButton;

	/// <summary>
	/// The black and white grayscale material for the challenge.
	/// </summary>
	public Material GrayscaleMaterial;

	/// <summary>
	/// The button graphics.
	/// </summary>
	public Graphic[] ButtonGraphics;

	/// <summary>
	/// The random players list.
	/// </summary>
	private ScrollRect _randomsList;

	/// <summary>
	/// The friends players list.
	/// </summary>
	private ScrollRect _friendsList;

	// Invite friends
	/// <summary>
	/// The list that contains data of the part of friends that can be challenged.
	/// 
	/// The user must reach to level X for a specific missile type
	/// </summary>
	private List<ListItem> _friendsItems = new List<ListItem>();

	/// <summary>
	/// The list that contains data of the random players that can be challenged.
	/// 
	/// The user must reach to level X for a specific missile type
	/// </summary>
	private List<ListItem> _randomItems = new List<ListItem>();
	// -------

	/// <summary>
	/// Limit the number of characters for the user's names.
	/// 
	/// Add '...' for the names that are longer than the limit
	/// </summary>
	public int NameMaxChars = 20;

	/// <summary>
	/// Saves the players that have been challenged
	/// </summary>
	private List<string> _challengedUsers = new List<string>();
	/// <summary>
	/// Saves the bot players that have been challenged
	/// </summary>
	private List<string> _challengedBotUsers = new List<string>();
	/// <summary>
	/// Saves the friends that have been chosen to be invited
	/// </summary>
	private List<string> _invitedUsers = new List<string>();

	/// <summary>
	/// Marks invitable-friend rows so presses can tell them apart from challengeable players by
	/// their parameter.
	/// </summary>
	private string _invitablePrefix = "invitable_";

	/// <summary>
	/// The parameter that desides which challenge have been chosen by the user in the missileshop
	/// </summary>
	private static ChallengePreset _challenge;

	/// <summary>
	/// The grid layout.
	/// </summary>
	private GridLayoutGroup _gridLayout;

	/// <summary>
	/// Refference to the challenge player price text.
	/// </summary>
	public Text ChallengePrice;

	/// <summary>
	/// Nothing reads or writes this flag.
	/// </summary>
	private bool _isChallengingBots;

	/// <summary>
	/// Sets the challenge chosen in the missile shop.
	/// </summary>
	/// <param name="challenge">Challenge.</param>
	public static void SetChallenge(ChallengePreset challenge)
	{
		_challenge = challenge;
	}

	/// <summary>
	/// Shows or hides the random players tab.
	/// </summary>
	/// <param name="isOn">If set to <c>true</c> is on.</param>
	public void SwitchRandom(bool isOn)
	{
		if(isOn)
		{
			RandomsLayout.SetActive(true);
		}
		else
		{
			RandomsLayout.SetActive(false);
		}
	}

	/// <summary>
	/// Shows or hides the friends tab.
	/// </summary>
	/// <param name="isOn">If set to <c>true</c> is on.</param>
	public void SwitchFriends(bool isOn)
	{
		if(isOn)
		{
			FriendsLayout.SetActive(true);
		}
		else
		{
			FriendsLayout.SetActive(false);
		}
	}

	// Invite friends
	public void SwitchInvite(bool enabled) {
		if (enabled) {
			InviteLayout.SetActive(true);
			FriendsListLayout.SetActive(false);
		} else {
			InviteLayout.SetActive(false);
			FriendsListLayout.SetActive(true);
		}
	}
	// -------

	/// <summary>
	/// Shows the invite layout for users not logged in to Facebook, fills the
	/// random and friends lists and opens the friends tab.
	/// </summary>
	/// <param name="showBlackout">If set to <c>true</c> show blackout.</param>
	public override void Show(bool showBlackout)
	{
		bool isLoggedInFacebook = false;

		// Check if is connected to facebook
		var facebookID = ParseManager.user.GetData<string>("playerFacebookId");
		// Counts as connected only when both the SDK session and a real stored Facebook id exist;
		// "N/A" means no link.
		if(FB.IsLoggedIn && !string.IsNullOrEmpty(facebookID) && facebookID != "N/A")
		{
			isLoggedInFacebook = true;
		}
		FriendsListLayout.SetActive(true);
		// Logged in facebook -> Show Challenge layout else Invite layout
		_friendsList = FriendsLayout.GetComponentInChildren<ScrollRect>();
		_randomsList = RandomsLayout.GetComponentInChildren<ScrollRect>();
		SwitchInvite(!isLoggedInFacebook);

		// Both lists are always built; the layout switch above only decides which one is visible.
		ShowForGuest(showBlackout);
		ShowForLoggedIn(showBlackout);

		// The friends tab opens first and the random tab starts hidden.
		SwitchFriends(true);
		SwitchRandom(false);
	}


	// Challenge loggedin user
	protected void ShowForLoggedIn(bool showBlackout)
	{
		var facebookID = ParseManager.user.GetData<string>("playerFacebookId");

		// Clear from previous Friends for logged in user
		_friendsItems.Clear();

		// Challenge friends
		var allFriends = Singleton<Ranks>.Instance.GetLastFriendsData().
			Where(
			d =>
				!ParseManager.user.IsBrokenVehicle(d) &&
				ParseManager.user.GetData<int>(d, "gameplayLevel") <
				Singleton<ChallengeController>.Instance.Map.maxLevel - _challenge.LevelsToBeat)
			.ToList();

		// Highest level first.
		allFriends.Sort(
			(a, b) => ParseManager.user.GetData<int>(b, "gameplayLevel").
		          CompareTo(ParseManager.user.GetData<int>(a, "gameplayLevel")));
		var indexCount = 0;
		for (int i = 0, count = allFriends.Count; i < count; i++)
		{
			var fbId = allFriends[i].Get<string>("playerFacebookId");
			// The player's own record is skipped, so the loop index can skip values in the shading
			// index.
			if(fbId == facebookID) continue;

			var photo = FacebookController.GetImageForId(fbId);
			var name = ParseManager.user.GetData<string>(allFriends[i], "playerName");
			
			var item = AddItemToList(allFriends[i], _friendsList, i, fbId, photo, name);
			_friendsItems.Add(item);

			if (AlterateItems)
			{
				AlterateItem(i, item, _friendsList);
			}

			if (AlterateGridItems)
			{
				AlterateGridItem(i, item, _friendsList);
			}
			indexCount = i;
		}
		// Invitable rows keep shading after the last index used, so the two groups alternate
		// without a break.
		indexCount++;

		// Challenge invitable friends
		var invitableList = FacebookController.GetInvitableFriends();
		for(int i = 0, count = invitableList.Count; i < count; i++)
		{
			var fbId = invitableList[i].id;
			var photo = invitableList[i].image;
			var name = invitableList[i].firstName + " " + invitableList[i].lastName;
			var item = AddItemToList(_friendsList, _friendsItems.Count, fbId, photo, name);
			_friendsItems.Add(item);

			if (AlterateItems)
			{
				AlterateItem(indexCount + i, item, _friendsList);
			}

			if (AlterateGridItems)
			{
				AlterateGridItem(indexCount + i, item, _friendsList);
			}
		}

		// Scrolling stays locked until OnShowComplete, which turns it back on only when this flag
		// is set.
		if (scrollToTop)
		{
			_randomsList.vertical = false;
			_friendsList.vertical = false;
			scrollToTop = false;
		}

		// Clear challanged users
		_challengedUsers.Clear();
		// Each opening starts with nothing selected, so the price begins at zero.
		_challengedBotUsers.Clear();

		// Calculate the cost
		ChallengePrice.text = (_challenge.CoinsPrice * _challengedUsers.Count).ToString("N0");

		// Call parrent show
		base.Show(showBlackout);

		// Makes OnShowComplete turn vertical scrolling back on for both lists.
		scrollToTop = true;

		_gridLayout = FriendsLayout.GetComponentInChildren<GridLayoutGroup>();
		if (AlterateGridItems)
		{
			UpdateItemsView(_gridLayout);
		}
	}

	/// <summary>
	/// Fills the random players list with the bots whose vehicle is not broken
	/// and whose level is low enough for the chosen challenge, highest level first.
	/// </summary>
	/// <param name="showBlackout">If set to <c>true</c> show blackout.</param>
	protected void ShowForGuest(bool showBlackout)
	{
		var facebookID = ParseManager.user.GetData<string>("playerFacebookId");

		// Clear from previous items for guest
		_randomItems.Clear();

		// Challenge random
		var allBots = Singleton<BotsManager>.Instance.Bots.Where(
			d =>
				!ParseManager.user.IsBrokenVehicle(d) &&
				ParseManager.user.GetData<int>(d, "gameplayLevel") <
				Singleton<ChallengeController>.Instance.Map.maxLevel - 1 - _challenge.LevelsToBeat)
			.ToList();
		allBots.Sort(
			(a, b) => ParseManager.user.GetData<int>(b, "gameplayLevel").
		          CompareTo(ParseManager.user.GetData<int>(a, "gameplayLevel")));

		for(int i = 0, count = allBots.Count; i < count; i++)
		{
			var fbId = allBots[i].Get<string>("playerFacebookId");
			// Skipped only for a logged-in player whose own id matches a bot record.
			if(Facebook.Unity.FB.IsLoggedIn && fbId == facebookID) continue;

			Sprite photo = null;

			// Records without a Facebook id look up the picture by their Parse object id instead.
			if (string.IsNullOrEmpty(fbId) || fbId == "N/A") {
				photo = FacebookController.GetImageForId(allBots[i].ObjectId);
			} else {
				photo = FacebookController.GetImageForId (fbId);
			}

			var name = Singleton<VehicleDatabase>.Instance.
				GetNameForUser(allBots[i], true);
			var item = AddItemToList(allBots[i], _randomsList, i, fbId, photo, name);
			_randomItems.Add(item);

			if (AlterateItems)
			{
				AlterateItem(i, item, _randomsList);
			}

			if (AlterateGridItems)
			{
				AlterateGridItem(i, item, _randomsList);
			}
		}

		if (scrollToTop)
		{
			_randomsList.vertical = false;
			_friendsList.vertical = false;
			scrollToTop = false;
		}

		// Clear challanged users
		_challengedUsers.Clear();
		_challengedBotUsers.Clear();

		// Calculate the cost
		ChallengePrice.text = (_challenge.CoinsPrice * (_challengedUsers.Count + _challengedBotUsers.Count)).ToString("N0");

		// Call parrent show
		base.Show(showBlackout);

		scrollToTop = true;
	}

	protected override void OnShowComplete()
	{
		base.OnShowComplete();

		if (scrollToTop)
		{
			if (this._randomsList != null)
			{
				this._randomsList.vertical = true;
			}

			if (this._friendsList != null)
			{
				this._friendsList.vertical = true;
			}
		}
	}

	/// <summary>
	/// Blocked on purpose: rows must name their target list, so use one of the overloads below.
	/// </summary>
	protected override ListItem AddItemToList(GameObject item)
	{
		Debug.LogError("Specify the exact list to add item. Look for method overload.");

		return null;

	}

	// Invite friends
	protected ListItem AddItemToList(ScrollRect list, int index, string invitableId, Sprite userPhoto, string userName)
	{
		var item = Instantiate(listItemPrefab);
		item.transform.SetParent(list.content.transform);
		item.transform.SetAsLastSibling();
		item.transform.localScale = Vector3.one;

		// In a two-column grid the content grows only for every second item, one row height per
		// pair: 5 items add 3 rows.
		if (!AlterateGridItems || index % 2 == 0)
		{
			var content = list.content.transform as RectTransform;
			content.sizeDelta = new Vector2(content.sizeDelta.x,
				content.sizeDelta.y + (item.transform as RectTransform).sizeDelta.y);
		}

		var component = item.GetComponent<ListItem>();
		component.owner = this;
		// The prefix marks this row as an invite; OnListItemPressed removes it again to get the
		// Facebook id.
		component.parameter = _invitablePrefix + invitableId;
		component.titleTop.text = Truncate(userName, NameMaxChars);
		component.title.text = Truncate(userName, NameMaxChars);
		component.titleBottom.text = string.Empty;
		component.image.sprite = userPhoto;
		component.toggle.isOn = false;

		// Rows without a picture hide the image so no empty frame is shown.
		if(component.image.sprite == null)//Not to keep mystery boxes in a player's friend list after logging in	
		{
			component.image.gameObject.SetActive(false);
		}
		else{
			component.image.gameObject.SetActive(true);
		}

		return component;
	}

	protected ListItem AddItemToList(ParseObject data, ScrollRect list, int index, string userFbId, Sprite userPhoto, string userName)
	{
		var item = Instantiate(listItemPrefab);
		item.transform.SetParent(list.content.transform);
		item.transform.SetAsLastSibling();
		item.transform.localScale = Vector3.one;

		if (!AlterateGridItems || index % 2 == 0)
		{
			var content = list.content.transform as RectTransform;
			content.sizeDelta = new Vector2(content.sizeDelta.x,
				content.sizeDelta.y + (item.transform as RectTransform).sizeDelta.y);
		}

		var component = item.GetComponent<ListItem>();
		component.flag.sprite = FlagsManager.Instance.
			GetFlagForUser(data);
		if(component.flag.sprite != null)
		{
			component.flag.gameObject.SetActive(true);
		}
		component.owner = this;
		component.parameter = data.ObjectId;
		component.titleTop.text = Truncate(userName, NameMaxChars);
		component.title.text = Truncate(userName, NameMaxChars);
		// Stored levels start at 0, so level 4 is shown as "Level 5".
		component.titleBottom.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("level") + " " + (data.Get<int>("gameplayLevel") + 1).ToString();
		component.image.sprite = userPhoto;
		component.toggle.isOn = false;

		if(component.image.sprite == null)//Not to keep mystery boxes in a player's friend list after logging in
		{
			component.image.gameObject.SetActive(false);
		}else{
			component.image.gameObject.SetActive(true);
		}
		return component;
	}

	/// <summary>
	/// Changes the color of the list item between dark and light shade they keep toggling based on the index value.
	/// </summary>
	public void AlterateItem(int index, ListItem item, ScrollRect list)
	{
		if (index % 2 == 0)
		{
			item.GetComponent<Image>().enabled = false;
		}
		else
		{
			item.GetComponent<Image>().enabled = true;
		}
	}

	public void AlterateGridItem(int index, ListItem item, ScrollRect list)
	{
		var row = (index / 2);
		if ((index + row) % 2 == 1)
		{
			item.GetComponent<Image>().enabled = false;
		}
		else
		{
			item.GetComponent<Image>().enabled = true;
		}
	}

	/// <summary>
	/// Updates the cell size of the grid: one column when a single item is active,
	/// two columns otherwise.
	/// </summary>
	/// <param name="list">List.</param>
	protected void UpdateItemsView(GridLayoutGroup list)
	{		
		// Checks if grid layout is one or more columns
		int childCount = 0;
		// Only rows not hidden by the search count when picking one or two columns.
		foreach (Transform child in list.transform)
		{
			if(child.gameObject.activeSelf) childCount++;
		}

		if (childCount == 1)
		{
			list.cellSize = new Vector2((list.transform as RectTransform).rect.width, list.cellSize.y);
			list.constraintCount = 1;
		}
		else
		{
			list.cellSize = new Vector2((list.transform as RectTransform).rect.width / 2f, list.cellSize.y);
			list.constraintCount = 2;
		}
	}

	/// <summary>
	/// Updates the color and grid items alteration between dark and light shade they keep toggling based on the index value.
	/// </summary>
	protected void UpdateGridItemsAlteration()
	{
		// Visible rows are reshaded from 0 so hidden ones leave no gap in the pattern.
		if(!AlterateGridItems && !AlterateItems) return;

		var j = 0;
		var items = _friendsList.GetComponentsInChildren<ListItem>();
		foreach(var item in items){

			if(!item.gameObject.activeSelf) continue;

			if (AlterateItems)
			{
				AlterateItem(j, item, _friendsList);
			}
			else if (AlterateGridItems)
			{
				AlterateGridItem(j, item, _friendsList);
			}

			j++;
		}
	}

	/// <summary>
	/// Starts the Facebook login via the game controller and shows this pop-up
	/// again when the login has finished.
	/// </summary>
	public void OnFacebookPressed()
	{
		var gameController = FindObjectOfType<GameController>();
		// Reopening after login is needed to rebuild the lists with the friends now available.
		gameController.OnLoginFinished = (result) => {
			// Close opponent and reopen again... that's required to show friends
			var popupController = FindObjectOfType<PopupManager>();
			popupController.PopupShow(PopupType.MissileOpponent);
		}; 

		gameController.OnLoginButtonPressed();
	}

	// -------

	/// <summary>
	/// Truncate the specified string based on the maxChars parameter.
	/// 
	/// Returns a string value that would fit in the maxChars limitation.
	/// 
	/// Eg: Truncate("hi_world", 2) => hi...
	/// </summary>
	/// <param name="value">String value.</param>
	/// <param name="maxChars">Max chars.</param>
	public static string Truncate(string value, int maxChars)
	{
		// A name within the limit is kept; a longer one is cut to maxChars and gets "...", so the
		// result can be 3 longer.
		return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
	}

	// Invite friends
	private void ShowClearButton()
	{
		RectTransform rt = SearchInput.transform as RectTransform;
		// The field shrinks by 125 wide to make room for the clear button; HideClearButton
		// restores 565.
		rt.sizeDelta = new Vector2(440f, 54f);
		SearchClearButton.gameObject.SetActive(true);
	}

	private void HideClearButton()
	{
		RectTransform rt = SearchInput.transform as RectTransform;
		rt.sizeDelta = new Vector2(565f, 54f);
		SearchClearButton.gameObject.SetActive(false);
	}

	public void OnSearchValueChanged(string input)
	{
		if (input.Length > 0)
		{
			ShowClearButton();
		}
		else
		{
			HideClearButton();
		}

		string shownName;
		// The input is escaped, so symbols match literally; this works as a case-insensitive
		// "contains" on the shown name.
		string matching = ".*" + Regex.Escape(input) + ".*";
		Regex rx = new Regex(matching, RegexOptions.IgnoreCase);
		foreach (var item in _friendsItems) {
			// Matches the truncated displayed name, so text beyond NameMaxChars cannot be found.
			shownName = item.title.text;
			if (rx.IsMatch(shownName))
			{
				item.gameObject.SetActive(true);
			}
			else
			{
				item.gameObject.SetActive(false);
			}
		}

		if(_gridLayout != null && AlterateGridItems)
		{
			UpdateItemsView(_gridLayout);
		}

		UpdateGridItemsAlteration();
	}

	public void OnCleanPressed()
	{
		// Setting the text fires the value-changed handler, which hides the button and shows every
		// row again.
		SearchInput.text = string.Empty;
	}
	// -------
	/// <summary>
	/// Adds or removes the pressed item's user to or from the invited,
	/// challenged bot or challenged player list and updates the price.
	/// </summary>
	/// <param name="item">Item.</param>
	public override void OnListItemPressed(ListItem item)
	{
		// Invite friends
		if (item.parameter.StartsWith(_invitablePrefix, System.StringComparison.Ordinal))
		{
			var length = _invitablePrefix.Length;
			var fbId = item.parameter.Substring(length, item.parameter.Length - length);

			if (item.toggle.isOn && !_invitedUsers.Contains(fbId))
			{
				_invitedUsers.Add(fbId);
			}
			
			if (!item.toggle.isOn && _invitedUsers.Contains(fbId))
			{
				_invitedUsers.Remove(fbId);
			}
		}
		else
		{
			// Parameters shorter than 3 characters are treated as bot ids; longer ones are player
			// object ids.
			if(item.parameter.Length < 3)//bot check
			{
				if (item.toggle.isOn && !_challengedBotUsers.Contains(item.parameter))
				{
					_challengedBotUsers.Add(item.parameter);
				}
				
				if (!item.toggle.isOn && _challengedBotUsers.Contains(item.parameter))
				{
					_challengedBotUsers.Remove(item.parameter);
				}
			}else{
				if (item.toggle.isOn && !_challengedUsers.Contains(item.parameter))
				{
					_challengedUsers.Add(item.parameter);
				}
				
				if (!item.toggle.isOn && _challengedUsers.Contains(item.parameter))
				{
					_challengedUsers.Remove(item.parameter);
				}
			}

			// Cost is the price times the people challenged, so 3 opponents at 50 show "150";
			// invites add nothing.
			ChallengePrice.text = (_challenge.CoinsPrice * 
				(_challengedUsers.Count + _challengedBotUsers.Count)).ToString("N0");
		}
	}

	/// <summary>
	/// Shows the profile pop-up for the pressed item's user.
	/// </summary>
	/// <param name="item">Item.</param>
	public override void OnListItemImagePressed(ListItem item)
	{
		ProfilePopup.ShowForUser(item.parameter);
	}

	/// <summary>
	/// Sends the challenges and invitations, or launches without opponents when none were chosen.
	/// </summary>
	public override void OnConfirmButtonPressed() 
	{
		base.OnConfirmButtonPressed();
		// Invite friends
		if (_challengedUsers.Count + _challengedBotUsers.Count <= 0 && _invitedUsers.Count <= 0)//No opponent
		{
			ChallengeController.Instance.OnNoOpponentsLaunch();
			return;
		}

		#region Helpers
		// The button stays locked and grey until EnableControls is called.
		ConfirmButton.interactable = false;
		foreach (var graphic in ButtonGraphics)
		{
			graphic.material = GrayscaleMaterial;
		}
		#endregion //Helpers

		if (_challengedUsers.Count + _challengedBotUsers.Count > 0)
		{		
			ChallengeController.Instance.OnChallengeTargetConfirm(_challengedUsers, _challengedBotUsers);
		}

		if (_invitedUsers.Count > 0)
		{
			FacebookController.InviteFriends(_invitedUsers);
			// Invites alone close every pop-up; when challenges were also sent the pop-up stays
			// open.
			if (_challengedUsers.Count + _challengedBotUsers.Count <= 0)
			{
				FindObjectOfType<PopupManager>().HideAllPopups();
			}
		}
	}

	/// <summary>
	/// Enables the confirm button and restores the button graphics.
	/// </summary>
	public void EnableControls()
	{
		ConfirmButton.interactable = true;
		foreach (var graphic in ButtonGraphics)
		{
			graphic.material = graphic.defaultMaterial;
		}
	}

	/// <summary>
	/// Asks the challenge controller to cancel the challenge.
	/// </summary>
	public override void OnCloseButtonPressed()
	{
		ChallengeController.Instance.OnChallengeCancelAttempt();
	}
}
