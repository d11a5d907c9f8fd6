/*
 * When no SplashSelector is in the scene, Start runs the startup sequence itself: service
 * initialization, quality check, downloads, game start, then the map background.
 */
using UnityEngine;

public class LoadingDummy : MonoBehaviour {

	void Start () {
        SplashSelector splashSelector = FindObjectOfType<SplashSelector>();
        if (splashSelector == null)
        {
            ParseManager.Init();
            StoreController.Init();
            QualityChanger.CheckQuality();
            FindObjectOfType<QuestionManager>().StartDownloading();
            FindObjectOfType<VehicleDatabase>().Load();
            FindObjectOfType<GameController>().StartDownloading();
            FindObjectOfType<GameController>().OnGameStart();
            FindObjectOfType<MapLogic>().CreateBackground();
        }
	}

}
