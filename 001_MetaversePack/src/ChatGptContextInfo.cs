/*
 * Asset holding a ChatGPT NPC's payload settings and a list of keyword-to-UnityEvent actions that
 * code can extend or trim at runtime. Keywords are matched by exact, case-sensitive string
 * comparison. The add and remove-listener methods act only on the first entry whose keyword
 * matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using ChatGptNpc;


[CreateAssetMenu(fileName = "ChatBotContextInfo", menuName = "ChatGPT NPC/Context info", order = 2)]
public class ChatGptContextInfo : ScriptableObject
{
    public string urlPayload;
    public ChatGptPayload localPayload;
    public List<ChatGptResponseAction> ResponseActions;
    public string[] Variables;
    public int maxPayloadMessageHistory = 30;

    public void Init(string name, List<ChatGptResponseAction> actions, string[] variables)
    {
        base.name = name;
        ResponseActions = actions;
        Variables = variables;
    }

    public void AddResponseAction(string keyword, UnityAction action)
    {
        // An existing entry gets the listener added. Otherwise a new entry with a fresh UnityEvent
        // is appended, so repeated calls with one keyword never create a second entry.
        var entry = ResponseActions.FirstOrDefault(responseAction => responseAction.keyword == keyword);
        if (entry != null)
        {
            entry.eventAction.AddListener(action);
        }
        else
        {
            entry = new ChatGptResponseAction(keyword, new UnityEvent());
            entry.eventAction.AddListener(action);
            ResponseActions.Add(entry);
        }
    }

    public void RemoveResponseKeyword(string keyword)
    {
        // Unlike the other methods, this removes every entry with the keyword, including
        // duplicates.
        ResponseActions.RemoveAll(responseAction => responseAction.keyword == keyword);
    }

    public void RemoveResponseAction(string keyword, UnityAction action)
    {
        var action2Remove = ResponseActions.FirstOrDefault(responseAction => responseAction.keyword == keyword);
        if(action2Remove != null)
        {
            action2Remove.eventAction.RemoveListener(action);
        }
    }

    public bool ResponseActionExists(string keyword)
    {
        return ResponseActions.Exists(responseAction => responseAction.keyword == keyword);
    }
}

[System.Serializable]
public class ChatGptResponseAction
{
    [Tooltip("La keyword esattamente come viene ricevuta da chatGpt")]
    public string keyword;
    /// <summary>
    /// Keeps values serialized under the old field names event and action when older assets load.
    /// </summary>
    [FormerlySerializedAs("event")]
    [FormerlySerializedAs("action")]
    public UnityEvent eventAction;

    public ChatGptResponseAction(string keyword, UnityEvent eventAction)
    {
        this.keyword = keyword;
        this.eventAction = eventAction;
    }
}
