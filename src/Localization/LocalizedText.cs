using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace Localization {
public class LocalizedText : MonoBehaviour, ILocalizable {

	#region Private variables
	private bool _localizeCalled = false;
    private Text _textComponent;
    private string _text;

	#endregion

	#region Design-time variables

	// String properties
	public string StringId = string.Empty;

	// Overflow handling variables
	public OverflowActions OverflowAction;
	public int MaxLength;

	#endregion

	public enum OverflowActions {
		None,
		Trim
	}

	#region Accessor variables

	public Text TextComponent {
		get {
			if ( _textComponent == null ) {
				_textComponent = GetComponent <Text> ();
			}
			return _textComponent;
		}
	}

    /// <summary>
    /// Accessor for Text component during design
    /// </summary>
    /// <value>The text.</value>
    public string text {
        get {
            return _text;
        }
        set {
            _text = value;
            Localize(_text);
        }
    }

    public string LocaleId = string.Empty;
	#endregion

	#region Public functions

	/// <summary>
	/// Localize the specified StringId. This method should be used for string items update, or from external sources.
	/// </summary>
	/// <param name="stringId">String identifier.</param>
	public void Localize(string stringId) {

	    // An explicit per-label LocaleId overrides the manager's current locale; a blank one is
	    // treated as unset.
	    var localeId = string.IsNullOrEmpty(LocaleId.Trim()) ? Singleton< LocalizationManager >.Instance.Locale : LocaleId;
        Localize(stringId, localeId); 
	}

	
	public void ReplaceAndLocalize(string stringId, string substitution) {

	    var localeId = string.IsNullOrEmpty(LocaleId.Trim()) ? Singleton< LocalizationManager >.Instance.Locale : LocaleId;
        Localize(stringId, localeId, substitution); 
	}

	/// <summary>
	/// Localize the specified StringId, locale code, and possibly substituation.
	/// </summary>
	/// <param name="stringId">String identifier.</param>
	/// <param name="localeId">Language code.</param>
	public void Localize(string stringId, string localeId, string substitution = null) {

		// Get the string
        var result = null as string;

        // For non-game use this if statement is false most likely, so everything is localized from the manager
        if (Singleton< LocalizationManager >.Instance.CachedStrings.Contains(stringId)) {
            // Strings in CachedStrings come from PlayerPrefs first, so they can show before any
            // localization file has loaded.
            result = Singleton< LocalizationManager >.Instance.GetCachedString(stringId);
        }

        // Fetch string from the localization manager, if not found before
        if ( string.IsNullOrEmpty(result) ) {
            // Return if localization manager hasn't loaded any data yet (or the language)
            if (!Singleton< LocalizationManager >.Instance.IsLocalizationLoaded) {
                // Leaves the label's existing text unchanged until data is loaded or when the id
                // is missing.
                return;
            }
            result = Singleton< LocalizationManager >.Instance.GetLocalizedString(stringId, localeId);
            if (result == null) {
                return;
            }
        }
			
        
		
		// Substitute if needed
		if (substitution != null) {
			result = result.Replace("{x}", substitution);
		}

		// Update Text component on UI, if available
		if (TextComponent != null) {
			TextComponent.text = Trim(result);
		}

		// Mark that the first call went through
		_localizeCalled = true;
		// Stores the id so UpdateAll can re-localize this label after a locale switch.
		StringId = stringId;
	}

	#endregion

	#region Private functions

	/// <summary>
	/// Trim the specified stringToTrim.
	/// </summary>
	/// <param name="stringToTrim">String to trim.</param>
	private string Trim(string stringToTrim) {
		if (OverflowAction != OverflowActions.Trim) {
			return stringToTrim;
		}
		
		// Zero or negative MaxLength disables trimming with an error instead of cutting the
		// string.
		if (MaxLength <= 0) {
			Debug.LogError("Max string length should be >= 0 to apply trimming");
			return stringToTrim;
		}
		
		if (stringToTrim.Length <= MaxLength) {
			return stringToTrim;
		}
		
		// Keeps MaxLength characters and then appends "...", e.g. MaxLength 5 turns "Hello world"
		// into "Hello...".
		return stringToTrim.Substring(0, MaxLength) + "...";
	}

	/// <summary>
	/// Start this instance.
	/// If string Id is provided and the localization wasn't made already, do the localization
	/// </summary>
	void Start () {

		if (string.IsNullOrEmpty(StringId.Trim())) {
			return;
		}

		// Skips when text was already set from code before Start, so that id is not overwritten by
		// the design-time one.
		if (_localizeCalled) {
			return;
		}
        
		Localize(StringId);
	}

    public static void UpdateAll() {
        // Also finds inactive and not-yet-enabled labels, so hidden screens get the new language
        // too.
        var localizables = Resources.FindObjectsOfTypeAll<LocalizedText>();
        foreach ( var localized in localizables ) {
            localized.UpdateLocalizable();
        }
    }

    public void UpdateLocalizable() {
        Localize(StringId);
    }

	#endregion
}

}
