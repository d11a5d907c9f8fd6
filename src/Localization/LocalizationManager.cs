using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Parse;
using WyrmTale;

namespace Localization {

	/// <summary>
	/// Persistent service that keeps the active-language list, the loaded text table for one locale
	/// and a small set of strings mirrored into PlayerPrefs.
	/// </summary>
	public class LocalizationManager : Singleton<LocalizationManager> {
		#region Variables and constants
		private List<LocalizationLanguage> _languagesList = new List<LocalizationLanguage>();
        /// <summary>
        /// Starts as "en"; it changes only after a locale loads, so a failed load keeps the
        /// previous value.
        /// </summary>
        private string _locale = "en";

        public static string LanguagesListClass = "LocalizationList";

		private LocalizationData _currentData;
		private bool _isLoadingLocalization;
		private bool _isLoadingLanguages;
		
		//url of web server
		private string _serverUrl;

		#endregion
		#region Accessor variables

		public List<LocalizationLanguage> LanguagesList {
			get { return _languagesList; }
		}

		public string Locale {
			get { return _locale; }
		}

		public LocalizationData CurrentData {
			get { return _currentData; }
		}

		public bool IsLoadingLocalization {
			get { return _isLoadingLocalization; }
		}

		public bool IsLocalizationLoaded {
			get { return _currentData != null;  }
		}

        /*
         * Cached string are used for explanation popup, to be able to display strings onthe same scene 
         * They are stored as normal string properties, not JSON, to be retrieved faster
         */
        public string[] CachedStrings = new string[] {"loading"};

		#endregion
		#region Language selection

		/// <summary>
		/// The Parse user data wins once it has loaded; before that the PlayerPrefs flag answers,
		/// defaulting to false when absent.
		/// </summary>
		public static bool IsLanguageSelected	{
			get
			{	// Fetch from the Parse, get it from Preferences if not available
			    if ( ParseManager.user.isDataLoaded ) {
			        return ParseManager.user.GetData< bool >("languageSelected");
			    } 
                return PlayerPrefs.GetInt("LocalizationSelected", 0) > 0;
			}
			set
			{	// Back to Parse & Prefs
				// Both stores are always written together so the answer stays the same whether or
				// not user data has loaded.
				if ( value == true ) {
				    ParseManager.user.SetData< bool >("languageSelected", true);
                    PlayerPrefs.SetInt("LocalizationSelected", 1);
                } else {
                    ParseManager.user.SetData< bool >("languageSelected", false);
                    PlayerPrefs.SetInt("LocalizationSelected", 0);
                }
			}
		}

		#endregion
		#region Server hosting relative path

		protected string ServerUrl {
			get { 
				if (string.IsNullOrEmpty(_serverUrl)) {
					// Strips the "/parse" endpoint suffix so relative file URLs returned by the
					// cloud function resolve against the bare host root.
					_serverUrl = ParseClient.CurrentConfiguration.Server.Replace("/parse/", string.Empty).Replace("/parse", string.Empty);
				}
				return _serverUrl;
			}
		}

		#endregion

		#region Initialization

		/// <summary>
		/// We create a DontDestroy localization manager instance.
		/// </summary>
		void Start () {
			// A second instance destroys only this component, not its GameObject.
			if (LocalizationManager.Instance != this) {
				Destroy (this);
			}

			// Runs even when this is a duplicate, since Destroy takes effect only at the end of
			// the frame.
			DontDestroyOnLoad (this);

			//We load the languages list first
			LoadLanguagesList();
			StartCoroutine(WaitForUserDataLoad());
		}

		/// <summary>
		/// Waits For User Data Load, then sets the Locale to player's one or automaticaly detected one
		/// </summary>
		/// <returns>The for user data load.</returns>
		IEnumerator WaitForUserDataLoad() {
			// The saved language lives in user data, so the locale cannot be chosen before it
			// arrives, nor before the languages list that SetLocale checks it against.
			while(!ParseManager.user.isDataLoaded || _isLoadingLanguages) {
				yield return null;
			}	

            var localeId = ParseManager.user.GetData< string >("language");
		    if ( string.IsNullOrEmpty(localeId) ) {
		        // With no saved language, the current locale (initially "en") is loaded.
		        localeId = Locale;
		    }

			//We set the Locale on the fetched user-data, which somewhat depends on language fetching
			SetLocale(localeId);
		}

		#endregion
		#region Loading and parsing

		/// <summary>
		/// Loads the languages list from the server
		/// </summary>
		public void LoadLanguagesList( ) {
            StartCoroutine(LoadLanguagesListCoroutine());
		}

		/// <summary>
		/// Coroutine for loading and parsing languages.
		/// </summary>
		/// <returns>The languages list.</returns>
		IEnumerator LoadLanguagesListCoroutine() {
			_isLoadingLanguages = true;
			var query = ParseObject.GetQuery(LanguagesListClass);
			query = query.OrderBy("sort");
			// The server filters on "active" and the loop checks it again, so an inactive row
			// never enters the list.
			query = query.WhereEqualTo("active", true);
            var task = query.FindAsync();
        
            while (!task.IsCompleted) {
                yield return null;
            }
            _isLoadingLanguages = false;

            // On failure the previous list is kept unchanged.
            if (task.IsFaulted || task.IsCanceled) {
                Debug.LogError (task.Exception);
                yield break;
            }

            // Cleared only after a successful query so readers never see an empty list while the
            // query runs.
            LanguagesList.Clear();
            
            foreach( var language in task.Result ) {
                
                if ( !language.Get<bool>("active") ) {
                    continue;
                }
                
                LanguagesList.Add(new LocalizationLanguage(language));
            }
		}

		/// <summary>
		/// Load the specified localization Id.
		/// </summary>
		/// <param name="localeId">Locale identifier.</param>
		/// <param name="onLoaded">On loaded.</param>
		/// <param name="onError">On error.</param>
		private void Load( string localeId, Action onLoaded = null, Action onError = null ) {
			StartCoroutine(LoadCoroutine(localeId, onLoaded, onError));
		}

		/// <summary>
		/// Loads the language. 
		/// This includes local file version checking, remote file version checking, compare versions, update file if needed, 
		/// </summary>
		/// <returns>The <see cref="System.Collections.IEnumerator"/> object.</returns>
		/// <param name="localeId">Language id for a chosen language.</param>
		IEnumerator LoadCoroutine(string localeId, Action onLoaded = null, Action onError = null) {
			
			// Only one load runs at a time; a second request is dropped without calling either
			// callback.
			if (_isLoadingLocalization) {
				Debug.LogError("Is loading already");
				yield break;
			}

			_isLoadingLocalization = true;

			/*
			 * 1. First, load the local file if it exists, and get the version in JSON
			 */
            var version = 0;

			// We can load JSON from files, to get the version
			JSON json = null;
			// Each locale has its own cache file, e.g. "localization_de" under the persistent data
			// path.
			var path = Application.persistentDataPath + "/localization_" + localeId;
			if (File.Exists(path)) {
				json = new JSON();
				json.serialized = File.ReadAllText(path);
				// A missing or unparsable version leaves 0, so any remote version of 1 or higher
				// triggers a download.
				int.TryParse(json.ToString("version"), out version);
			}
			
			/*
			 * 2. Query remote server to get the new version and file URL, if the version is newer
			 */
			var task = ParseCloud.CallFunctionAsync<IDictionary<string, object>>("getLocalization", 
			                                                                     new Dictionary<string, object>() { {"localeId", localeId}, {"version", version} });
			
			while (!task.IsCompleted) {
				yield return null;
			}
			
			if (task.IsFaulted || task.IsCanceled) {
				Debug.LogError(task.Exception);
				_isLoadingLocalization = false;
                if ( onError != null ) {
                    onError();
                }
				yield break;
			}

            var remoteVersion = 0;
			var remoteUrl = string.Empty;
            // Both keys must be present; otherwise remoteVersion stays 0 and remoteUrl empty,
            // which falls back to the cached file.
            if ( task.Result.ContainsKey("version") && task.Result.ContainsKey("url") ) {
                // The version is expected as a string; a non-string value makes this cast throw.
                Int32.TryParse((string)task.Result["version"], out remoteVersion);
                remoteUrl = (string)task.Result["url"];
            }

            // A download happens only when the server offers a URL and a strictly newer version.
            if ( string.IsNullOrEmpty(remoteUrl) || remoteVersion <= version ) {
				// 3A. We have the newest version on LOCAL or there is no remote file, finish up
                Debug.Log("Use local or fallback");
				_isLoadingLocalization = false;

				// We have no version, so file has not been downloaded, break
				if (json == null) {
					Debug.LogError("Failed loading local or remote localization file");

                    if (onError != null) {
                        onError();
                    }
					yield break;
				}

                ParseJSON(json, onLoaded);
				yield break;
			}

			/*
			 * 3B. We have some remote version, so we should fetch the file
			 * 4B. We should re-write existing file
			 */
			var fullUrl = ServerUrl + remoteUrl;
			using (WWW www = new WWW(fullUrl)) {
				yield return www;

				// The cache is overwritten only on a successful download; on error json keeps the
				// cached copy, so the older version is still parsed.
				if (string.IsNullOrEmpty (www.error)) {
                    json = new JSON();
					json.serialized = www.text;
					File.WriteAllText(path, json.serialized);
				} else {
					Debug.LogError(www.error);
				}
			}

			// 5B. PARSE JSON, finish up
		    _isLoadingLocalization = false;

            // Abort if failed
            if (json == null) {
                Debug.LogError("Failed loading local or remote localization file");
                _isLoadingLocalization = false;
                if (onError != null) {
                    onError();
                }
                yield break;
            }

			// JSON fetched, we should parse
			ParseJSON( json, onLoaded );
		}

		/// <summary>
		/// Parses the JSON. 
		/// </summary>
		/// <param name="json">Loaded LocalizationJSON.</param>
        private void ParseJSON(JSON json, Action onLoaded = null) {
            // NOTE: the reason we don't directly provide JSON to LocalizedManager, but re-write an object is
            // that for testing we might achieve a desired depth of localization, and have it without freezing
            // the game
            var loadedData = new LocalizationData();
            loadedData.LocaleCode = json.ToString("code");
            loadedData.LocaleTitle = json.ToString("title");
            loadedData.Version = json.ToInt("version");
            // Actually make dictionary from the JSON object
            loadedData.Items = json.ToJSON("items").fields.ToDictionary(k => k.Key, k => k.Value.ToString().Replace( "\\n", "\n" ));
			// Replaced only after the whole table is built, so readers never see a half-filled
			// table.
			_currentData = loadedData;
            if (onLoaded != null) {
                onLoaded();
            }
		}

		#endregion
		#region Retrival of localized strings: minimalistic service

		/// <summary>
		/// Gets the localized string for stringId, the current locale
		/// </summary>
		/// <returns>The localized string.</returns>
		/// <param name="stringId">String identifier.</param>
		public string GetLocalizedString(string stringId) {
		    return GetLocalizedString(stringId, Locale);
		}

        /// <summary>
        /// Gets the localized string for string Id and Locale Id.
        /// </summary>
        /// <returns>The localized string.</returns>
        /// <param name="stringId">String identifier.</param>
        /// <param name="localeId">Language code.</param>
        public string GetLocalizedString(string stringId, string localeId, bool cached = true ) {
            // NOTE: here we are using providing locale code to cover the issue with localization switching (as onLoaded might
            // be fired AFTER localization has been loaded)

			if (CurrentData == null) {
				Debug.LogError("Localization not loaded");
				return null;
			}

			// A mismatch only warns; the string is still taken from whatever locale is loaded.
			if (CurrentData.LocaleCode != localeId) {
				Debug.LogWarning("Loaded another localization than the requested one: loaded / requested - " + CurrentData.LocaleCode + " / " + localeId);
			}
		
			if (CurrentData.Items.ContainsKey(stringId)) {
				return CurrentData.Items[stringId];
			} else {
				Debug.LogWarning("Cannot find localized string with id " + stringId + " for locale " + localeId);
				return null;
			}
		}
		
		#endregion
		#region Locale setting & re-loading

		/// <summary>
		/// Sets the locale. First the old localization is cleared, a new one downloaded (in case of a miss or update), finish up with localization replacing 
		/// </summary>
		/// <param name="localeId">Locale identifier.</param>
        /// <param name="onComplete">On success loading.</param>
		public void SetLocale( string localeId, Action onComplete = null ) {
            Debug.Log("SET LOCALE");
            // An unknown code, or any code while the list is still loading, is replaced by the
            // current locale.
            if ( !LanguagesList.Any(l => l.Code == localeId) ) {
                localeId = Locale;
            }

            // The locale is committed only after a successful load, so Locale always matches the
            // last table loaded through here.
            Load(localeId, () => {
                _locale = localeId;
                LocalizedText.UpdateAll();
                SwapTwoObjects.UpdateAll();

                UpdateCachedStrings();

                if ( onComplete != null ) {
                    onComplete();
                }
                
            }, () => {
					// On failure the current locale is reloaded once; when it is the one that
					// failed, no retry happens and onComplete is never called.
					if ( Locale != localeId ) {
						SetLocale(Locale, onComplete);
					}
			});
		}

		#endregion
		#region Language picker & miscellaneous

		// Shows confirmation dialog. Yup, it's a separete method, but sometimes shortcuts are helpful
		public static void LanguagePrompt() {
			// Shortcut
			var popup = FindObjectOfType< PopupManager >();
			LanguagesListPopup.InitialShow = true;
			popup.PopupShow(PopupType.LocalizationListPopup);
		}

        public void UpdateCachedStrings() {
            foreach(var key in CachedStrings) {
                var value = GetLocalizedString(key);
                if ( string.IsNullOrEmpty(value) ) {
                    continue;
                }
                // Keys are prefixed "lc_", e.g. "loading" is stored as "lc_loading"; empty or
                // missing values leave the old cached entry.
                PlayerPrefs.SetString("lc_" + key, value);
            }
        }

        public string GetCachedString(string stringId) {
            if ( PlayerPrefs.HasKey("lc_" + stringId) ) {
                return PlayerPrefs.GetString("lc_" + stringId);
            }
            return null;
        }

		#endregion
	}


	#region Localization objects: Data and Languages

	/// <summary>
	/// Localization data, contained in a JSON
	/// </summary>
	public class LocalizationData {
		public string LocaleCode;
		public string LocaleTitle;
		public int Version;
		public Dictionary<string, string> Items;
	}


	/// <summary>
	/// Localization language.
	/// </summary>
	public class LocalizationLanguage {

		public readonly string ObjectId;
		public readonly string Code;
		public readonly string FlagCode;
		public readonly string Title;
		public readonly string TitleEnglish;
		public readonly int Version;
		
		// Locale constructor
		public LocalizationLanguage(string id, string code, string flagCode, string title, string titleEnglish, int version) {
			ObjectId = id;
			Code = code;
			FlagCode = flagCode;
			Title = title;
			TitleEnglish = titleEnglish;
			Version = version;
		}
		
		// PO Locale wrapper
		public LocalizationLanguage( ParseObject parseObject ) : 
		this(
			parseObject.ObjectId,
			parseObject.Get<string>( "code" ), 
			parseObject.Get<string>( "flagCode" ),
			parseObject.Get<string>( "title" ), 
			parseObject.Get<string>( "titleEnglish" ), 
			parseObject.Get<int>( "version" )
		) {}
	}
	#endregion


}
