/*
 * Registers with OneSignal when the scene starts, passing notifications to an empty handler, and
 * saves the reported player ID to PlayerPrefs under "PlayerID".
 */
using UnityEngine;
using System.Collections.Generic;

public class InitPush : MonoBehaviour
{

    void Start()
    {
        OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification);
        OneSignal.GetIdsAvailable(IdsAvailable);
    }

    private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
    }

    void IdsAvailable(string playerID, string pushToken)
    {
        PlayerPrefs.SetString("PlayerID", playerID);
    }

}
