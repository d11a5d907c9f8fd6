using System.Linq;
using Localization;
using UnityEngine;

/// <summary>
/// Shows one of two objects by language: Second when the current locale is one of SecondLocales
/// (art with text in those languages, or laid out right to left), First otherwise.
/// LocalizationManager calls UpdateAll after it changes the locale.
/// </summary>
public class SwapTwoObjects : MonoBehaviour
{
	public GameObject First;
	public GameObject Second;
	public string[] SecondLocales = new string[0];

	void Start()
	{
		Swap();
	}

	public void Swap()
	{
		string locale = Singleton<LocalizationManager>.Instance.Locale;
		bool showSecond = SecondLocales != null && SecondLocales.Contains(locale);

		if (First != null)
		{
			First.SetActive(!showSecond);
		}
		if (Second != null)
		{
			Second.SetActive(showSecond);
		}
	}

	/// <summary>
	/// Swaps every SwapTwoObjects, inactive ones included, to the current locale.
	/// </summary>
	public static void UpdateAll()
	{
		foreach (var swap in Resources.FindObjectsOfTypeAll<SwapTwoObjects>())
		{
			swap.Swap();
		}
	}
}
