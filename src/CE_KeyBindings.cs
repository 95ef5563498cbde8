/*
 * Polls keys every frame in the main scene. The log, hide-text and inventory keys toggle their
 * objects only while no object in preventKeybinds is active and the key is listed in allowedKeys.
 * The escape-menu key ignores those checks: it first closes any active objects in closeOnEscape
 * and toggles the escape menu only when none were open. Opening the log or inventory also
 * refreshes it through CE_Backlog or CE_Inventory on this same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

// Script to handle keyBinds and ESC key on main_scene. Disables objects like backlog, setting, etc..
public class CE_KeyBindings : MonoBehaviour {
    // Prevents mistaking keys
    public List<string> allowedKeys = new List<string> {"a","b","c","d","e","f","g","h","i","j","k","l","m","n","o","p","q","r","s","t","u","v","w","x","y","z"};

    [Space(10)]
    [Header ("Keys (some overwritten by settings).")]
    [Space(5)]
    public string logKey;
    public string hideText;
    public string escMenuKey;
    public string inventoryKey;

    [Space(15)]
    [Header ("Objects to be disabled.")]
    [Space(5)]
    public GameObject logArea;
    public GameObject textArea;
    public GameObject escMenuObject;
    public GameObject inventory;

    // Duh, when escape, close everything inside
    [Space(15)]
    [Header ("A list of objects to be disabled on ESC")]
    [Space(5)]
    public List<GameObject> closeOnEscape = new List<GameObject>();

    // Prevents writing during an action
    [Space(15)]
    [Header ("A list of objects to prevent keybindings from working.")]
    [Space(5)]
    public List<GameObject> preventKeybinds = new List<GameObject>();

    void Update () {
        bool allowBinds = true;
        foreach(GameObject obj in preventKeybinds){
            if(obj.activeSelf == true){
                allowBinds = false;
                break;
            }
        }

        // The allowedKeys check keeps Input.GetKeyDown from being called with a key name it
        // doesn't know, such as an empty or misspelled value from settings, which would throw.
        if(allowBinds && allowedKeys.Contains(logKey) && Input.GetKeyDown(logKey)){
            toggleObject(logArea, 1);
        }
        if(allowBinds && allowedKeys.Contains(hideText) && Input.GetKeyDown(hideText)){
            toggleObject(textArea, -1);
        }
        if(allowBinds && allowedKeys.Contains(inventoryKey) && Input.GetKeyDown(inventoryKey)){
            toggleObject(inventory, 2);
        }
        if(Input.GetKeyDown(escMenuKey)){
            bool somethingChanged = false;

            // If something in list is opened, it should be closed instead of opening settings
            foreach(GameObject obj in closeOnEscape){
                if(obj.activeSelf == true){
                    obj.SetActive(false);
                    somethingChanged = true;
                }
            }

            if(somethingChanged == false){
                toggleObject(escMenuObject, -1);
            }

        }
    }

    /// <summary>
    /// specialFunction runs a refresh only when the object is being opened: 1 rebuilds the backlog,
    /// 2 respawns the inventory, and any other value (callers pass -1) just toggles.
    /// </summary>
    void toggleObject(GameObject obj, int specialFunction){
        if(obj.activeSelf == true){
            obj.SetActive(false);
        } else {
            obj.SetActive(true);
            switch(specialFunction){
                case 1:
                    GetComponent<CE_Backlog>().showLog();
                    break;
                case 2:
                    GetComponent<CE_Inventory>().spawn();
                    break;
                default:
                    break;
            }
        }
    }
}
