/*
 * Shows one shared tooltip panel at the mouse position. The text is set and the background resized
 * to fit, then the panel is clamped inside the canvas, faded in, and a timed hide coroutine is
 * started. Awake registers the static instance and hides the panel, and each new ShowTooltip call
 * replaces the previous hide timer.
 */
using NormelorUtility;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class TooltipScreenSpaceUI : MonoBehaviour
{
    public static TooltipScreenSpaceUI instance { get; private set; }

    private RectTransform canvasRectTransform;
    private RectTransform rectTransform;
    private RectTransform backgroundTrans;
    private TMP_Text text;
    private Vector2 padding;
    private CanvasGroup canvasGroup;

    IEnumerator activeCoroutine;

    private void Awake()
    {
        instance = this;
        canvasRectTransform = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        rectTransform = GetComponent<RectTransform>();
        backgroundTrans = transform.GetChild(0).GetComponent<RectTransform>();
        text = backgroundTrans.GetComponentInChildren<TMP_Text>();
        canvasGroup = GetComponent<CanvasGroup>();

        Vector2 textPos = text.GetComponent<RectTransform>().anchoredPosition;
        // Padding is twice the text's offset inside the background. For example, text at (8, 6)
        // makes padding (16, 12), which SetText adds to the rendered text size.
        padding = new Vector2(textPos.x * 2, textPos.y * 2);

        canvasGroup.alpha = 0;
    }

    /// <summary>
    /// Mouse pixels are divided by the canvas scale to get canvas units, then clamped so the
    /// background stays within the canvas. For example, canvas width 1920, background width 300 and
    /// mouse x 1800 give x 1620.
    /// </summary>
    private void SetTooltipPosition()
    {
        //Tooltip into the Corner
        Vector2 anchoredPosition = Mouse.current.position.ReadValue() / canvasRectTransform.localScale.x;

        //Check for right top corner
        if (anchoredPosition.x + backgroundTrans.rect.width > canvasRectTransform.rect.width)
        {
            anchoredPosition.x = canvasRectTransform.rect.width - backgroundTrans.rect.width;
        }
        if (anchoredPosition.y + backgroundTrans.rect.height > canvasRectTransform.rect.height)
        {
            anchoredPosition.y = canvasRectTransform.rect.height - backgroundTrans.rect.height;
        }

        //Check for left bottom corner
        if (anchoredPosition.x < 0)
        {
            anchoredPosition.x = 0;
        }
        if (anchoredPosition.y < 0)
        {
            anchoredPosition.y = 0;
        }

        rectTransform.anchoredPosition = anchoredPosition;
    }

    private void SetText(string tooltipText)
    {
        text.SetText(tooltipText);
        // The mesh is rebuilt immediately so GetRenderedValues reports the new text's size rather
        // than the previous one.
        text.ForceMeshUpdate();

        Vector2 textSize = text.GetRenderedValues();
        backgroundTrans.sizeDelta = textSize + padding;
    }

    /// <summary>
    /// Sets the Tooltip UI to visible and position it to the current Mouse position
    /// </summary>
    /// <param name="text"></param>
    /// <param name="hideSeconds"></param>
    public void ShowTooltip(string text, int hideSeconds = 15)
    {
        // The text is set first because positioning clamps against the background size that
        // SetText produces.
        SetText(text);
        SetTooltipPosition();

        Utility.FadeCanvasGroup(canvasGroup, 1, 0.2f, this);

        // Stopping the old timer keeps an earlier call from hiding this newer tooltip before its
        // own delay ends.
        if(activeCoroutine != null)
        {
            try
            {
                StopCoroutine(activeCoroutine);
            }
            catch (System.Exception ex)
            {
                NormelorUtility.Debug.LogMessage(ex.Message, NormelorUtility.Debug.LogType.Verbose);
            }
        }

        activeCoroutine = ForceHideTooltip(hideSeconds);
        StartCoroutine(activeCoroutine);
    }

    public void HideTooltip()
    {
        Utility.FadeCanvasGroup(canvasGroup, 0, 0.2f, this);
    }

    /// <summary>
    /// Force the Tooltip UI to be hidden after a specified amount of time
    /// </summary>
    /// <param name="hideSeconds"></param>
    /// <returns></returns>
    private IEnumerator ForceHideTooltip(int hideSeconds)
    {
        yield return new WaitForSeconds(hideSeconds);
        HideTooltip();
    }
}
