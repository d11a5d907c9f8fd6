/*
 * Chooses a layout once in Awake from exact screen sizes: it sets Resolution, activates and
 * records the matching top and bottom bars, and finds the WiFiChecker under the bottom bar. The
 * two 640-wide branches also scale scaleObject by 1.32 and allow horizontal scrolling. Any
 * unmatched size gets the same resolution and bars as the 768 branch, and other classes read
 * currentBottomBar, so Awake must run first.
 */
using UnityEngine;

public class MapScaler : Singleton<MapScaler>
{
	public enum DeviceResolution
	{
		iPad,
		iPhone4,
		iPhone5,
		iPhone6,
		iPhone6Plus,
		WebPlayer
	}
	
	public UnityEngine.UI.CanvasScaler canvasScaler;
	public UnityEngine.UI.ScrollRect scrollRect;
	public RectTransform scaleObject;
	public GameObject topBarIpad;
	public GameObject topBar4;
	public GameObject topBar5;
	public GameObject topBar6;
	public GameObject topBar6Plus;
	public GameObject topBarFB;
	
	public GameObject bottomBarIpad;
	public GameObject bottomBar4;
	public GameObject bottomBar5;
	public GameObject bottomBar6;
	public GameObject bottomBar6Plus;
	public GameObject bottomBarFB;
	public UnityEngine.UI.Scrollbar vert;
    public UnityEngine.UI.Scrollbar horizontal;
	
	public GameObject currentTopBar;
	
	public GameObject currentBottomBar;
	
	public GameObject currentFacebookBubble;
	
	public WiFiChecker currentWiFiChecker;
	
	public DeviceResolution Resolution;
	
	private float iPhone6Plus = 1.2f;
	private float iPhone6 = 1.13f;
	private float iPhone5 = 1.32f;
	private float iPad = 1.2f;
	private float iPhone4 = 1.32f;
	
	/// <summary>
	/// Stays 1 unless a 640-wide branch sets it, which the 750-wide branch relies on when applying
	/// it.
	/// </summary>
	private float maxScale = 1.0f;
	private float minScale = 1.0f;
	public float orthoZoomSpeed = 0.0005f;
	
	void Awake()
	{
		// Horizontal scrolling stays off unless a branch that scales the map turns it back on.
		scrollRect.horizontal = false;
		// Branch order matters: a 640 x 1536 screen fails this test, matches the 768-or-1536 test
		// next, and never reaches the taller 640-wide branch.
		if( Screen.width == 640 && Screen.height < 1136 ) //iPhone4
		{
			Resolution = DeviceResolution.iPhone4;
			maxScale = iPhone4;
			currentTopBar = topBar4;
			currentBottomBar = bottomBar4;
			topBar4.SetActive( true);
			bottomBar4.SetActive(true);
			
			scaleObject.transform.localScale = new Vector3( maxScale, maxScale, 1);
			scrollRect.horizontal = true;
			currentWiFiChecker = currentBottomBar.GetComponentInChildren<WiFiChecker>();
		}
		else if(Screen.width == 768 || Screen.height == 1536) //iPad
		{
			Resolution = DeviceResolution.iPad;
			
			currentTopBar = topBarIpad;
			currentBottomBar = bottomBarIpad;
			topBarIpad.SetActive( true);
			bottomBarIpad.SetActive(true);
			currentWiFiChecker = currentBottomBar.GetComponentInChildren<WiFiChecker>();
		}
		else if( Screen.width == 640 && Screen.height >= 1136 ) //iPhone5
		{
			Resolution = DeviceResolution.iPhone5;
			maxScale = iPhone5;
			currentTopBar = topBar5;
			currentBottomBar = bottomBar5;
			topBar5.SetActive( true);
			bottomBar5.SetActive(true);

			scaleObject.transform.localScale = new Vector3( maxScale, maxScale, 1);
			scrollRect.horizontal = true;
			currentWiFiChecker = currentBottomBar.GetComponentInChildren<WiFiChecker>();
		}
		else if( Screen.width == 750 ) //iPhone6
		{
			Resolution = DeviceResolution.iPhone6;
			currentTopBar = topBar6;
			currentBottomBar = bottomBar6;
			topBar6.SetActive( true);
			bottomBar6.SetActive(true);
		
			// maxScale is still 1 here, so this branch keeps unit scale and leaves horizontal
			// scrolling off.
			scaleObject.transform.localScale = new Vector3( maxScale, maxScale, 1);
			currentWiFiChecker = currentBottomBar.GetComponentInChildren<WiFiChecker>();
		}
		else if( Screen.width == 1080 ) //iPhone6Plus
		{
			Resolution = DeviceResolution.iPhone6Plus;
			currentTopBar = topBar6Plus;
			currentBottomBar = bottomBar6Plus;
			topBar6Plus.SetActive( true);
			bottomBar6Plus.SetActive(true);
			currentWiFiChecker = currentBottomBar.GetComponentInChildren<WiFiChecker>();
		}
		else
		{
			Resolution = DeviceResolution.iPad;
			currentTopBar = topBarIpad;
			currentBottomBar = bottomBarIpad;
			topBarIpad.SetActive( true);
			bottomBarIpad.SetActive(true);
			currentWiFiChecker = currentBottomBar.GetComponentInChildren<WiFiChecker>();
		}
		
		// minScale was already 1, so this assignment leaves it unchanged for every branch.
		minScale = 1;
	}
	
	void Update()
	{
	}
	
	
	void CheckResolutions()
	{
		if(iPhone6Plus > 0){}
		if(iPhone6 > 0){}
		if(iPhone5 > 0){}
		if(iPad > 0){}
		if(iPhone4 > 0){}
		if(minScale > 0){}
		if(maxScale > 0){}
	}
}
