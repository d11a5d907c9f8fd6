/*
 * Turns pointer presses into two callbacks. The down callback fires 0.1 s after a press. The up
 * callback fires on release unless the pointer was dragged, and a release within 0.1 s cancels the
 * pending down callback.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class PressReleaseCatcher : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Action OnPointerDownCallback;
    public Action OnPointerUpCallback;

    public UnityEngine.UI.Selectable Button;

    #region IPointerDownHandler implementation

    public void OnPointerDown(PointerEventData eventData)
    {
        // If Button is set but is disabled or not interactable, the press does nothing.
        if (Button != null)
        {
            if (!Button.IsInteractable() || !Button.enabled)
            {
                return;
            }
        }

        Invoke("DownSound", .1f);
    }

    #endregion

    #region IPointerUpHandler implementation

    public void OnPointerUp(PointerEventData eventData)
    {
        // This is cancelled before any check, so every release stops a down callback that is still
        // pending.
        CancelInvoke("DownSound");

        if (Button != null)
        {
            if (!Button.IsInteractable() || !Button.enabled)
            {
                return;
            }
        }

        if (eventData.dragging)
        {
            return;
        }

        if (OnPointerUpCallback != null)
        {
            OnPointerUpCallback();
        }
    }

    #endregion


    public void DownSound()
    {
        if (OnPointerDownCallback != null)
        {
            OnPointerDownCallback();
        }
    }
}
