using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws the node graph as UI boxes and lines under child 0, beginning at node 0.
/// </summary>
public class CE_Visualizer : MonoBehaviour {

	public GameObject prefab;
	public Sprite lineTxt;

	//The following param. is in hexadecimal.
	public string prefab_and_lines_hex_color = "#353535FF";

	public int angle_adj = 90;
	public int starting_x = 100; //Be wary of the directions of your axis and understand how to use positives and negatives.
	public int starting_y = -100; //Be wary of the directions of your axis and understand how to use positives and negatives.
	public int padding_y = 200;
	public int padding_x = 300;


	List<int> visitedNodes = new List<int>();
	List<int> usedXList = new List<int>();
	List<int> usedYList = new List<int>();

	/* ------------------------------------------------ */
	public void open() {
		visitedNodes.Clear();
		usedXList.Clear();
		usedYList.Clear();
		dispawn();

		gen(0, false, null, starting_x, starting_y);
		fitContent();
	}
	/* ------------------------------------------------ */
	void dispawn() {
		foreach (Transform child in transform.GetChild(0)) {
			Destroy(child.gameObject);
		}
		// Destroy waits for the frame's end; detached now, the old boxes are not sized again.
		transform.GetChild(0).DetachChildren();
	}
	/* ------------------------------------------------ */
	void fitContent() {
		List<float> yList = new List<float>();
		List<float> xList = new List<float>();

		foreach (Transform child in transform.GetChild(0)) {
			if (!yList.Contains(child.localPosition.y)) {
				yList.Add(child.localPosition.y);
			}
			if (!xList.Contains(child.localPosition.x)) {
				xList.Add(child.localPosition.x);
			}
		}

		xList.Sort();
		yList.Sort();

		// Sizes the content to its widest x and deepest y so it can scroll. This throws when no
		// child has been spawned.
		GetComponent<RectTransform>().sizeDelta = new Vector2((xList[xList.Count - 1] + starting_x), Mathf.Abs(yList[0] + starting_y));
	}
	/* ------------------------------------------------ */
	void gen(int node, bool hadPrevNode, GameObject prevObj, int x, int y) {
		// Marks the node as visited, which lets the choice and next_node checks below stop at loops.
		visitedNodes.Add(node); //Avoid generating the same node more than once.

		// Falls back to index 0 when no dialogue entry matches the node.
		int dialogueIndex = 0;
		for (int i = 0; i < ChoiceEngineCore.core.dialogue_prefs.Count; i++) {
			if (ChoiceEngineCore.core.dialogue_prefs[i].node == node) {
				dialogueIndex = i;
				break;
			}
		}

		GameObject nodeObject = spawn(x, y, ChoiceEngineCore.core.dialogue_prefs[dialogueIndex].label, node);
		if (hadPrevNode) {
			GameObject line = new GameObject();
			setup(line, prevObj);
			DrawLine(line, nodeObject);
		}

		int x_buffer = x;
		int i_buffer = 0;
		int y_buffer = y;
		for (int c = 0; c < ChoiceEngineCore.core.choice_options.Count; c++) {
			if (ChoiceEngineCore.core.choice_options[c].node == ChoiceEngineCore.core.dialogue_prefs[dialogueIndex].node) {
				y -= padding_y;
				GameObject go = spawn(x_buffer, y, ChoiceEngineCore.core.choice_options[c].label, node);

				GameObject line = new GameObject();
				setup(line, nodeObject);
				DrawLine(line, go);

                // A choice back to a node already drawn is not followed, so loops end.
                if (!visitedNodes.Contains(ChoiceEngineCore.core.choice_options[c].next_node)) {
                    y -= padding_y;
                    gen(ChoiceEngineCore.core.choice_options[c].next_node, true, go, x_buffer, y);
                }
				i_buffer++;
			}
			// After each matching choice the next column moves right by padding_x, e.g. x=100 and
			// two choices placed gives 700. The column's y is reset so choices line up.
			x_buffer = (padding_x * i_buffer) + x;
			y = y_buffer;
		}

		if (!visitedNodes.Contains(ChoiceEngineCore.core.dialogue_prefs[dialogueIndex].next_node)) {
			y -= padding_y;
			gen(ChoiceEngineCore.core.dialogue_prefs[dialogueIndex].next_node, true, nodeObject, x, y);
		} else {
			if (ChoiceEngineCore.core.dialogue_prefs[dialogueIndex].text_area_sensitive) {
				y -= padding_y;
				GameObject initial = spawn(x, y, "Entering a loop with node : " + ChoiceEngineCore.core.dialogue_prefs[dialogueIndex].next_node.ToString(), -1);

				GameObject line = new GameObject();
				setup(line, nodeObject);
				DrawLine(line, initial);
			}
		}
	}
	/* ------------------------------------------------ */
	GameObject spawn(int x, int y, string label, int c_node) {
		// Each time x,y is already taken, the box moves right by padding_x and the check starts over.
		for (int i = 0; i < usedXList.Count; i++) {
			if (usedXList[i] == x && usedYList[i] == y) {
				x += padding_x;
				i = -1;
			}
		}

		GameObject go = Instantiate(prefab, transform.GetChild(0));
		go.transform.localPosition = new Vector2(x, y);
		go.name = label;

		Transform labelChild = go.transform.GetChild(0);
		labelChild.GetComponent<Text>().text = label;

		for (int i = 0; i < ChoiceEngineCore.core.nodes.Count; i++) {
			//Mark the current node on the visualizer chart with a distinguishable color.
			if (c_node == ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1]) {
				go.GetComponent<Image>().color = Color.green;
			}
		}

		usedXList.Add(x);
		usedYList.Add(y);
		return go;
	}
	/* ------------------------------------------------ */
	void setup(GameObject go, GameObject pos) {
		go.transform.SetParent(transform.GetChild(0));
		// Placed as the first sibling so the line is drawn behind the boxes.
		go.transform.SetSiblingIndex(0);
		go.transform.position = pos.transform.position;

		go.AddComponent<RectTransform>();
		Image img = go.AddComponent<Image>();
		img.sprite = lineTxt;
		// The scale of 10 is why DrawLine multiplies the length by 10.
		go.GetComponent<RectTransform>().localScale = new Vector3(10, 10, 10);

		Color myColor = new Color();
		ColorUtility.TryParseHtmlString(prefab_and_lines_hex_color, out myColor);
		img.color = myColor;
	}
	/* ------------------------------------------------ */
	void DrawLine(GameObject origin, GameObject target) {
		Vector3 difference = target.transform.position - origin.transform.position;

		origin.GetComponent<RectTransform>().sizeDelta = new Vector2(1, Vector3.Distance(target.transform.position, origin.transform.position) * 10);
		// With the pivot at a corner the line reaches from origin toward the target; angle_adj
		// turns the sprite's axis to point along that direction.
		origin.GetComponent<RectTransform>().pivot = new Vector2(1, 1);

		origin.GetComponent<RectTransform>().transform.position = origin.transform.position;
		float rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
		origin.GetComponent<RectTransform>().transform.rotation = Quaternion.Euler(0f, 0f, rotationZ + angle_adj);
	}
}
