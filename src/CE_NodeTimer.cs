/*
 * Auto-advances timed nodes. Each frame, Update reads the current node as the last entry of
 * ChoiceEngineCore.core.nodes. When a NodeTimerInfo matches that node, it starts a coroutine that
 * waits waitTime seconds and, if the node is still current, calls genAdd(nextNode, false).
 * switchingNode holds the node whose timer is running, with -9991 meaning none, so one visit
 * starts one timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CE_NodeTimer : MonoBehaviour {

    public List<NodeTimerInfo> nodeTimers = new List<NodeTimerInfo>();
    private Coroutine switchNodeRoutine;
    private int switchingNode = -9991;

    private void Update() {
        // Leaving the timed node lets a return to it start a fresh timer.
        if (switchingNode != ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1]) {
            switchingNode = -9991;
        }
        foreach (NodeTimerInfo info in nodeTimers) {
            // A second entry for the same node is skipped, since switchingNode already equals it.
            if (info.node == ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1] && switchingNode != info.node) {
                switchingNode = info.node;

                if (switchNodeRoutine != null) {
                    StopCoroutine(switchNodeRoutine);
                }

                switchNodeRoutine = StartCoroutine(switchNode(info));
            }
        }
    }

    IEnumerator switchNode(NodeTimerInfo info) {
        yield return new WaitForSeconds(info.waitTime);

        if (ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1] == info.node) {
            ChoiceEngineCore.core.genAdd(info.nextNode, false);
        }

        switchingNode = -9991;
    }
}

[Serializable]
public class NodeTimerInfo {
    [Tooltip("The node on which the timer will be started.")]
    public int node;

    [Tooltip("The next node to be loaded once the time has passed.")]
    public int nextNode;

    [Tooltip("Time to wait before switching nodes.")]
    public float waitTime;
}
