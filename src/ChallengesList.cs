/*
 * Holds the challenge presets and finds one by Id, falling back to the closest coins reward.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

// ReSharper disable once CheckNamespace
public class ChallengesList : MonoBehaviour
{
    public List<ChallengePreset> ChallengePresets = new List<ChallengePreset>();

    /// <summary>
    /// Ties keep the earliest preset, as the comparison is strict, and an empty list gives null.
    /// Example: rewards 100, 250 and 300 with coinsReward 270 pick 250, which is 20 away against
    /// 30.
    /// </summary>
    public ChallengePreset TryGetById(string id, int coinsReward)
    {
        ChallengePreset preset = ChallengePresets.FirstOrDefault(p => p.Id == id);
        if (preset==null)
        {
            Debug.LogWarning(name +": No preset with such a name. Trying to find the most similar in terms of reward.");
            int minReward=int.MaxValue;
            foreach (var challengePreset in ChallengePresets)
            {
                if (Mathf.Abs(challengePreset.CoinsReward - coinsReward) < minReward)
                {
                    minReward = Mathf.Abs(challengePreset.CoinsReward - coinsReward);
                    preset = challengePreset;
                }
            }
        }
        return preset;
    }
}
