/*
 * Adds a time limit to chosen nodes. Each frame, Update looks for an entry whose node is the last
 * visited one. On first arrival there it stops any running timer and starts a new countdown. The
 * countdown shows the remaining time, ends early if the story leaves the node, and otherwise sends
 * the story to the redirect node. curCdiNode stops the timer from restarting every frame while the
 * node stays current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One timed node: where the timer runs, how many seconds it lasts and where a timeout leads.
/// </summary>
[Serializable] public class countDownInfo{
    [Space(10)][Header("Id of the node on which the count down should occur")][Space(5)]
    public int countDownNode;
    [Space(10)][Header("Time in seconds")][Space(5)]
    public float timeToChoose;
    [Space(10)][Header("The node to which the player should be redirected to in case of failure")][Space(5)]
    public int redirectNode;
}


public class CE_CountDown : MonoBehaviour {
    public List<countDownInfo> countDownList = new List<countDownInfo>();
    public GameObject countDownObject;
    Coroutine countDownRoutine;
    int curCdiNode = -1;

    void Update()
    {
        foreach(countDownInfo cdi in countDownList)
        {
            if(ChoiceEngineCore.core.nodes.Count >= 1)
                if(ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1] == cdi.countDownNode)
                {
                    if(curCdiNode != cdi.countDownNode)
                    {
                        curCdiNode = cdi.countDownNode;
                        if (countDownRoutine != null)
                            StopCoroutine(countDownRoutine);
                        countDownRoutine = StartCoroutine(countDown(cdi.timeToChoose, cdi.countDownNode, cdi.redirectNode));
                        break;
                    }
                }
        }
    }

    IEnumerator countDown(float s, int node, int redirectNode)
    {
        countDownObject.transform.GetChild(0).gameObject.GetComponent<Text>().text = s.ToString();
        countDownObject.SetActive(true);

        // The time drops in 0.1 second steps and the loop also runs at zero, so 5 seconds gives
        // about 51 updates.
        float temps = s;
        
        while(temps >= 0 && ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count-1] == node)
        {
            countDownObject.transform.GetChild(0).gameObject.GetComponent<Text>().text = temps.ToString("F2");
            yield return new WaitForSeconds(0.1f);
            temps -= 0.1f;
        }

        countDownObject.SetActive(false);

        if (ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1] == node)
        {
            ChoiceEngineCore.core.genAdd(redirectNode, false);
        }

        // Clearing curCdiNode lets the same node start a fresh timer when it is reached again.
        curCdiNode = -1;
    }
}
