/*
 * Advances the dialogue when the main text object is clicked. A click first completes a text that
 * is still being typed (if showFullTextOnClick is set) and otherwise calls nextNode. nextNode
 * reads the dialogue for the last id in ChoiceEngineCore.nodes through pointers, which align
 * rebuilds from nodes and dialogue_prefs before each use. It picks the next or a random target and
 * lets failed variable, affection and item checks override it, then appends that target with
 * genAdd. If the dialogue loads a level instead, it stores a starting node in PlayerPrefs and
 * loads the scene, with or without a fade. The static core is set by the first instance to wake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CE_Dialogue : MonoBehaviour {

	public static CE_Dialogue core;

	/// <summary>
	/// pointers[i] is the dialogue_prefs index for nodes[i], and it goes stale when nodes grows,
	/// which is why align runs before each use.
	/// </summary>
	private List<int> pointers = new List<int>();
	public bool allowed;

	public bool showFullTextOnClick;

	public GameObject ChoiceManager;
	public int nodeOnClick;

	private bool AllowedToClick()
	{
		bool isAntiClickThroughFound = false;

        //if anti click through script found
        if (CE_AntiClickThrough.clickCore != null)
        {
            isAntiClickThroughFound = true;
        }
        else
        {
            Debug.Log("Please assign the 'CE_AntiClickThrough' script to your text object containing the 'CE_Dialogue' script (MainTextArea -> Scroll View -> Viewport -> TextObject) or to any other active object on the scene. If you choose to ignore this message, your main text area will not be clickable.");
        }

        // If clickCore is null, isAntiClickThroughFound is false and the && stops before
        // clickCore.active is read; when allowed is false nothing is checked at all.
        return allowed && isAntiClickThroughFound && !CE_AntiClickThrough.clickCore.active;
	}

	private void OnMouseDown()
	{
		if (AllowedToClick())
		{
			// A shown text that differs from currentText means typing has not finished: the first
			// click writes the full text, and the next click advances.
			if (ChoiceEngineCore.core.currentText != gameObject.GetComponent<Text>().text && showFullTextOnClick)
			{
				align();

				//End of typing like
				ChoiceEngineCore.core.sTextCoroutine();
				gameObject.GetComponent<Text>().text = ChoiceEngineCore.core.currentText;
			}
			else
			{
				nextNode();
			}
		}
	}

	public void nextNode()
	{
		if (AllowedToClick())
		{
			align();

			// pointers[nodes.Count - 1] is the dialogue for the node the player is on now.
			if (!ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].loadLevelOnClick)
			{
				//Go to a next node
				if (!ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].next_is_random)
				{
					nodeOnClick = ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].next_node;
				}
				else
				{
					List<int> randList = ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].random_nodes;
					nodeOnClick = randNodeGen(randList);
				}

				//CHECK FOR VARIABLE VALUES
				bool requiredVariableValuesAreFulfilled = true;
				int id = -1;

				// Only the first failing check sets the redirect id, because the loop breaks
				// there.
				foreach (variableCheck c in ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].variableCheck)
				{
					int index = findCustomVariableIndexById(c.variableId);

					if (index != -1)
					{
						int customVarValue = CE_Database.core.custom_variables[index].value;
						int customValueToCheck = c.valueToCheck;

						// A check passes if any enabled comparison holds: equal, value below
						// valueToCheck, or value above it. Example: value 3, valueToCheck 5,
						// checkLessThan passes because 5 > 3. With no flag set, the check always
						// fails.
						if (!(c.checkExactValue && customValueToCheck == customVarValue) && !(c.checkLessThan && customValueToCheck > customVarValue) && !(c.checkMoreThan && customValueToCheck < customVarValue))
                        {
                            requiredVariableValuesAreFulfilled = false;
							id = c.redirectNodeIdOnCheckFail;
							break;
						}
					}
					else
					{
						// An unknown variable id stops checking but leaves the result fulfilled,
						// so the checks after it are skipped.
						Debug.Log("Invalid custom variable id.");
						break;
					}
				}

				//Check if affection values are fulfilled
				bool requiredAffectionValuesAreFulfilled = true;
                foreach (affectionCheck c in ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].affectionsCheck)
                {
                    int index = findCharacterIndexById(c.characterId);


                    if (index != -1)
                    {
                        character character = CE_Database.core.characters[index];
                        int characterAffectionValue = character.current_affection;
                        

                        // An affection equal to the minimum passes; for example, minimum 10 and
                        // current 10 does not fail.
                        if (characterAffectionValue < c.minimumRequiredAffection)
                        {
                            requiredAffectionValuesAreFulfilled = false;
                            break;
                        }
                    } else {
                        // As with variables, an unknown character stops the loop without failing
                        // the check.
                        Debug.Log("Invalid character id (during affection check).");
						break;
                    }
                }

				dialogue d = ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]];

				//CHECK DEMANDED ITEMS
				bool requiredItemsAreFulfilled = true;
				// Every required id needs an item that is obtained; an id with no item counts as
				// missing.
				foreach(int itemId in d.itemCheck)
				{
					bool isFound = false;
					foreach(Items item in CE_Database.core.items_list)
					{
						// Only the first item with a matching id decides; the inner loop breaks
						// there either way.
						if (item.id == itemId)
						{
							if (item.obtained)
							{
								isFound = true;
								break;
							}
							else
							{
								break;
							}
						}
					}
					if (!isFound)
					{
						requiredItemsAreFulfilled = false;
						break;
					}
				}
				


				//ADD NODES WHERE CHECKS FAIL
				if (!requiredVariableValuesAreFulfilled)
				{
					nodeOnClick = id;
				}

				if (!requiredAffectionValuesAreFulfilled)
                {
                    nodeOnClick = d.next_node_affection_fail;
                }

				if (!requiredItemsAreFulfilled)
				{
					nodeOnClick = d.next_node_item_fail;
				}

				//Because we don't want to stay on the same node to which we have just arrived
				if (ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1] != nodeOnClick)
				{
					//Add it to the list
					ChoiceEngineCore.core.genAdd(nodeOnClick, false);
				}

			}
			else
			{
				//Save level starting point
				PlayerPrefs.SetInt(ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].loadLevelBuildSettingsIndex.ToString(), ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].customStartingNode);
				//Fade if we have to
				if (ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].fadeOnLoading)
				{
					// waitForFade saves global data and loads the scene only after the screen fade
					// and any music fade end.
					CE_Fade.fade.fadeOutStarter();
					CE_FunctionDB.core.StartCoroutine(CE_FunctionDB.core.waitForFade(ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].loadLevelBuildSettingsIndex));
				}
				else
				{
					// Without a fade, global data is saved just before the load.
					CE_GlobalDataLoader.core.globalSave();
					SceneManager.LoadScene(ChoiceEngineCore.core.dialogue_prefs[pointers[ChoiceEngineCore.core.nodes.Count - 1]].loadLevelBuildSettingsIndex);
				}
			}

		}
	}

	public int randNodeGen(List<int> ls)
	{
		// Unity's integer Random.Range leaves out the maximum, so any element can be picked; an
		// empty list throws.
		return ls[Random.Range(0, ls.Count)];
	}

	private void Awake()
	{
		if (core == null)
		{
			core = this;
		}
	}

	private void align()
	{
		// For each visited node, the first dialogue with the same id gives the index; a node with
		// no dialogue adds no entry.
		pointers.Clear();
		for (int i = 0; i < ChoiceEngineCore.core.nodes.Count; i++)
		{
			for (int j = 0; j < ChoiceEngineCore.core.dialogue_prefs.Count; j++)
			{
				if (ChoiceEngineCore.core.nodes[i] == ChoiceEngineCore.core.dialogue_prefs[j].node)
				{
					pointers.Add(j);
					break;
				}
			}
		}
	}


	/// <summary>
	/// Position in CE_Database.core.characters of the first character with this id, or -1.
	/// </summary>
	private int findCharacterIndexById(int id)
    {
        int counter = -1;
        foreach (character c in CE_Database.core.characters)
        {
            counter++;

            if (c.id == id)
            {
                return counter;
            }
        }

        return -1;
    }

	/// <summary>
	/// Position in custom_variables of the first variable with this id, or -1.
	/// </summary>
	private int findCustomVariableIndexById(int id)
	{
		int counter = -1;
		foreach (customVariable c in CE_Database.core.custom_variables)
        {
            counter++;

            if (c.id == id)
            {
                return counter;
            }
        }

		return -1;
	}

	private void Start()
	{
		align();
	}
}
