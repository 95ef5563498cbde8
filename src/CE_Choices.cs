/*
 * Handles a click on one choice button: plays its sound, schedules its custom functions, then runs
 * its variable, affection and item checks and sends the story to the resulting node. choiceIndex
 * picks the entry in ChoiceEngineCore.core.choice_options, and nodeOnClick holds the destination
 * on success. A failed check writes its own fail node into nodeOnClick; items override affection
 * and affection overrides variables. Start attaches the click handler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CE_Choices : MonoBehaviour
{
    public int nodeOnClick, choiceIndex;
    Button this_button;

    void click()
    {
        if(ChoiceEngineCore.core.choice_options[choiceIndex].sound_on_click)
        {
            AudioClip selectedAudio = CE_FunctionDB.core.getAudioClipById(ChoiceEngineCore.core.choice_options[choiceIndex].soundId);
            if(selectedAudio != null)
            {
                ChoiceEngineCore.core.options_area.GetComponent<AudioSource>().clip = selectedAudio;
                ChoiceEngineCore.core.options_area.GetComponent<AudioSource>().Play();
            }
        }

        foreach (invokeInfo iI in ChoiceEngineCore.core.choice_options[choiceIndex].functionsToInvoke)
        {
            // MonoBehaviour.Invoke calls the named method on the CE_CustomFunctions instance after
            // the given delay in seconds.
            CE_CustomFunctions.core.Invoke(iI.functionName, iI.delay);
        }

        bool checkVariablesPass = true;
        int redirectNodeId = -1;
        foreach (variableCheck vC in ChoiceEngineCore.core.choice_options[choiceIndex].variableCheck)
        {
            int id = findCustomVariableIndexById(vC.variableId);
            if(id != -1)
            {
                int value = CE_Database.core.custom_variables[id].value;
                int valueToCheck = vC.valueToCheck;

                // A check passes if any enabled condition holds, and fails when none does.
                // Example: valueToCheck 5, only checkLessThan on: value 3 passes, value 7 fails
                // and redirects.
                if (!vC.checkExactValue || valueToCheck != value)
                {
                    if (!vC.checkLessThan || valueToCheck <= value)
                    {
                        if (!vC.checkMoreThan || valueToCheck >= value)
                        {
                            checkVariablesPass = false;
                            redirectNodeId = vC.redirectNodeIdOnCheckFail;
                            break;
                        }
                    }
                }
            }
            else
            {
                // An unknown variable id ends the variable checks without failing them.
                Debug.Log("Invalid custom variable id.");
                break;
            }
        }

        bool checkAffectionPass = true;
        foreach(affectionCheck aC in ChoiceEngineCore.core.choice_options[choiceIndex].affectionsCheck)
        {
            int id = findCharacterIndexById(aC.characterId);
            if(id != -1)
            {
                character selectedCharacter = CE_Database.core.characters[id];
                // Affection equal to the minimum passes.
                if(selectedCharacter.current_affection < aC.minimumRequiredAffection)
                {
                    checkAffectionPass = false;
                    break;
                }
            }
            else
            {
                // An unknown character id ends the affection checks without failing them.
                Debug.Log("Invalid character id (during affection check).");
                break;
            }
        }

        bool checkItemsPass = true;
        foreach(int itemId in ChoiceEngineCore.core.choice_options[choiceIndex].itemCheck)
        {
            bool ownsItem = false;
            foreach (Items item in CE_Database.core.items_list)
            {
                // Only the first item with a matching id is consulted; when no item matches, the
                // item counts as not owned.
                if (item.id == itemId)
                {
                    if (item.obtained == true)
                    {
                        ownsItem = true;
                        break;
                    }
                    else
                        break;
                }
            }

            if (!ownsItem)
            {
                checkItemsPass = false;
                break;
            }
        }

        if (!checkVariablesPass)
            nodeOnClick = redirectNodeId;

        if (!checkAffectionPass)
            nodeOnClick = ChoiceEngineCore.core.choice_options[choiceIndex].next_node_affection_fail;

        if (!checkItemsPass)
            nodeOnClick = ChoiceEngineCore.core.choice_options[choiceIndex].next_node_item_fail;

        // A random destination replaces nodeOnClick only when every check passed.
        if (ChoiceEngineCore.core.choice_options[choiceIndex].next_is_random && checkAffectionPass && checkItemsPass && checkVariablesPass)
        {
            List<int> randomNodes = ChoiceEngineCore.core.choice_options[choiceIndex].random_nodes;
            nodeOnClick = randNodeGen(randomNodes);
        }

        // Nothing is added when the destination equals the node currently last in the history.
        if (ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1] != nodeOnClick) 
            ChoiceEngineCore.core.genAdd(nodeOnClick, false);

    }

    int randNodeGen(List<int> IDs)
    {
        // Range with int bounds excludes its maximum, so any index from 0 to Count - 1 can be
        // picked.
        return IDs[UnityEngine.Random.Range(0, IDs.Count)];
    }

    /// <summary>
    /// Returns the position of the first character with this id, or -1 when none has it.
    /// </summary>
    int findCharacterIndexById(int id)
    {
        int index = -1;
        foreach (character c in CE_Database.core.characters){
            index++;
            if (c.id == id)
            {
                return index;
            }
        }
        return -1;
    }

    int findCustomVariableIndexById(int id)
    {
        int index = -1;
        foreach (customVariable cv in CE_Database.core.custom_variables)
        {
            index++;
            if(cv.id == id)
            {
                return index;
            }
        }

        return -1;
    }

	//Use this for initialization
	void Start ()
	{
        Button button = this.GetComponent<Button>();
        button.onClick.AddListener(click);
    }
}
