using Parse;
using Parse.Core.Internal;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Stores a reference to the single ParseManager instance, giving access to the cloud connection and the parse user data.
/// </summary>
public class ParseManager : MonoBehaviour
{

  public const int nrOfQuestions = 1998;
  /// <summary>
  /// The class whose rows are the players (ChallengeMaster looks opponents up in it).
  /// </summary>
  public const string USERS_CLASS_NAME = "PlayerData";
  private const int _wrongRange = 3;
  public static VoidDelegate onQuestionsPoolUpdated;
  private static ParseManager _instance;

  [SerializeField]
  private ParseUserData _parseUser;

  #region Singleton
  /// <summary>
  /// Returns the instance of ParseManager
  /// </summary>
  public static ParseManager instance
  {
    get
    {
      EnsureInitialization();
      return _instance;
    }
  }

  /// <summary>
  /// Ensures that ParseManager is initialized
  /// </summary>
  private static void EnsureInitialization()
  {
    if (_instance == null)
    {
      // Takes whichever ParseManager the scene holds; with none, the next line throws on the
      // missing object.
      _instance = FindObjectOfType<ParseManager>();
      // Keeps this object alive across scene loads so the cached reference stays valid.
      DontDestroyOnLoad(_instance.gameObject);
      instance.isStopped = false;
      // Challenges the server answers arrive as Challenge objects once the subclass is registered.
      ParseObject.RegisterSubclass<Challenge>();
    }
  }

  #endregion

  /// <summary>
  /// Is device connected to cloud
  /// </summary>
  public bool isConnected { get; private set; }
  /// <summary>
  /// Indicates if the operations on cloud should stop
  /// </summary>
  public bool isStopped { get; private set; }
  /// <summary>
  /// A connection to the cloud is in progress
  /// </summary>
  public static bool isCalling { get; private set; }

  /// <summary>
  /// Returns the parse user data stored by ParseManager
  /// </summary>
  public static ParseUserData user
  {
    get { return instance._parseUser; }
  }

  private void Start()
  {
    // A second copy can appear when a scene holding one is loaded again. Destroy(this) removes
    // only the component, not its game object.
    if(FindObjectsOfType<ParseManager>().Length > 1)
    {
      Debug.Log("Destroy one parse");
      Destroy(this);
    }

    EnsureInitialization();
  }

  /// <summary>
  /// Ensures the ParseManager instance is set up and kept across scenes
  /// </summary>
  public static void Init()
  {
    EnsureInitialization();

  }

  /// <summary>
  /// Does a call to the cloud to check if the data base can be accessed
  /// </summary>
  public void CheckConnection() {
    // Cleared first so a stale true is not read while the call is running.
    instance.isConnected = false;

    // Starts the call and returns before it ends, so isConnected stays false until the
    // continuation runs. Any fault or cancel leaves it false; only a completed "hello" call sets
    // it true.
    ParseCloud.CallFunctionAsync<string>("hello", new Dictionary<string, object>()).ContinueWith((t) => { isConnected = !t.IsFaulted && !t.IsCanceled; });
  }


}
