/*
 * Saves and restores the game state in binary files under persistentDataPath and runs the save and
 * load slot windows. The saved state is the node history of each scene, character affection,
 * obtained items and custom variables. Save writes the active scene's node list into the shared
 * PlayerData, adds the database exports and serializes it. LoadingCore reads a file through
 * SaveDataBinder. If the save belongs to another scene, it stores the name under the PlayerPrefs
 * key "loadPath" and loads that scene, whose Start reads the key and finishes the load. GUI
 * callbacks rewire one confirmation button before showing it, and saves take a thumbnail through a
 * coroutine that writes temp.png and then copies it beside the .dat.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class CE_SaveLoad : MonoBehaviour
{
    /// <summary>
    /// Kept so that a new Save can stop an icon animation that is still running before it starts
    /// another.
    /// </summary>
    private Coroutine saveCoroutine;
    

    /// <summary>
    /// Shared by the overwrite, load and delete prompts. Each prompt replaces the button's
    /// listeners before showing the window.
    /// </summary>
    public GameObject confirmationWindow;
    public GameObject confirmationButton;
    public GameObject confirmationText;
    public GameObject newSaveWindow;
    public GameObject newSaveButton;
    public GameObject newSaveInput;
    public GameObject SaveWindow;
    public GameObject LoadWindow;
    /// <summary>
    /// gen expects this layout: the root has an Image and a Button, child 0's child 0 holds the
    /// label Text, and child 1 holds the delete Button.
    /// </summary>
    public GameObject slotPrefab;
    public Transform saveWindowSaves;
    public Transform loadWindowSaves;
    public GameObject saveIconObject;

    public bool enableSaveIcon = true;
    /// <summary>
    /// Added to or taken from the icon's alpha once per frame. At 0.1 a fade from 0 to 1 takes
    /// about ten frames.
    /// </summary>
    public float saveIconFadeSpeed = 0.1f;
    public float saveIconStayDelay = 1.0f;
    /// <summary>
    /// Number of full fade-in, hold and fade-out cycles in each icon animation.
    /// </summary>
    public int saveIconFadeCounter = 2;

    /// <summary>
    /// Stops a second saveAnimation from running while one is active. The coroutine clears it
    /// itself on completion.
    /// </summary>
    bool saving = false;

    /// <summary>
    /// Shared between saving and loading. LoadingCore replaces it with the file it read, so a later
    /// Save writes back the node lists of other scenes as well.
    /// </summary>
    PlayerData data = new PlayerData();

    /// <summary>
    /// Handle of the pending screenshot capture, so that a newer capture can cancel it.
    /// </summary>
    private Coroutine captureRoutine;

    /// <summary>
    /// Runs only outside WebGL. The "loadPath" key exists only when LoadingCore switched scenes to
    /// finish a load.
    /// </summary>
    private void Start()
    {
        if (Application.platform != RuntimePlatform.WebGLPlayer)
        {
            if (PlayerPrefs.HasKey("loadPath"))
            {

                bool flagLoad = false;
                // The stored name already starts with a slash, because LoadingCore adds one before
                // storing it.
                if (File.Exists(Application.persistentDataPath + "/" + PlayerPrefs.GetString("loadPath")))
                {
                    // Set before LoadingCore runs, so the engine core knows this scene start comes
                    // from a load.
                    ChoiceEngineCore.core.customLoadOnStart = true;
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new SaveDataBinder();
                    FileStream file = File.Open(Application.persistentDataPath + "/" + PlayerPrefs.GetString("loadPath"), FileMode.Open);
                    PlayerData savedData;
                    try
                    {
                        savedData = (PlayerData)bf.Deserialize(file);
                    }
                    finally
                    {
                        file.Close();
                    }

                    // The file is read here only to check its scene. If that scene is still not
                    // the active one, the scene is loaded again and the key stays, so the next
                    // Start repeats the check.
                    int lvl = savedData.currentLevel;
                    if (lvl != SceneManager.GetActiveScene().buildIndex)
                    {
                        SceneManager.LoadScene(lvl);
                    }
                    else {
                        flagLoad = true;
                        LoadingCore(PlayerPrefs.GetString("loadPath"));
                    }
                }
                else
                {
                    ChoiceEngineCore.core.customLoadOnStart = false;
                }
                // The key is deleted only after a load in the matching scene, so it survives the
                // scene change it was created for.
                if (flagLoad)
                {
                    PlayerPrefs.DeleteKey("loadPath");
                    flagLoad = false;
                }

            }
            else
            {
                ChoiceEngineCore.core.customLoadOnStart = false;
            }
        }
    }

    /// <summary>
    /// Quick load of the fixed file written by quickSave.
    /// </summary>
    public void Load()
    {
        LoadingCore("playerData.dat");


        
    }

    /// <summary>
    /// Restores a save by file name relative to persistentDataPath. If the save belongs to another
    /// scene, it records the name and loads that scene, whose Start finishes the load.
    /// </summary>
    public void LoadingCore(string savename)
    {
        if (Application.platform != RuntimePlatform.WebGLPlayer)
        {
            // The slash joins the name to persistentDataPath. This prefixed form is also what gets
            // stored in PlayerPrefs.
            savename = "/" + savename;

            if (File.Exists(Application.persistentDataPath + savename))
            {

                GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.ResetAutoModes();

                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SaveDataBinder();
                FileStream file = File.Open(Application.persistentDataPath + savename, FileMode.Open);
                try
                {
                    // Replaces the shared data field, not just a local copy, so a following Save
                    // keeps every scene entry from this file.
                    data = (PlayerData)bf.Deserialize(file);
                }
                finally
                {
                    file.Close();
                }

                // Returns before any engine state changes. The target scene's Start calls
                // LoadingCore again once it is active.
                int lvl = data.currentLevel;
                if (lvl != SceneManager.GetActiveScene().buildIndex)
                {
                    PlayerPrefs.SetString("loadPath", savename);
                    SceneManager.LoadScene(lvl);
                    return;
                }

                ChoiceEngineCore.core.sTextCoroutine();
                ChoiceEngineCore.core.NameCheck();


               
                // An entry for this level always exists in a file written by Save, because Save
                // adds one for the active scene before it records currentLevel.
                ChoiceEngineCore.core.nodes = findNodeListByLevel(data.currentLevel, data.nodes);


                // Shows the last node of the history, which is where the player was when saving.
                // An empty history would index -1 and throw.
                ChoiceEngineCore.core.gen(ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1], true);


                //sets affection
                int i = 0;
                // Values are matched to the database by position. A save holding fewer values than
                // the database has entries throws an out-of-range exception.
                foreach (character aff in CE_Database.core.characters)
                {
                    aff.current_affection = data.affection[i];
                    i++;
                }
                CE_Characters.core.UpdateAffections();
                //sets items
                i = 0;
                foreach (Items item in CE_Database.core.items_list)
                {
                    item.obtained = data.items[i];
                    i++;
                }
                //sets variables
                i = 0;
                // Non-permanent variables were exported as 0, so they come back as 0 here.
                foreach (customVariable vars in CE_Database.core.custom_variables)
                {
                    vars.value = data.variables[i];
                    i++;
                }


                // Rebuilds the scene by replaying every dialogue whose node is in the history.
                // Later matches overwrite earlier ones, so the order of dialogue_prefs decides
                // which background, music, video and portrait win. -1 means "never set": it leaves
                // the background and music alone and hides the video and portrait.
                int c = -1, b = -1, v = -1, p = -1;
                List<int> pTK = new List<int>();
                List<int> charSpr = new List<int>();
                List<GameObject> prefs = new List<GameObject>();
                bool loopsBackgroundVideo = false;
                List<soundEffect> soundEffects = new List<soundEffect>();
                for (int iPref = 0; iPref < ChoiceEngineCore.core.dialogue_prefs.Count; iPref++)
                {
                    // Checks every history node against this dialogue. A node that appears twice
                    // in the history applies the dialogue twice.
                    for (int node = 0; node < ChoiceEngineCore.core.nodes.Count; node++)
                    {
                        dialogue instance = ChoiceEngineCore.core.dialogue_prefs[iPref];
                        if (ChoiceEngineCore.core.nodes[node] == instance.node)
                        {


                            // Sprite and prefab lists change only when a matching dialogue has
                            // entries. Dialogues with none carry the earlier lists forward.
                            if (instance.characterSprites.Count > 0)
                            {
                                // Copies, so the -1 and null marks below leave the dialogue's own
                                // data alone.
                                charSpr = new List<int>(instance.characterSprites);
                            }
                            if (instance.prefabs.Count > 0)
                            {
                                prefs = new List<GameObject>(instance.prefabs);
                            }

                            // An empty keep list clears the carried one, so the last matching
                            // dialogue alone decides which slots survive.
                            if (instance.spawnPointsToKeep.Count > 0)
                            {
                                pTK = new List<int>(instance.spawnPointsToKeep);
                            }
                            else
                            {
                                pTK.Clear();
                            }


                            if (instance.change_background == true)
                            {
                                b = instance.backgroundImageId;
                            }


                            if (instance.change_sound == true)
                            {
                                c = instance.soundId;

                            }

                            // Matches are collected first and removed afterwards, because removing
                            // from soundEffects while looping over it would throw.
                            List<soundEffect> SEToDelete = new List<soundEffect>();
                            foreach (int seId in instance.soundEffectsToKill)
                            {
                                foreach (soundEffect se in soundEffects)
                                {
                                    if (se.id == seId)
                                    {
                                        SEToDelete.Add(se);
                                    }
                                }
                            }
                            foreach (soundEffect se in SEToDelete)
                            {
                                if (soundEffects.Contains(se))
                                {
                                    soundEffects.Remove(se);
                                }
                            }



                            if (instance.soundEffects.Count > 0)
                            {
                                foreach (soundEffect se in instance.soundEffects)
                                {

                                    // Looping effects from any earlier node persist until a later
                                    // dialogue kills them by id. One-shot effects are kept only
                                    // from the dialogue at the final node, since earlier ones
                                    // would already have finished.
                                    if (se.playOnLoop || ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1] == instance.node)
                                    {

                                        soundEffects.Add(se);
                                    }
                                }
                            }



                            if (instance.setBackgroundVideo == true)
                            {
                                v = instance.backgroundVideoId;
                                loopsBackgroundVideo = instance.loopBackgroundVideo;
                            }
                            // If a dialogue sets both flags, hiding wins.
                            if (instance.hideCharPortrait == true)
                            {
                                p = -1;
                            }
                            else if (instance.showCharPortrait == true)
                            {
                                p = instance.characterPortraitId;
                            }
                        }
                        
                    }
                   
                }
                // Slots whose index is not in the keep list are blanked: -1 for sprites, null for
                // prefabs. Then the dialogue at the last node spawns these lists and gets its own
                // back.
                if (pTK.Count > 0)
                {
                    // Example: keep list {0, 2} and sprites [5, 7, 9] give [5, -1, 9]. With an
                    // empty keep list this whole block is skipped and no characters are spawned
                    // here.
                    for (int chSpr = 0; chSpr < charSpr.Count; chSpr++)
                    {
                        if (!pTK.Contains(chSpr))
                        {
                            charSpr[chSpr] = -1;
                        }
                    }
                    for (int pre = 0; pre < prefs.Count; pre++)
                    {
                        if (!pTK.Contains(pre))
                        {
                            prefs[pre] = null;

                        }
                    }
                    for (int inst = 0; inst < ChoiceEngineCore.core.dialogue_prefs.Count; inst++)
                    {
                        if (ChoiceEngineCore.core.dialogue_prefs[inst].node == ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1])
                        {
                            List<int> ownSprites = ChoiceEngineCore.core.dialogue_prefs[inst].characterSprites;
                            List<GameObject> ownPrefabs = ChoiceEngineCore.core.dialogue_prefs[inst].prefabs;
                            // The accumulated lists are swapped in only for the spawnCharacters
                            // call, and the dialogue's own lists are put back right after. The
                            // break means only the first dialogue at the last node spawns.
                            ChoiceEngineCore.core.dialogue_prefs[inst].characterSprites = charSpr;
                            ChoiceEngineCore.core.dialogue_prefs[inst].prefabs = prefs;
                            ChoiceEngineCore.core.spawnCharacters(inst, true);
                            ChoiceEngineCore.core.dialogue_prefs[inst].characterSprites = ownSprites;
                            ChoiceEngineCore.core.dialogue_prefs[inst].prefabs = ownPrefabs;
                            break;
                        }
                    }
                }

                //stop all sound (including global sound effects)
                AudioSource[] sources = CE_ReferenceHolder.core.AudioHolder.GetComponents<AudioSource>();
                
                // Removes every AudioSource on the holder, which clears previously playing effects
                // before the replayed ones are added.
                foreach (AudioSource source in sources)
                {
                    Destroy(source);
                }

                //play correct sfx
                foreach (soundEffect se in soundEffects)
                {
                    // Each effect gets a fresh source, is registered in globalSoundEffects and
                    // plays at the stored volume. When the clip id finds no clip, the source is
                    // still added and registered but stays silent.
                    AudioSource asource = CE_ReferenceHolder.core.AudioHolder.AddComponent<AudioSource>();
                    asource.volume = CE_Database.core.soundVolume;
                    se.audioSource = asource;
                    CE_Database.core.globalSoundEffects.Add(se);
                    asource.Stop();
                    AudioClip clip = CE_FunctionDB.core.getAudioClipById(se.audioClipId);
                    if (clip != null)
                    {
                        asource.clip = clip;
                        asource.loop = se.playOnLoop;
                        asource.Play();
                    if (!se.playOnLoop)
                    {
                        StartCoroutine(CE_FunctionDB.core.audioSourceKiller(se));
                    }

                }




                    
                }



                //set correct bg image
                if (b != -1)
                {
                    // With -1, no dialogue in the history changed the background, so the image
                    // already shown stays.
                    ChoiceEngineCore.core.background_object.GetComponent<UnityEngine.UI.Image>().sprite = CE_FunctionDB.core.getImageById(b);
                }
                
                //play correct music
                if (c != -1)
                {
                    // Music plays on the first AudioSource of this object, so at least one must be
                    // attached.
                    AudioSource[] sourcesInstance = this.GetComponents<AudioSource>();
                    AudioSource musicSource = sourcesInstance[0];
                    ChoiceEngineCore.core.sCoroutine();
                    musicSource.Stop();
                    musicSource.volume = CE_Database.core.soundVolume;
                    AudioClip clip = CE_FunctionDB.core.getAudioClipById(c);
                    // Unity's implicit bool on the clip is false for null or destroyed objects.
                    if (clip)
                    {
                        musicSource.clip = CE_FunctionDB.core.getAudioClipById(c);
                        musicSource.Play();
                    }
                }

                
                //set current portrait
                GameObject CharPortrait = ChoiceEngineCore.core.charPortrait;
                // -1 covers both "no dialogue showed a portrait" and "the latest relevant dialogue
                // hid it".
                if (p != -1)
                {
                    CharPortrait.GetComponent<Image>().sprite = CE_FunctionDB.core.getImageById(p);
                    CharPortrait.SetActive(true);
                }
                else
                {
                    CharPortrait.SetActive(false);
                }
                

                // The player is stopped before its clip and looping flag change, activated if
                // hidden, then started through PlayPreparedVideo. With no video in the history,
                // DisableBackgroundVideo turns it off.
                if(v != -1)
                {
                    ChoiceEngineCore.core.videoPlayerObject.GetComponent<UnityEngine.Video.VideoPlayer>().Stop();
                    ChoiceEngineCore.core.videoPlayerObject.GetComponent<UnityEngine.Video.VideoPlayer>().clip = CE_FunctionDB.core.getVideoClipById(v);
                    ChoiceEngineCore.core.videoPlayerObject.GetComponent<UnityEngine.Video.VideoPlayer>().isLooping = loopsBackgroundVideo;
                    if (!ChoiceEngineCore.core.videoPlayerObject.activeSelf)
                    {
                        ChoiceEngineCore.core.videoPlayerObject.SetActive(true);
                    }
                    ChoiceEngineCore.core.PlayPreparedVideo(ChoiceEngineCore.core.videoPlayerObject.GetComponent<UnityEngine.Video.VideoPlayer>());
                }
                else
                {
                    ChoiceEngineCore.core.DisableBackgroundVideo();
                }


                

            }
        }

    }





    #region GUI bindings

    /// <summary>
    /// Listeners are cleared first so that opening the window several times does not stack save
    /// handlers. On confirm, the typed name is saved, the save list is rebuilt and the window
    /// closes.
    /// </summary>
    public void confirmSave()
    {
        var btn = newSaveButton.GetComponent<Button>();
        btn.onClick.RemoveAllListeners();

        btn.onClick.AddListener(() =>
        {
            newSave(newSaveInput.GetComponent<InputField>().text);
            gen(0);

            newSaveWindow.SetActive(false);
        });
        newSaveWindow.SetActive(true);
    }
    /// <summary>
    /// Only the file name is passed on, because Save prepends persistentDataPath. The name keeps
    /// its .dat extension, and standardSave strips it for the thumbnail.
    /// </summary>
    public void confrimOverwrite(string filepath)
    {
        var btn = confirmationButton.GetComponent<Button>();
        btn.onClick.RemoveAllListeners();

        btn.onClick.AddListener(() =>
        {
            standardSave(Path.GetFileName(filepath));

            confirmationWindow.SetActive(false);
        });

        confirmationText.GetComponent<Text>().text = "Overwrite save file \"" + Path.GetFileNameWithoutExtension(filepath) + "\" ?";
        confirmationWindow.SetActive(true);
    }
    /// <summary>
    /// LoadingCore receives the bare file name. The window and load list close even when the load
    /// moves to another scene.
    /// </summary>
    public void confirmLoad(string filepath)
    {
        var btn = confirmationButton.GetComponent<Button>();
        btn.onClick.RemoveAllListeners();

        btn.onClick.AddListener(() =>
        {
            LoadingCore(Path.GetFileName(filepath));

            confirmationWindow.SetActive(false);
            LoadWindow.SetActive(false);
        });

        confirmationText.GetComponent<Text>().text = "Load file \"" + Path.GetFileNameWithoutExtension(filepath) + "\" ?";
        confirmationWindow.SetActive(true);
    }
    /// <summary>
    /// filepath is already a bare file name here, because gen passes Path.GetFileName. genInt picks
    /// the list to rebuild: 0 for the save list, 1 for the load list. The matching thumbnail is
    /// deleted too.
    /// </summary>
    public void confirmDeletion(string filepath, int genInt)
    {
        var btn = confirmationButton.GetComponent<Button>();
        btn.onClick.RemoveAllListeners();

        btn.onClick.AddListener(() =>
        {
            File.Delete(Application.persistentDataPath + "/" + filepath);
            gen(genInt);

            confirmationWindow.SetActive(false);
            if (File.Exists(Application.persistentDataPath + "/" + Path.GetFileNameWithoutExtension(filepath) + ".png")){
                File.Delete(Application.persistentDataPath + "/" + Path.GetFileNameWithoutExtension(filepath) + ".png");
            }
        });

        confirmationText.GetComponent<Text>().text = "Delete file \"" + Path.GetFileNameWithoutExtension(filepath) + "\" ?";
        confirmationWindow.SetActive(true);
    }

    #endregion

    /// <summary>
    /// filename must not be null. An empty name becomes "save". The first free index wins: with
    /// save_0.dat and save_1.dat present this writes save_2.dat, and if only save_1.dat exists it
    /// reuses save_0.dat.
    /// </summary>
    public void newSave(string filename)
    {
        if (filename.Length <= 0)
        {
            filename = "save";
        }
        int index = 0;
        while (File.Exists(Application.persistentDataPath + "/" + filename + "_" + index.ToString() + ".dat"))
        { 
            index++;
        }
        standardSave(filename + "_" + index.ToString() + ".dat");
    }

    /// <summary>
    /// Hides the save window and starts the thumbnail first. The capture waits for the end of the
    /// frame, so the .dat is written before the .png.
    /// </summary>
    public void standardSave(string filename)
    {
        screenGrabber(Path.GetFileNameWithoutExtension(filename));
        Save(filename);
        
    }

    /// <summary>
    /// Fixed names playerData.dat and playerData.png. gen skips playerData.dat, so the quick save
    /// never appears in the slot lists.
    /// </summary>
    public void quickSave()
    {
        tempCapture("playerData");
        Save("playerData.dat");
        
    }

    /// <summary>
    /// Does nothing on WebGL. The icon animation runs alongside the write, which finishes within
    /// this call.
    /// </summary>
    public void Save(string filename)
    {
        if (Application.platform != RuntimePlatform.WebGLPlayer)
        {
            if (enableSaveIcon)
            {
                if (saveCoroutine != null)
                {
                    StopCoroutine(saveCoroutine);
                    // The stopped run never clears its flag, which would keep the new run from
                    // starting and leave the icon on screen.
                    saving = false;
                }
                saveCoroutine = StartCoroutine(saveAnimation());
            }

            BinaryFormatter bf = new BinaryFormatter();
            // File.Create replaces any existing file with that name.
            FileStream file = File.Create(Application.persistentDataPath + "/" + filename);



            // Updates this scene's entry or appends a new one. Entries for other scenes, taken
            // from the last loaded file, are kept unchanged.
            bool nodesFin = false;
            foreach (levelNodes levNod in data.nodes)
            {
                if (levNod.levelIndex == SceneManager.GetActiveScene().buildIndex)
                {
                    // Stores a reference to the engine's node list, which is serialized as it
                    // stands at this moment.
                    levNod.nodes = ChoiceEngineCore.core.nodes;
                    nodesFin = true;
                    break;
                }
            }
            if (!nodesFin)
            {
                levelNodes lvlns = new levelNodes();
                lvlns.levelIndex = SceneManager.GetActiveScene().buildIndex;
                lvlns.nodes = ChoiceEngineCore.core.nodes;
                data.nodes.Add(lvlns);
            }



            data.currentLevel = SceneManager.GetActiveScene().buildIndex;

            data.affection = exportAffections();
            data.items = exportItems();
            data.variables = exportVariables();


            bf.Serialize(file, data);
            file.Close();

            // The global data is saved after every slot save, quick save included.
            CE_GlobalDataLoader.core.globalSave();
        }
    }

    /// <summary>
    /// Order follows CE_Database.characters, which LoadingCore relies on when it assigns values by
    /// index.
    /// </summary>
    public List<int> exportAffections()
    {
        List<int> tempAff = new List<int>();
        foreach(character aff in CE_Database.core.characters)
        {
            tempAff.Add(aff.current_affection);
        }
        return tempAff;
    }

    /// <summary>
    /// Non-permanent variables are written as 0 rather than skipped, so the indexes stay aligned
    /// with the database.
    /// </summary>
    public List<int> exportVariables()
    {
        List<int> tempVars = new List<int>();
        foreach(customVariable vars in CE_Database.core.custom_variables)
        {
            if (vars.permanent)
            {
                tempVars.Add(vars.value);
            }
            else
            {
                tempVars.Add(0);
            }
        }
        return tempVars;
    }

    public List<bool> exportItems()
    {
        List<bool> tempItms = new List<bool>();
        foreach(Items itm in CE_Database.core.items_list)
        {
            tempItms.Add(itm.obtained);
        }
        return tempItms;
    }
    

    /// <summary>
    /// 0 rebuilds the save list and 1 the load list. Every .dat file except the quick save gets a
    /// slot, labelled with its name and creation time, with a matching .png as thumbnail if
    /// present.
    /// </summary>
    public void gen(int s)
    {
        if (s == 0) {
            foreach (Transform child in saveWindowSaves)
            {
                // Destroy takes effect at the end of the frame, so the old slots disappear in the
                // same frame the new ones are added.
                Destroy(child.gameObject);
            }
        }
        else
        {
            foreach (Transform child in loadWindowSaves)
            {
                Destroy(child.gameObject);
            }
        }
        string[] allFiles = Directory.GetFiles(Application.persistentDataPath);
        foreach(string filePath in allFiles)
        {
            // The extension check is case-sensitive and needs a name longer than four characters.
            if (filePath.Length > 4 && filePath.Substring(filePath.Length - 4, 4) == ".dat" && Path.GetFileName(filePath) != "playerData.dat")
            {
                Transform t = saveWindowSaves;
                if (s == 1)
                {
                    t = loadWindowSaves;
                }

                GameObject slot = Instantiate(slotPrefab, t);

                slot.transform.GetChild(0).transform.GetChild(0).gameObject.GetComponent<Text>().text = Path.GetFileNameWithoutExtension(filePath) + " : " + File.GetCreationTime(filePath);

                if(File.Exists(Application.persistentDataPath + "/" +Path.GetFileNameWithoutExtension(filePath) + ".png"))
                {
                    byte[] byteArray = File.ReadAllBytes(Application.persistentDataPath + "/" + Path.GetFileNameWithoutExtension(filePath) + ".png");
                   
                        // LoadImage resizes the 2×2 placeholder to the PNG's real size before the
                        // sprite rect is read from it.
                        Texture2D sampleTexture = new Texture2D(2, 2);
                        sampleTexture.LoadImage(byteArray);
                        Sprite NewSprite = Sprite.Create(sampleTexture, new Rect(0.0f, 0.0f, sampleTexture.width, sampleTexture.height), new Vector2(0.5f, 0.5f), 100.0f);
                        slot.GetComponent<Image>().sprite = NewSprite;
                    
                }
                
                

                var button = slot.GetComponent<Button>();
                if (s == 0)
                {
                    // In the save list a click asks to overwrite; in the load list it asks to
                    // load. Each lambda captures its own filePath from the loop.
                    button.onClick.AddListener(() =>
                    {
                        confrimOverwrite(filePath);
                    });
                }
                else {
                    button.onClick.AddListener(() =>
                    {
                        confirmLoad(filePath);
                    });
                }


                var deleteButton = slot.transform.GetChild(1).GetComponent<Button>();
                deleteButton.onClick.AddListener(() =>
                {
                    confirmDeletion(Path.GetFileName(filePath), s);
                });

            }
        }
    }

    /// <summary>
    /// With speed 0.1, delay 1 and counter 2, alpha climbs from 0 to at least 1 in about ten
    /// frames, holds for one second, drops back, and the whole cycle runs twice. The loops end on
    /// crossing 1 or 0 rather than on hitting them exactly, and afterwards the icon is hidden and
    /// saving is cleared.
    /// </summary>
    IEnumerator saveAnimation()
    {
        
        if (!saving)
        {
            saving = true;

            if (saveIconObject != null)
            {
                Color color = saveIconObject.GetComponent<Image>().color;


                color.a = 0;
                saveIconObject.GetComponent<Image>().color = color;

                if (!saveIconObject.activeSelf)
                {
                    saveIconObject.SetActive(true);
                }

                for (int i = 0; i < saveIconFadeCounter; i++)
                {
                    while (saveIconObject.GetComponent<Image>().color.a < 1)
                    {
                        color = saveIconObject.GetComponent<Image>().color;
                        color.a += saveIconFadeSpeed;
                        saveIconObject.GetComponent<Image>().color = color;
                        yield return new WaitForEndOfFrame();
                    }
                    yield return new WaitForSeconds(saveIconStayDelay);
                    while (saveIconObject.GetComponent<Image>().color.a > 0)
                    {
                        color = saveIconObject.GetComponent<Image>().color;
                        color.a -= saveIconFadeSpeed;
                        saveIconObject.GetComponent<Image>().color = color;
                        yield return new WaitForEndOfFrame();
                    }
                }

                saveIconObject.SetActive(false);
            }
            else
            {
                Debug.Log("CE_SaveLoad issue: Please assign an object contaning a 'save' icon (to the SaveIconObject slot) or disable this feature.");
            }

            saving = false;
        }
    }

    #region Screenshot grabber
    /// <summary>
    /// Copies temp.png to name.png, replacing an existing file. Without temp.png it does nothing.
    /// </summary>
    void saveScreenshot(string name)
    {
        if (File.Exists(Application.persistentDataPath + "/temp.png")) {

            if (File.Exists(Application.persistentDataPath + "/" + name + ".png"))
            {
                File.Delete(Application.persistentDataPath + "/" + name + ".png");
            }
            
            byte[] byteArray = File.ReadAllBytes(Application.persistentDataPath + "/temp.png");
            File.WriteAllBytes(Application.persistentDataPath + "/" + name + ".png", byteArray);
        }
    }


    void screenGrabber( string filename)
    {
        SaveWindow.SetActive(false);

        tempCapture(filename);
    }

    /// <summary>
    /// Stopping the pending capture means only the latest name gets a thumbnail when saves follow
    /// each other within a frame.
    /// </summary>
    public void tempCapture(string filename)
    {
        if (captureRoutine != null) StopCoroutine(captureRoutine);
        captureRoutine = StartCoroutine(captureEnumerator(filename));
    }


    /// <summary>
    /// Waits for the end of the frame, then renders the camera tagged MainCamera into a 256×144
    /// (16:9) texture. It reads the pixels as RGB24, writes them as PNG to temp.png, and copies
    /// that to the save's name.
    /// </summary>
    System.Collections.IEnumerator captureEnumerator(string name)
    {

        yield return new WaitForEndOfFrame();

       
        int width = 256;
        int height = 144;

        Camera camera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();


        //call render
        RenderTexture rt = new RenderTexture(width, height, 24);
        // The camera target is reset to null after reading, so normal rendering to the screen
        // resumes.
        camera.targetTexture = rt;
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        camera.Render();
        RenderTexture.active = rt;
        texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        camera.targetTexture = null;
        Destroy(rt);
            
        byte[] bytes = texture.EncodeToPNG(); //convert to png binary
        Destroy(texture);
            
        string filename = Application.persistentDataPath + "/temp.png";
        File.WriteAllBytes(filename, bytes); //save

        saveScreenshot(name); //save the temp file as the one needed
    }
    #endregion



    /// <summary>
    /// List.Find returns null when no entry has this index, and reading .nodes then throws. Callers
    /// must pass a level the list contains.
    /// </summary>
    private List<int> findNodeListByLevel(int indx, List<levelNodes> ln)
    {
        return ln.Find(x => x.levelIndex == indx).nodes;
    }


    /// <summary>
    /// Key bindings are off while both the save window and the new-save name window are open, so
    /// typed keys do not advance text. They are turned back on in any later frame where they are
    /// disabled.
    /// </summary>
    private void Update()
    {
        //disable TextSkip from working while saveeditor is open
        if (newSaveWindow.activeSelf && SaveWindow.activeSelf)
        {
            GetComponent<CE_KeyBindings>().enabled = false;
        }
        else if (!GetComponent<CE_KeyBindings>().enabled)
        {
            GetComponent<CE_KeyBindings>().enabled = true;
        }
    }
}
/// <summary>
/// Written with BinaryFormatter. currentLevel is a scene build index, and the three lists line up
/// by index with the database lists.
/// </summary>
[System.Serializable]
class PlayerData
{
    public List<levelNodes> nodes = new List<levelNodes>();
    public int currentLevel;
    public List<int> affection { get; set; }
    public List<bool> items { get; set; }
    public List<int> variables { get; set; }
}
/// <summary>
/// The node history of one scene, keyed by its build index.
/// </summary>
[System.Serializable]
class levelNodes
{
    public int levelIndex;
    public List<int> nodes { get; set; }
}
/// <summary>
/// Limits deserialization to primitives, arrays, List&lt;T&gt;, PlayerData, levelNodes and the
/// global data's GlobalData and traversedNode. Any other type in the file throws a
/// SerializationException.
/// </summary>
sealed class SaveDataBinder : SerializationBinder
{
    /// <summary>
    /// Resolves the named type and throws unless isAllowed accepts it, so reading stops at the
    /// first type outside the allowed set.
    /// </summary>
    public override System.Type BindToType(string assemblyName, string typeName)
    {
        System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
        if (type == null || !isAllowed(type))
        {
            throw new SerializationException("Unexpected type in save file: " + typeName);
        }
        return type;
    }

    /// <summary>
    /// Arrays and List&lt;T&gt; pass when their element type passes. For example,
    /// List&lt;levelNodes&gt; is accepted, while List&lt;string&gt; is rejected because string is
    /// not a primitive type.
    /// </summary>
    static bool isAllowed(System.Type type)
    {
        if (type.IsArray)
        {
            return isAllowed(type.GetElementType());
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return isAllowed(type.GetGenericArguments()[0]);
        }
        return type.IsPrimitive || type == typeof(PlayerData) || type == typeof(levelNodes) || type == typeof(GlobalData) || type == typeof(traversedNode);
    }
}
