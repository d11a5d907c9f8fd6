/// <summary>
/// A label whose text comes from the localization tables: Localize shows the string with the
/// given id in the current language; UpdateLocalizable shows its own string again, for example
/// after the language changed.
/// </summary>
public interface ILocalizable
{
	void Localize(string stringId);
	void UpdateLocalizable();
}
