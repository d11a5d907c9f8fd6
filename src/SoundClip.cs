/// <summary>
/// The game's sounds; SoundManager finds each clip by this type in its sounds list.
/// </summary>
public enum SoundClip
{
	MapMusic,
	LevelStart,
	ItemPress,
	ItemRelease,
	WrongAnswerPress,
	Error,
	HintUsed,
	ExtraTime,
	RemoveWords,
	CollectCoins,
	CoinsAnimation,
	Unlock,
	Notification,
	Explosion
}
