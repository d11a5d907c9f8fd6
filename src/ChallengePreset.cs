using System;
using UnityEngine;

/// <summary>
/// One missile of the challenge shop, set in the scene's ChallengesList: its pictures, price,
/// damage, rewards and time limits. A new Challenge copies these values.
/// </summary>
[Serializable]
public class ChallengePreset
{
	public string Id;
	public string Name;
	/// <summary>Detail popup picture.</summary>
	public Sprite Picture;
	/// <summary>Picture on the challenge marker of the map.</summary>
	public Sprite Picture2;
	/// <summary>Picture in the missile shop list.</summary>
	public Sprite Picture3;

	public int CoinsPrice;
	public int CoinsReward;
	public int LivesDamage;
	public int VehicleDamageSeconds;
	public int HintsReward;
	public int DonutsReward;
	public int AvoidDonutsPrice;
	public int RecoveryDonutsPrice;
	public int SecondsPerQuestion;
	public int SecondsPerLevel;
	public int LevelsToBeat;
}
