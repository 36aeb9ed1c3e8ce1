/*
 * Represents one chat-panel entry. Its text getter and setter let ChatBotNpcInteractions read and
 * append to it, and SetLineType aligns the entry by speaker, sets the speaker label and plays a
 * pop-in scale animation.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatGptUILine : MonoBehaviour
{
    public enum ChatGptLineType
    {
        Bot,
        Client
    }
    
    [SerializeField] private HorizontalLayoutGroup fatherLayoutGroup;

    [SerializeField] private TMP_Text textSpeaker;
    [SerializeField] private TMP_Text textContent;

    public string GetTextContent()
    {
        return textContent.text;
    }

    public void SetTextContent(string text)
    {
        textContent.text = text;
    }

    /// <summary>
    /// Bot lines get 110 px right padding and a bottom-left pivot; user lines get 110 px left
    /// padding and a bottom-right pivot.
    /// </summary>
    public void SetLineType(ChatGptLineType type)
    {
        if (type == ChatGptLineType.Bot)
        {
            fatherLayoutGroup.padding.right = 110;
            GetComponent<RectTransform>().pivot = new Vector2(0, 0);
            textSpeaker.text = "Sofia:";
        }
        else
        {
            fatherLayoutGroup.padding.left = 110;
            GetComponent<RectTransform>().pivot = new Vector2(1, 0);
            textSpeaker.text = "Tu:";
        }

        StartCoroutine(StartAnimation());
    }

    /// <summary>
    /// Scales up from 0 along an ease-in-out curve over 0.4 s, with an extra key of 1.1 at 0.3 s
    /// for a brief overshoot. It then sets the scale to exactly 1, since the loop can stop short of
    /// the curve's end.
    /// </summary>
    private IEnumerator StartAnimation()
    {
        float openAnimationLength = 0.4f;
        AnimationCurve startAnimationCurve = AnimationCurve.EaseInOut(0, 0, openAnimationLength, 1);
        startAnimationCurve.AddKey(openAnimationLength - 0.1f, 1.1f);
        float animationCurveDeltaTime = 0f;

        while (animationCurveDeltaTime <= openAnimationLength)
        {
            float currentResult = startAnimationCurve.Evaluate(animationCurveDeltaTime);
            transform.localScale = new Vector3(currentResult, currentResult, 1);

            animationCurveDeltaTime += Time.deltaTime;
            yield return null;
        }

        transform.localScale = new Vector3(1, 1, 1);
    }
}
