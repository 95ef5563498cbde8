/*
 * Builds a flat list of dialogue-graph transitions from the dialogues and choices stored on the
 * ChoiceEngineCore component, for a visualizer to draw. Visualize seeds the list with node 0, then
 * makes repeated passes that expand every node id not yet expanded. ExpandTree adds one entry for
 * each outgoing transition (check-fail redirects, random targets, next node), taken from the
 * node's choices if it has any and from the dialogue itself otherwise. addNode resolves the
 * target's text and gives the entry a fresh uniqueId. Visualize never clears toBeVisualized, so a
 * second call appends to the first result.
 */
using UnityEngine;
using System.Collections.Generic;

public class CE_DVListGenerator : MonoBehaviour {

	public GameObject choiceManagerObject;

	[HideInInspector]
	public List<nodeInfo> toBeVisualized = new List<nodeInfo>();

	public void Visualize()
	{
		int startNodeId = 0; 

		// The root entry uses -1 for both parent and choice; if no dialogue has node 0, addNode
		// only logs, and the first pass ends the loop.
		addNode(-1, startNodeId, -1, "Starting Node.", string.Empty);
		// Expanding each id at most once keeps cycles and shared targets from looping forever:
		// node ids are finite and each expansion adds a finite number of edges.
		List<int> expandedIds = new List<int>();

		while (true)
		{
			// Iterate over a copy because ExpandTree appends to toBeVisualized, and changing a
			// List inside its own foreach throws.
			var toBeVisualizedClone = new List<nodeInfo>(toBeVisualized);

			foreach(nodeInfo n in toBeVisualizedClone)
			{
				if (!expandedIds.Contains(n.id))
				{
					expandedIds.Add(n.id);
					ExpandTree(n.id);
				}
			}

			// Stop when a pass added nothing. Example 0 to 1 to 0: pass one expands 0 (2 entries),
			// pass two expands 1 (3 entries), pass three expands nothing and 3 equals 3.
			if (toBeVisualized.Count == toBeVisualizedClone.Count)
			{
				break;
			}
		}
	}

	private void ExpandTree(int nodeId)
	{
		// Only ids that addNode already found in dialogue_prefs reach here, so the index is not
		// -1.
		dialogue d = choiceManagerObject.GetComponent<ChoiceEngineCore>().dialogue_prefs[findDialoguePrefsIndexByNodeId(nodeId)];

		List<variableCheck> variableChecks = d.variableCheck;
		List<affectionCheck> affectionChecks = d.affectionsCheck;
		List<int> itemChecks = d.itemCheck;

		if (variableChecks.Count > 0)
		{
			// Each variable check has its own redirect target, so each gets an edge; affection and
			// item checks share one fail target per dialogue, so each gives at most one edge.
			foreach(variableCheck vc in variableChecks)
			{
				addNode(nodeId, vc.redirectNodeIdOnCheckFail, -1, "Variable check failed.", string.Empty);
			}
		}

		if (affectionChecks.Count > 0)
		{
			addNode(nodeId, d.next_node_affection_fail, -1, "Affection check failed.", string.Empty);
		}

		if (itemChecks.Count > 0)
		{
			addNode(nodeId, d.next_node_item_fail, -1, "Item check failed.", string.Empty);
		}

		bool nextIsRandom = d.next_is_random;

		// Used only to test whether any choice belongs to this node; if one does, the choices'
		// edges replace the dialogue's own next or random edges.
		int id = choiceManagerObject.GetComponent<ChoiceEngineCore>().choice_options.FindIndex(x => x.node == nodeId);

		if (id > -1)
		{
			//There are at least one choice with that node id
			List<choice> choice_options = choiceManagerObject.GetComponent<ChoiceEngineCore>().choice_options;
			// Numbers this node's choices 0, 1, 2 in list order and is stored as customChoiceId,
			// so edges from the same choice can be grouped.
			int choiceCounter = 0;

			foreach(choice c in choice_options)
			{
				if (c.node == nodeId)
				{
					// The first content entry is used, whatever the selected language.
					string cLabel = c.content[0].content;

					if (c.affectionsCheck.Count > 0)
					{
						addNode(nodeId, c.next_node_affection_fail, choiceCounter, "Choice affection check failed.", cLabel);
					}

					if (c.itemCheck.Count > 0)
					{
						addNode(nodeId, c.next_node_item_fail, choiceCounter, "Choice item check failed.", cLabel);
					}

					if (c.variableCheck.Count > 0)
					{
						foreach(variableCheck vc in c.variableCheck)
						{
							addNode(nodeId, vc.redirectNodeIdOnCheckFail, choiceCounter, "Variable check on variable " + vc.variableId + " failed.", cLabel);
						}
					}

					// A random choice gets one edge per candidate node; otherwise it gets one edge
					// to next_node.
					if (c.next_is_random)
					{
						foreach(int n in c.random_nodes)
						{
							addNode(nodeId, n, choiceCounter, "Random node.", cLabel);
						}
					}
					else
					{
						addNode(nodeId, c.next_node, choiceCounter, "Next node.", cLabel);
					}

					choiceCounter++;
				}
			}
		}
		else
		{
			//There is no choice with that node id so we have to add our own additional nodes
			if (nextIsRandom)
			{
				foreach(int n in d.random_nodes)
				{
					addNode(nodeId, n, -1, "Random node.", string.Empty);
				}
			}
			else
			{
				addNode(nodeId, d.next_node, -1, "Next node.", string.Empty);
			}
		}

	}

	private void addNode(int parentId, int nodeId, int customChoiceId, string transitionLabel, string choiceLabel)
	{
		// A target with no dialogue is logged and dropped, so it never gets expanded either.
		int index = findDialoguePrefsIndexByNodeId(nodeId);
		if (index > -1)
		{
			dialogue d = choiceManagerObject.GetComponent<ChoiceEngineCore>().dialogue_prefs[index];

			// Takes the first content entry; the dialogue needs at least one.
			string nodeContent = d.content[0].content;

			nodeInfo n = new nodeInfo();
			n.parentId = parentId;
			n.id = nodeId;
			n.customChoiceId = customChoiceId;
			n.choiceLabel = choiceLabel;
			n.nodeContent = nodeContent;
			n.transitionLabel = transitionLabel;
			// genUniqueId scans the list as it stands before this Add, so the new entry does not
			// collide with itself.
			n.uniqueId = genUniqueId();

			toBeVisualized.Add(n);
		}
		else
		{
			Debug.Log("Visualizer issue. It seem that a node with id: " + nodeId + " could not be found. This probably means that one of your node's next_node value leads to a node id that does not exist in the nodes list.");
		}
		
	}

	private int findDialoguePrefsIndexByNodeId(int nodeId)
	{
		List<dialogue> d_prefs = choiceManagerObject.GetComponent<ChoiceEngineCore>().dialogue_prefs;
		// Returns the first dialogue whose node matches, or -1.
		return d_prefs.FindIndex(x => x.node == nodeId);
	}

	private int genUniqueId()
	{
		// Returns the smallest uniqueId not in use; while addNode is the only thing that fills the
		// list, ids run 0, 1, 2, so three entries give 3.
		int counter = 0;
		while (true)
		{
			//if a number already exists in the list, increase the counter and check again
			if (toBeVisualized.FindIndex(x => x.uniqueId == counter) > -1)
			{
				counter++;
			}
			else
			{
				return counter;
			}
		}
	}
}

/// <summary>
/// parentId is -1 for the root entry, and customChoiceId stays -1 for transitions that do not come
/// from a choice.
/// </summary>
[System.Serializable]
public class nodeInfo
{
	public int parentId;
	public int id;
	public string transitionLabel;
	public string choiceLabel;
	public int uniqueId;
	public string nodeContent;
	public int customChoiceId = -1;
}
