/*
 * Destroys its own game object on any frame where the active scene is the main menu scene (while
 * usingMainMenu is on) or one of the extra scene names listed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CE_AutoDestroy : MonoBehaviour
{
    [Space(5)]
    [Header("Is a main menu being used?")]
    [Space(5)]
    public bool usingMainMenu = true;

    [Space(5)]
    [Header("The name of the main menu scene.")]
    [Space(5)]
    public string main_menu_scene_name = "main_menu";

    [Space(5)]
    [Header("Other scenes on which you wish the object to be destroyed.")]
    [Space(5)]
    public List<string> other_scene_names = new List<string>();

    void Update()
    {
        // Names are compared exactly, case included, against the name Unity reports for the active
        // scene.
        if (usingMainMenu)
            if (SceneManager.GetActiveScene().name == main_menu_scene_name) Destroy(gameObject);

        if (other_scene_names.Count > 0)
            if(other_scene_names.Contains(SceneManager.GetActiveScene().name)) Destroy(gameObject);

    }
}
