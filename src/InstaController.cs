using UnityEngine;

public class InstaController : MonoBehaviour
{
    #region public interface

    public static void InstaSM()
    {
        OpenInstagramSM();
    }

    public static void InstaAS()
    {
        OpenInstagramAS();
    }

    #endregion

    #region internal implementation

    /// <summary>
    /// Opens the app profile through its URL scheme, and also opens the web profile when no more
    /// than 2 s of real time passed during that call.
    /// </summary>
    private static void OpenInstagramSM()
    {
        float time = Time.realtimeSinceStartup;
        Application.OpenURL("instagram://user/example_quiz_game");
        if (Time.realtimeSinceStartup - time <= 2f)
        {
            Debug.Log("Failed opening instagram app... opening in browser");
            Application.OpenURL("https://instagram.com/example_quiz_game");
        }
    }

    /// <summary>
    /// Same as OpenInstagramSM, for the second profile.
    /// </summary>
    private static void OpenInstagramAS()
    {
        float time = Time.realtimeSinceStartup;
        Application.OpenURL("instagram://user/example_game_maker");
        if (Time.realtimeSinceStartup - time <= 2f)
        {
            Debug.Log("Failed opening instagram app... opening in browser");
            Application.OpenURL("https://instagram.com/example_game_maker");
        }
    }

    #endregion
}
