/*
 * Keeps a public flag saying whether any object in checkList is active, recomputed every frame,
 * and publishes the instance through the static clickCore in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class CE_AntiClickThrough : MonoBehaviour
{
    public static CE_AntiClickThrough clickCore;
    public List<GameObject> checkList;
    public bool active;
    
	//Use this for initialization
	void Awake ()
	{
	    clickCore = this;
	}
	
	//Update is called once per frame
	void Update ()
	{
	    // Stops at the first active object; an empty or all-null list leaves the flag at its old
	    // value.
	    foreach (GameObject g in checkList)
	    {
	        if(g == null)continue;
	        if (g.activeSelf)
	        {
                active = true;
	            break;
	        }else
	            active = false;
	    }
	}
}
