/*
 * Lists save slots in the main menu and loads one on confirmation. gen rebuilds the list from each
 * .dat file in the persistent data path except playerData.dat. Each slot shows the file's name,
 * its creation time and any same-named .png screenshot, and its buttons lead to confirmLoad and
 * confirmDeletion. Both confirm methods share one window and button and replace its listener each
 * time. Load stores the chosen name in PlayerPrefs, reads the saved level from the file's
 * PlayerData and switches to that scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.SceneManagement;

// Load game in main menu
public class CE_MainMenuLoadGame : MonoBehaviour {

    /// <summary>
    /// Set from the save's currentLevel in Load; when the file doesn't exist it keeps its last
    /// value, 0 at first.
    /// </summary>
    int scene_id;
    public GameObject loadGameWindow; // Window that allows user to confirm load
    public GameObject LoadWindow; // Windows with saves
    public GameObject slotPrefab; // Slot prefab
    public Transform loadWindowSaves; // Saves go there
    public GameObject confirmationWindow; // Window that allows user to confirm deletion (because it seems like deletion just deletes GO instead of destroying GO (Which means that 'delete' wasn't actually deleting if you haven't refreshed saves))
    public GameObject confirmationButton; // Button that starts deletion
    public GameObject confirmationText; // Text shown in deletion confirmation window
    public bool fade_on_load = true;

    // Actual load
    public void Load(string filePath){
        loadGameWindow.SetActive(false);
        // The loadPath key is written even when the file doesn't exist.
        PlayerPrefs.SetString("loadPath", filePath);
        if(File.Exists(Application.persistentDataPath + "/" + filePath)){
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new SaveDataBinder();
            FileStream file = File.Open(Application.persistentDataPath + "/" + filePath, FileMode.Open);
            PlayerData data;
            // There's no catch here: a deserialization error closes the file and then propagates
            // out of Load before any scene change.
            try{
                data = (PlayerData) bf.Deserialize(file);
            } finally{
                file.Close();
            }

            scene_id = data.currentLevel;
        }
        
        if (fade_on_load) {
            CE_Fade.fade.fadeOutStarter();
            IEnumerator coroutine = CE_FunctionDB.core.waitForFade(scene_id);
            CE_FunctionDB.core.StartCoroutine(coroutine);
        } else {
            // Without a fade, globalSave runs before LoadScene replaces the scene.
            CE_GlobalDataLoader.core.globalSave();
            SceneManager.LoadScene(scene_id);
        }
    }

    // Generate load files
    public void gen(){
        foreach(Transform child in loadWindowSaves){
            Destroy(child.gameObject);
        }
        string[] fileNames = Directory.GetFiles(Application.persistentDataPath);
        for (int i = 0; i < fileNames.Length; i++) {
            string filePath = fileNames[i];
            // Matches paths ending in .dat. data.gdat ends in "gdat" in its last four characters,
            // so it isn't listed.
            if (filePath.Length > 4 && filePath.Substring(filePath.Length - 4, 4) == ".dat") {
                if (Path.GetFileName(filePath) != "playerData.dat"){
                    GameObject newSlot = Instantiate(slotPrefab, loadWindowSaves);
                    newSlot.transform.GetChild(0).transform.GetChild(0).gameObject.GetComponent<Text>().text = 
                        Path.GetFileNameWithoutExtension(filePath) + " : " + File.GetCreationTime(filePath);

                    // Check for screenshot, load if found
                    if(File.Exists(Application.persistentDataPath + "/" + Path.GetFileNameWithoutExtension(filePath) + ".png")){
                        byte[] pngBytes = File.ReadAllBytes(Application.persistentDataPath + "/" + Path.GetFileNameWithoutExtension(filePath) + ".png");
                        // The 2x2 size is temporary; LoadImage resizes the texture to the PNG's
                        // dimensions.
                        Texture2D tex = new Texture2D(2, 2);
                        tex.LoadImage(pngBytes);
                        Sprite screenshotSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100.0f);
                        newSlot.GetComponent<Image>().sprite = screenshotSprite;
                    }

                    // Assign load button, delete button
                    Button newGameButton = newSlot.GetComponent<Button>();
                    // filePath is declared inside the loop body, so each listener captures its own
                    // path.
                    newGameButton.onClick.AddListener(() => {
                        confirmLoad(filePath);
                    });

                    Button deleteButton = newSlot.transform.GetChild(1).GetComponent<Button>();
                    deleteButton.onClick.AddListener(() => {
                        // confirmDeletion receives the bare file name, while confirmLoad receives
                        // the full path and strips it itself.
                        confirmDeletion(Path.GetFileName(filePath));
                    });
                }
            }
        }
    }

    public void confirmLoad(string filepath){
        Button confirmButton = confirmationButton.GetComponent<Button>();
        // The shared button keeps only the latest action, so an earlier load or delete request
        // can't fire along with this one.
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(() => {
            Load(Path.GetFileName(filepath));
            confirmationWindow.SetActive(false);
        });
        confirmationText.GetComponent<Text>().text = "Load file \"" + Path.GetFileName(filepath) + "\" ?";
        confirmationWindow.SetActive(true);
    }

    public void confirmDeletion(string filepath){
        Button confirmButton = confirmationButton.GetComponent<Button>();
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(() => {
            // gen runs after the delete so the list is rebuilt without the removed file. The
            // screenshot is removed afterwards; it was never listed as a slot, since it isn't a
            // .dat file.
            File.Delete(Application.persistentDataPath + "/" + filepath);
            gen();
            confirmationWindow.SetActive(false);

            if(File.Exists(Application.persistentDataPath + "/" + Path.GetFileNameWithoutExtension(filepath) + ".png")){
                File.Delete(Application.persistentDataPath + "/" + Path.GetFileNameWithoutExtension(filepath) + ".png");
            }
        });

        confirmationText.GetComponent<Text>().text = "Delete file \"" + Path.GetFileName(filepath) + "\" ?";
        confirmationWindow.SetActive(true);
    }
}
