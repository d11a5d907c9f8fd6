using PopupType = Popup.PopupType;
using System.Collections.Generic;
using Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popups as the inspector built them: each is an object with its Popup subclass, a Root that
/// Show and Hide scale, a Title, and Close and Confirm buttons bound to the popup's handlers. They
/// start inactive: Show activates them.
/// </summary>
public static class Popups
{
	public static T Create<T>(Transform parent, string name, PopupType type, string title, System.Action<T, Transform> build = null) where T : Popup
	{
		var go = Ui.Go(name, parent);
		var popup = go.AddComponent<T>();
		popup.type = type;
		popup.scale = 1f;
		popup.root = (RectTransform)Ui.Go("Root", go.transform).transform;
		if (title != null) Ui.Label(popup.root, "Title", title);
		build?.Invoke(popup, popup.root);
		Ui.Fill(popup);
		go.SetActive(false);
		return popup;
	}

	/// <summary>The prefab of a popup, for PopupManager.popupsData: saved active, so a copy wakes
	/// when PopupManager instantiates it.</summary>
	public static PopupData Prefab<T>(string name, PopupType type, string title, System.Action<T, Transform> build = null, System.Action<T> afterFill = null) where T : Popup
	{
		return Data(type, Engine.BuildPrefab(() =>
		{
			var popup = Create(null, name, type, title, build);
			afterFill?.Invoke(popup);
			popup.gameObject.SetActive(true);
			return popup.gameObject;
		}));
	}

	public static PopupData Data(PopupType type, GameObject prefab) { return new PopupData { name = type.ToString(), type = type, prefab = prefab }; }

	/// <summary>PopupManager.popupsData: one prefab for each PopupType.</summary>
	public static PopupData[] Game()
	{
		var all = new List<PopupData>
		{
			Data(PopupType.Connecting, Engine.BuildPrefab(() => Active(Connection(null)))),
			Data(PopupType.Oops, Engine.BuildPrefab(() => Active(ConfirmPopup(null)))),
		};
		all.AddRange(ShopPopups.All());
		all.AddRange(ChallengePopups.All());
		return all.ToArray();
	}

	static GameObject Active(Popup popup)
	{
		popup.gameObject.SetActive(true);
		return popup.gameObject;
	}

	public static Button Close(Popup popup) { return Ui.Button(popup.root, "CloseButton", "Close", popup.OnCloseButtonPressed, "close"); }

	public static Button Confirm(Popup popup, string caption = "OK", string stringId = "ok")
	{
		return Ui.Button(popup.root, "ConfirmButton", caption, popup.OnConfirmButtonPressed, stringId);
	}

	/// <summary>A label whose text is a string id localized when the tables load.</summary>
	public static LocalizedText Localized(Transform parent, string name, string text)
	{
		return Ui.Label(parent, name, text).gameObject.AddComponent<LocalizedText>();
	}

	public static ConnectionPopup Connection(Transform parent)
	{
		return Create<ConnectionPopup>(parent, "ConnectionPopup", PopupType.Connecting, null, (p, root) =>
		{
			p.connectionLabel = Ui.Label(root, "ConnectionLabel", "Connecting", "connecting");
			p.dotsLabel = Ui.Label(root, "Dots", ".");
		});
	}

	public static ConfirmPopup ConfirmPopup(Transform parent)
	{
		return Create<ConfirmPopup>(parent, "ConfirmPopup", PopupType.Oops, null, (p, root) =>
		{
			p.image = Ui.Add<Image>(root, "Icon");
			p.titleLabel = Localized(root, "Title", "");
			p.captionLabel = Localized(root, "Caption", "");
			p.bigCaptionLabel = Localized(root, "BigCaption", "");
			p.closeButton = (RectTransform)Close(p).transform;
			p.loginButton = (RectTransform)Ui.Button(root, "LoginButton", null, p.OnConfirmButtonPressed).transform;
			Localized(p.loginButton, "Label", "Login");
			var confirm = Ui.Button(root, "ConfirmButton", null, p.OnConfirmButtonPressed);
			p.confirmButton = (RectTransform)confirm.transform;
			p.okText = Localized(confirm.transform, "OkText", "OK");
			p.getMoreText = Localized(confirm.transform, "GetMoreText", "Get more");
		});
	}

	static GameObject GridItemPrefab(string name)
	{
		return Ui.Prefab(name, go =>
		{
			var item = go.AddComponent<GridItem>();
			item.image = go.AddComponent<Image>();
			item.toggle = go.AddComponent<Toggle>();
			item.toggle.targetGraphic = item.image;
			item.toggle.onValueChanged.AddListener(_ => item.OnTogglePressed());
			Ui.Fill(item);
		});
	}

	public static PlayAsGuestFlagsPopup GuestFlags(Transform parent)
	{
		return GuestGrid<PlayAsGuestFlagsPopup>(parent, "Where are you from?", "FlagItem", (p, scroll, group) => { p.ListScroll = scroll; p.Group = group; });
	}

	public static PlayAsGuestAvatarsPopup GuestAvatars(Transform parent)
	{
		return GuestGrid<PlayAsGuestAvatarsPopup>(parent, "Choose your avatar", "AvatarItem", (p, scroll, group) => { p.ListScroll = scroll; p.Group = group; });
	}

	/// <summary>A sign-up grid: its scroll view with a four-column grid, the toggle group of its rows, confirm.</summary>
	static T GuestGrid<T>(Transform parent, string title, string itemName, System.Action<T, ScrollRect, ToggleGroup> set) where T : GridPopup
	{
		return Create<T>(parent, typeof(T).Name, PopupType.Oops, title, (p, root) =>
		{
			var scroll = Ui.Add<ScrollRect>(root, "List");
			p.list = scroll.content.gameObject.AddComponent<GridLayoutGroup>();
			p.list.constraintCount = 4;
			set(p, scroll, Ui.Add<ToggleGroup>(root, "Group"));
			p.listItemPrefab = GridItemPrefab(itemName);
			Confirm(p);
		});
	}

	/// <summary>The guest form: a nickname, and a male and a female avatar slot; pressing a slot
	/// opens the avatars of that gender (1 male, 0 female, as ParseUserData stores them).</summary>
	public static PlayAsGuestPopup Guest(Transform parent, SplashSelector splash)
	{
		return Create<PlayAsGuestPopup>(parent, "PlayAsGuestPopup", PopupType.Oops, "Play as guest", (p, root) =>
		{
			p.NicknameInput = Ui.Add<InputField>(root, "NicknameInput", i => i.characterLimit = 30);
			p.NicknameValidationText = Ui.Label(root, "NicknameValidationText", "");
			p.AvatarToggles = Ui.Add<ToggleGroup>(root, "AvatarToggles", g => g.allowSwitchOff = true);
			AvatarSlot(p.AvatarToggles.transform, "MaleAvatar", 1, splash);
			AvatarSlot(p.AvatarToggles.transform, "FemaleAvatar", 0, splash);
			p.AvatarValidationText = Ui.Label(root, "AvatarValidationText", "");
			var buttons = Ui.Go("Buttons", root);
			p.ConfirmButton = Ui.Button(buttons.transform, "ConfirmButton", "Play", p.OnConfirmButtonPressed, "play");
		});
	}

	static void AvatarSlot(Transform group, string name, int gender, SplashSelector splash)
	{
		var slot = Ui.Add<AvatarToggle>(group, name, a =>
		{
			a.Gender = gender;
			a.ToggleComponent = Ui.Add<Toggle>(a.transform, "Toggle", t => t.group = group.GetComponent<ToggleGroup>());
		});
		var button = slot.gameObject.AddComponent<Button>();
		Ui.Bind(button, () => splash.OnAvatarPressed(gender));
	}
}
