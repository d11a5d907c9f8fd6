/// <summary>
/// The four gameplay power-ups, one button each in PowerupManager.
/// </summary>
public enum PowerupType
{
	Hint,
	Time,
	Skip,
	Remove
}
