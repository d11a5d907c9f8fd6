/*
 * Pins this RectTransform to mainCloud's world position. Copying in LateUpdate picks up any moves
 * mainCloud made in Update that frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloudSpy : MonoBehaviour {
   
	public GameObject mainCloud;

    public UnityEngine.UI.Text caption;
    
    RectTransform mainRectTransform;
    RectTransform thisRectTransform;
    
    public MapScaler mapScaler;

	void Start () {
        thisRectTransform = GetComponent<RectTransform>();
        mainRectTransform = mainCloud.GetComponent<RectTransform>();
    }

    void LateUpdate()
    {
        thisRectTransform.position = mainRectTransform.position;
    }
}
