using System;
using System.Collections.Generic;
using Localization;
using Parse;
using UnityEngine;

/// <summary>
/// One achievement: the statistics it watches, its rule over them and its coin reward. The rule
/// answers 1 or more when earned, otherwise the progress from 0 to 1; it reads the statistics of
/// UserData, or of the player when UserData is null.
/// </summary>
public class Achievement
{
	public string Id;
	/// <summary>Localization id of the title; Name is its text.</summary>
	public string NameStringId;
	public string DescriptionStringId;
	public int Reward;
	/// <summary>The rule gives a progress between 0 and 1 worth showing, not only 0 or 1.</summary>
	public bool HasProgress;
	/// <summary>GameplayStatistics ids whose change makes the rule worth checking again.</summary>
	public List<string> StatsOfInterest = new List<string>();
	public Func<Achievement, float> CheckRule = a => 0f;
	public bool Unlocked;
	/// <summary>The player data whose statistics the rule reads; null means the player's own.</summary>
	public ParseObject UserData;

	private Sprite _image;

	/// <summary>
	/// The title in the current language; the id itself until the localization is loaded or when
	/// it has no text for the id.
	/// </summary>
	public string Name
	{
		get
		{
			LocalizationManager localization = Singleton<LocalizationManager>.Instance;
			if (localization != null && localization.IsLocalizationLoaded)
			{
				string localized = localization.GetLocalizedString(NameStringId);
				if (!string.IsNullOrEmpty(localized))
				{
					return localized;
				}
			}
			return NameStringId;
		}
	}

	/// <summary>
	/// The icon, from Resources at AchievementManager.AchievementResourcesPath + Id.
	/// </summary>
	public Sprite Image
	{
		get
		{
			if (_image == null)
			{
				_image = Resources.Load<Sprite>(AchievementManager.AchievementResourcesPath + Id);
			}
			return _image;
		}
	}

	/// <summary>
	/// Achievements are equal by Id, so a list of one player's owned achievements can be matched
	/// (Contains) against a list declared afresh.
	/// </summary>
	public override bool Equals(object obj)
	{
		Achievement other = obj as Achievement;
		return other != null && other.Id == Id;
	}

	public override int GetHashCode()
	{
		return Id == null ? 0 : Id.GetHashCode();
	}
}
