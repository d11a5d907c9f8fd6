/*
 * Picks the gameplay layout prefab whose aspect ratio best matches the screen, using the timer
 * variant while a challenge is active. It instantiates that prefab and copies its shared animation
 * timings into the new GameplayLayout. On Awake it registers itself with GameplayManager, and each
 * new layout hands its canvas to GameplayManager. RemoveLayout destroys the instance when the
 * level exits.
 */
using System.Collections.Generic;
using UnityEngine;

public class LayoutManager : MonoBehaviour
{
    /// <summary>
    /// layoutsTimer is read with the same index as layouts, so the two arrays must line up and
    /// layoutsTimer must be at least as long.
    /// </summary>
    public Layout[] layouts;
    public Layout[] layoutsTimer;

    public Layout defaultLayout;
    public Layout defaultLayoutTimer;

    public GameplayLayout currentLayout;

    public Camera mainCamera;

    public float blackoutFadePercentage = 0.65f;
    public float blackoutFadeTime = 0.75f;
    public float boxScaleTime = 0.35f;
    public float symbolScaleTime = 0.35f;
    public float buttonScaleTime = 0.4f;
    public float captionScaleTime = 0.3f;
    public float popupShowTime = 0.45f;
    public float answerScaleTime = 0.25f;

    [HideInInspector] public float popupScale = 1;

    protected void CheckPopupScale()
    {
        // The ratio is height over width. For example, 1920 by 1080 gives 1.78.
        float aspect = 1.0f * Screen.height / Screen.width;
        var layout = GetLayoutForAspect(aspect);
        popupScale = layout.popupScale;
    }

    /// <summary>
    /// Nearest aspect wins. The strict &lt; keeps the earlier entry on a tie. With aspects 1.5 and
    /// 2.0 and a screen of 1.78, the deltas are 0.28 and 0.22, so 2.0 is chosen. An empty array
    /// leaves the index at -1 and falls back to the defaults.
    /// </summary>
    protected Layout GetLayoutForAspect(float aspect)
    {
        var layoutIndex = -1;
        var minDelta = 1000f;

        for (int i = 0; i < layouts.Length; i++)
        {
            var delta = Mathf.Abs(aspect - layouts[i].aspect);
            if (delta < minDelta)
            {
                layoutIndex = i;
                minDelta = delta;
            }
        }

        if (layoutIndex >= 0)
            if (Singleton<ChallengeController>.IsInstantiated && Singleton<ChallengeController>.Instance.IsChallengeActive)
            {
                return layoutsTimer[layoutIndex];
            }
            else
            {
                return layouts[layoutIndex];
            }
        else
            if (Singleton<ChallengeController>.IsInstantiated && Singleton<ChallengeController>.Instance.IsChallengeActive)
            {
                return defaultLayoutTimer;
            }
            else
            {
                return defaultLayout;
            }
    }

    public void SelectLayout()
    {
        float aspect = 1.0f * Screen.height / Screen.width;
        var layout = GetLayoutForAspect(aspect);

        // Created at this manager's position and parented under it.
        currentLayout = Instantiate(layout.layoutPrefab, transform.position, Quaternion.identity).GetComponent<GameplayLayout>();
        currentLayout.transform.SetParent(transform);

        currentLayout.GetComponent<Canvas>().worldCamera = mainCamera;
        // Matches the sorting order StartingLevel sets, and the canvas is handed to
        // GameplayManager for later raising and lowering.
        currentLayout.GetComponent<Canvas>().sortingOrder = 40;
        GameplayManager.instance.gameCanvas = currentLayout.GetComponent<Canvas>();

        currentLayout.blackoutFadePercentage = blackoutFadePercentage;
        currentLayout.blackoutFadeTime = blackoutFadeTime;
        currentLayout.boxScaleTime = boxScaleTime;
        currentLayout.symbolScaleTime = symbolScaleTime;
        currentLayout.buttonScaleTime = buttonScaleTime;
        currentLayout.captionScaleTime = captionScaleTime;
        currentLayout.popupShowTime = popupShowTime;
        currentLayout.answerScaleTime = answerScaleTime;

        // Points the store's coin and hint labels at this layout's captions.
        StoreController.SetCoinLabel(currentLayout.coinsCaption);
        StoreController.SetHintLabel(currentLayout.hintsCaption);

        FindObjectOfType<AddSoundToButtons>().AddSoundToAllButtons(currentLayout.gameObject);
    }

    public void RemoveLayout()
    {
        UnloadLayoutImages();
    }

    /// <summary>
    /// Does nothing when no layout exists. Otherwise it destroys the current layout's GameObject.
    /// </summary>
    public void UnloadLayoutImages()
    {
        if (currentLayout != null)
        {
            var textures = new List<Texture>();
            var images =
                currentLayout.transform.GetComponentsInChildren<UnityEngine.UI.Image>(true);
            foreach (var image in images)
            {
                if(image.sprite != null)
                    textures.Add(image.sprite.texture);
            }

            Destroy(currentLayout.gameObject);
        }
    }

    /// <summary>
    /// Reads the popup scale for the current screen, then registers with GameplayManager if one
    /// exists in the scene.
    /// </summary>
    private void Awake()
    {
        CheckPopupScale();
		if (GameplayManager.instance != null)
			GameplayManager.instance.layoutManger = this;
    }
}
