/*
 * Builds the backlog window from the story history: for each visited node in order, every dialogue
 * entry tied to that node becomes one line, prefixed with the speaker's name when the entry asks
 * for it. Text objects are pooled in _logEntries and reused across calls, so missing ones are
 * created from the prefab and surplus ones destroyed. The container is then moved back to its
 * starting height and the window shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CE_Backlog : MonoBehaviour {
    [SerializeField] GameObject log;
    [SerializeField] RectTransform logContainerRectTransform;
    [SerializeField] GameObject logEntryPrefab;

    readonly List<Text> _logEntries = new List<Text>();

    public void showLog()
    {
        int logEntriesCount = 0;
        for (int i = 0; i < ChoiceEngineCore.core.nodes.Count; i++)
        {
            for(int j = 0; j < ChoiceEngineCore.core.dialogue_prefs.Count; j++)
                if (ChoiceEngineCore.core.dialogue_prefs[j].node == ChoiceEngineCore.core.nodes[i])
                {
                    logEntriesCount++;

                    Text curText;
                    // logEntriesCount is already incremented, so the pool grows only when it has
                    // run out; otherwise entry logEntriesCount - 1 is reused.
                    if (_logEntries.Count < logEntriesCount)
                    {
                        var newText = Instantiate(logEntryPrefab, logContainerRectTransform);
                        curText = newText.GetComponent<Text>();
                        _logEntries.Add(curText);
                    }
                    else
                    {
                        curText = _logEntries[logEntriesCount - 1];
                    }


                    bool displayCharacterName = ChoiceEngineCore.core.dialogue_prefs[j].display_name;
                    string curLogEntryText = displayCharacterName ? CE_FunctionDB.core.getCharacterNameById(ChoiceEngineCore.core.dialogue_prefs[j].characterNameId) + " : " : string.Empty;
                    curLogEntryText += CE_FunctionDB.core.getListContentByLanguage(ChoiceEngineCore.core.dialogue_prefs[j].content);

                    curText.text = curLogEntryText;
                }
        }

        while (_logEntries.Count > logEntriesCount)
        {
            var entryObject = _logEntries[_logEntries.Count - 1].gameObject;
            _logEntries.RemoveAt(_logEntries.Count - 1);
            // Unparenting takes the entry out of the container at once, since Destroy only takes
            // effect at the end of the frame.
            entryObject.transform.SetParent(null);
            Destroy(entryObject);
        }

        Vector3 p = logContainerRectTransform.localPosition;
        // Resetting the local y brings the list back to its starting position.
        p.y = 0;
        logContainerRectTransform.localPosition = p;


        log.SetActive(true);
    }
}
