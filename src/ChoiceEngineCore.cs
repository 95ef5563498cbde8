/*
 * Runs a node-based visual novel scene: each node number selects a dialogue entry, whose text,
 * characters, background, video, music, sound effects, items, variables, affections, CG unlocks
 * and custom functions are applied in one pass by gen. Progress goes genAdd → gen, which records
 * the node in the nodes history and the saved traversed-node list before applying the entry. Three
 * coroutines can advance the story on their own: genText types the text and, with autoplay on,
 * moves on after a delay; skipEnum does the same while skip mode is on; both run the same
 * variable, affection and item checks to pick the next node. The mode flags live in a persistent
 * singleton that other scenes share, and shared data such as items, characters and variables sits
 * in CE_Database.core.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Scene-level story controller and settings page; it fills in the two settings hooks of
/// SettingsStorage for the skip delay slider and key binding inputs.
/// </summary>
public class ChoiceEngineCore : SettingsStorage
{
    /// <summary>
    /// Set in Awake to the first instance; any later instance destroys its own game object, so
    /// other scripts reach the live controller through this field.
    /// </summary>
    public static ChoiceEngineCore core = null;
    //Assignables
    public GameObject dialogue_option_prefab;
    /// <summary>
    /// Shows the node text through its Text component and also carries the CE_Dialogue component
    /// whose allowed flag gen sets from text_area_sensitive.
    /// </summary>
    public GameObject dialogue_text_object;
    /// <summary>
    /// Its child at index 1 must hold the Text that gen fills with the speaker name.
    /// </summary>
    public GameObject char_name_object;
    /// <summary>
    /// Its first child is the panel shown when choices are spawned and hidden when a node clears
    /// the previous options.
    /// </summary>
    public GameObject options_area;
    public GameObject autoText;
    public GameObject skipText;
    /// <summary>
    /// Activated by gen when a node asks the player for a name.
    /// </summary>
    public GameObject requestForm;
    /// <summary>
    /// Needs an Image component; gen swaps its sprite when a node shows a portrait.
    /// </summary>
    public GameObject charPortrait;
    /// <summary>
    /// Its first child must hold the Text that itemNotification writes into.
    /// </summary>
    public GameObject notification_Object;
    /// <summary>
    /// The single running skipEnum; gen stops it before starting a new one, so only one skip timer
    /// runs at a time.
    /// </summary>
    private Coroutine skipRoutine;
    //Configurables
    [Space(10)] [Header("Text animation speed.")] [Space(5)]
    public float animation_speed = 0.05f;
    /// <summary>
    /// Seconds waited after each character in genText; at 0.05, a 40-character line takes about 2
    /// seconds.
    /// </summary>
    [Space(10)] [Header("Animate text ?")] [Space(5)]
    public bool print_text = false;
    [Space(10)] [Header("Play sound along with animation ?")] [Space(5)]
    public bool print_sound = false;
    [Space(10)] [Tooltip("Make sure that the duration of the clip is shorter than the animation speed.")]
    public AudioClip print_sound_clip;
    [Space(10)] [Header("Enable debugging ? - Recommended throughout development.")] [Space(5)]
    public bool debugging = false;
    [Space(10)] [Header("The node to be loaded at the beginning of the game ?.")] [Space(5)]
    public int starting_node = 0;
    [Space(10)] [Header("Display item notifications ?")] [Space(5)]
    public bool itemNotifications = true;
    [Space(10)] [Header("Object containing the background image.")] [Space(5)]
    public GameObject background_object;
    [Space(10)] [Header("Object used for background transitions.")] [Space(5)]
    public GameObject backgroundTransitionObject;
    [Space(10)] [Header("Character sprite spawn points.")] [Space(5)]
    public List<Transform> char_spawn_points = new List<Transform>();
    [Space(10)] [Header("Spawn points of conversation option prefabs.")] [Space(5)]
    public List<Transform> dialogue_option_spawn_points = new List<Transform>();
    /// <summary>
    /// History of every node passed to genAdd; the last element is the current node, which
    /// canSwitch and playSpriteAnimation read.
    /// </summary>
    public List<int> nodes = new List<int>();
    /// <summary>
    /// Option objects queued for removal; gen destroys them only after new options are spawned, and
    /// spawnOptions can pull entries out of the queue first.
    /// </summary>
    public List<Transform> toDestroy = new List<Transform>();
    [Space(10)] [Header("Object containing the background video player.")] [Space(5)]
    public GameObject videoPlayerObject;

    //===============COROUTINES=========================
    public Coroutine soundCoroutine;
    /// <summary>
    /// Handle of the typing coroutine, kept so a new node or sTextCoroutine can stop the old text
    /// before it finishes.
    /// </summary>
    public Coroutine textCoroutine;
    /// <summary>
    /// Kept so a new background change stops a fade that is still running instead of running two
    /// fades on the same overlay.
    /// </summary>
    public Coroutine backgroundTransitionRoutine;
    //===============COROUTINES=========================

    [Space(5)] [Header("Conversation configuration.")] [Space(5)]
    public List<dialogue> dialogue_prefs = new List<dialogue> ();
    /// <summary>
    /// Player choice buttons; each belongs to a node and is spawned when that node is shown, so a
    /// node with choices also blocks auto and skip modes.
    /// </summary>
    [Space(10)] [Header("Conversation options configuration.")] [Space(5)]
    public List<choice> choice_options = new List<choice> ();
    [Space(10)] [Header("Fade Screen On (this) Level Load?")] [Space(5)]
    public bool fadeInOnLoad = true;
    [Space(10)] [Header("Fade Sound On (this) Level Load?")] [Space(5)]
    public bool fadeSoundOnStart = true;
    [Space(10)] [Header("Fade Sound On (this) Level Transition?")] [Space(5)]
    public bool fadeSoundOnTransition = true;
    [Space(10)] [Header("Audio fade speed at the start of the level")] [Space(5)]
    public float audio_fade_speed = 0.001f;
    [Space(10)] [Header("Audio fade speed for transitions between sounds")] [Space(5)]
    public float audio_transitions_fade_speed = 0.01f;
    [Space(10)] [Tooltip("The path used to export and import xml files containing the nodes and choices.")] [Space(5)]
    public string xmlExportAndImportPath = "Please define a custom file path.";
    [Space(10)] [Tooltip("The prefix is appended to the end of the file name.")] [Space(5)]
    public string xmlFilePrefix = "Please define a custom prefix.";
    [Space(10)] [Tooltip("Text file import path.")] [Space(5)]
    public string pathToTextFile = "";
    [Space(10)] [Tooltip("The id of the language of the file.")] [Space(5)]
    public string textFileLanguageId = "";

    /// <summary>
    /// The full text of the current node, set before typing starts so it is already complete while
    /// the animation is still running.
    /// </summary>
    [HideInInspector] public string currentText;

    /// <summary>
    /// Index in dialogue_prefs of the entry matched by the last gen call, or -1 when no entry had
    /// that node number.
    /// </summary>
    int latest_node_index = -1;
    public List<string> notifications = new List<string>();
    /// <summary>
    /// RawImage on the video object; its enabled state is what videoPlayerActive reports.
    /// </summary>
    private RawImage _videoPlayerRenderTarget;
    /// <summary>
    /// True when the last node passed to genAdd had never been reached before in this scene; skip
    /// type 1 stops skipping on such nodes.
    /// </summary>
    private bool currentNodeNew = false;
    /// <summary>
    /// Shown while autoplay or skip is on, and hidden whenever both are turned off.
    /// </summary>
    public GameObject clickCatcher;

    [HideInInspector]
    public AudioSource changingAudioSource;
    /// <summary>
    /// When true, Start does not load the starting node, leaving the first genAdd call to other
    /// code.
    /// </summary>
    [HideInInspector] public bool customLoadOnStart = false;
    /// <summary>
    /// Applies the first dialogue_prefs entry whose node equals i, then spawns that node's choices
    /// and sets whether the text area reacts to clicks. If no entry matches, only the option and
    /// sensitivity steps run and the text area is made insensitive.
    /// </summary>
    public void gen(int i, bool start)
    {
        // Reset first so a node number with no entry leaves -1 and the sensitivity step below
        // turns the text area off.
        latest_node_index = -1;
        for (int j = 0; j<dialogue_prefs.Count; j++)
        {
            // Only the first matching entry is used because of the break at the end of this block;
            // the debugging pass below warns about duplicates.
            if (dialogue_prefs[j].node == i)
            {
                latest_node_index = j;
                if (print_text)
                {
                    // A text still typing from the previous node is stopped so two coroutines
                    // never write into the same Text.
                    if (textCoroutine != null)
                    {
                        StopCoroutine(textCoroutine);
                    }
                    // With animation on, choices and autoplay are handled when typing ends inside
                    // genText, not here.
                    textCoroutine = StartCoroutine(genText(dialogue_text_object.GetComponent<Text>(), CE_FunctionDB.core.getListContentByLanguage(dialogue_prefs[j].content), nodes[nodes.Count - 1], dialogue_prefs[j].next_node, j, i));
                }
                else
                {
                    // Without animation the text appears at once, either replacing the old text or
                    // appended to it.
                    displayText(CE_FunctionDB.core.getListContentByLanguage(dialogue_prefs[j].content), dialogue_prefs[j].appendToPreviousText, dialogue_text_object.GetComponent<Text>());
                }
                // Set only when a given item id matched an item and notifications are on, so an
                // empty or unknown item list shows no popup.
                bool itemCanBeNotified = false;
                if (dialogue_prefs[j].items.Count > 0)
                {
                    //OBTAINED ITEMS CODE - SETSS THE OBTAINED VARIABLE OF ALL OF THE ITEMS MATCHING TO 1.
                    foreach(int itemId in dialogue_prefs[j].items)
                    {
                        // Every item carrying a listed id is marked obtained; duplicate ids in the
                        // database are all marked and each adds its own notification.
                        foreach(Items obtainedItem in CE_Database.core.items_list)
                        {
                            if(obtainedItem.id == itemId)
                            {
                                // This flag is what the item checks in genText and skipEnum read
                                // when picking the next node.
                                obtainedItem.obtained = true;                                                              
                                if (itemNotifications)
                                {
                                    notifications.Add(CE_FunctionDB.core.getListContentByLanguage(obtainedItem.name));
                                    itemCanBeNotified = true;
                                }
                            }
                        }
                    }
                    // Only one popup is shown here, for the last name added; the other names stay
                    // in notifications for later calls.
                    if (itemNotifications && itemCanBeNotified)
                    {
                        itemNotification();
                        
                    }
                }

                //SPAWNING CHARACTERS
                spawnCharacters(j, false);
                //CHANGING BACKGROUND
                background_object.SetActive(dialogue_prefs[j].DisableBackgroundImage ? false : true);
                // The fade coroutine is restarted and any playing background video is stopped, so
                // a still image replaces the video.
                if (dialogue_prefs[j].change_background)
                {
                    if (backgroundTransitionRoutine != null)
                    {
                        StopCoroutine(backgroundTransitionRoutine);
                    }
                    backgroundTransitionRoutine = StartCoroutine(backgroundTransition(dialogue_prefs[j]));
                    DisableBackgroundVideo();
                }
                // Runs after the image change, so a node that sets both ends up showing the video.
                if(dialogue_prefs[j].setBackgroundVideo)
                {
                    // A null clip makes ShowBackgroundVideo hide the video instead of playing it.
                    VideoClip backgroundVideo = CE_FunctionDB.core.getVideoClipById(dialogue_prefs[j].backgroundVideoId);
                    ShowBackgroundVideo(backgroundVideo, dialogue_prefs[j].loopBackgroundVideo);
                }

                //SPAWNING OBJECTS UNIQUE TO EACH NODE
                if (GameObject.FindWithTag("ObjectHolder") != null)
                {
                    // Everything spawned for the previous node is cleared before this node's
                    // objects are created under the same holder; without a tagged holder this step
                    // is skipped.
                    GameObject objectHolder = GameObject.FindWithTag("ObjectHolder");
                    foreach (Transform child in objectHolder.transform)
                    {
                        Destroy(child.gameObject);
                    }
                    foreach (objectSpawnData objectToSpawnData in dialogue_prefs[j].objectsToSpawn)
                    {
                        // Objects are placed at their stored coordinates with no rotation and
                        // parented to the holder, so the next node can clear them.
                        GameObject newObj = Instantiate(objectToSpawnData.prefabToSpawn,objectToSpawnData.coordinates, Quaternion.identity, objectHolder.transform);
                        if (objectToSpawnData.setCustomScale)
                        {
                            newObj.transform.localScale = objectToSpawnData.customScale;
                        }
                    }
                }
                //SHOWING CHARACTER PORTRAIT
                if (dialogue_prefs[j].showCharPortrait)
                {
                    // Shown and hidden flags are checked in this order, so a node that sets both
                    // leaves the portrait hidden.
                    charPortrait.GetComponent<Image>().sprite = CE_FunctionDB.core.getImageById(dialogue_prefs[j].characterPortraitId);
                    charPortrait.SetActive(true);
                }
                //HIDING CHARACTER PORTRAIT
                if(dialogue_prefs[j].hideCharPortrait)
                {
                    charPortrait.SetActive(false);
                }
                //SHOWING REQUEST NAME INPUT FIELD
                if(dialogue_prefs[j].requestPlayerName)
                {
                    requestForm.SetActive(true);
                }
                //FADING SOUND
                AudioSource musicSource;
                // The first AudioSource on this object is the music channel; the print sound uses
                // index 2 and video audio index 3, so the object needs at least four sources.
                AudioSource[] sources = GetComponents<AudioSource>();
                musicSource = sources[0];
                if (dialogue_prefs[j].change_sound)
                {
                    if (dialogue_prefs[j].fade)
                    {
                        // Any earlier fade is stopped first so two fades never change the music
                        // volume at the same time.
                        if(soundCoroutine != null)
                        {
                            StopCoroutine(soundCoroutine);
                        }
                        AudioClip soundToPlay = CE_FunctionDB.core.getAudioClipById(dialogue_prefs[j].soundId);
                        // An unknown sound id gives no clip, and the old music keeps playing
                        // through the fade branch.
                        if (soundToPlay != null)
                        {
                            soundCoroutine = StartCoroutine(audioChange(musicSource, soundToPlay));
                        }
                    }
                    else
                    {
                        // Without a fade the music is stopped even when the new clip is not found,
                        // leaving silence.
                        musicSource.Stop();
                        AudioClip soundToPlay = CE_FunctionDB.core.getAudioClipById(dialogue_prefs[j].soundId);
                        if (soundToPlay != null)
                        {
                            musicSource.clip = soundToPlay;
                            musicSource.loop = true;
                            musicSource.Play();
                        }
                    }
                }

                //GLOBAL SOUND EFFECT EFFECTS

                //Kill (also while skipping, so a skipped node still stops what it lists)
                foreach (int soundEffectId in dialogue_prefs[j].soundEffectsToKill)
                {
                    // Killing an effect destroys its AudioSource and drops it from the global
                    // list, which ends the sound at once.
                    soundEffect effect = CE_FunctionDB.core.getGlobalSoundEffectById(soundEffectId);
                    if (effect != null)
                    {

                        AudioSource src = effect.audioSource;
                        Destroy(src);

                        CE_Database.core.globalSoundEffects.Remove(effect);
                    }
                    else
                    {
                        // Logged when the id is not among the global sound effects currently
                        // playing.
                        Debug.Log("It seems like the audio source you are trying to kill does not exist.");
                        Debug.Log("Please verify that the id:" + soundEffectId + " is the id of an existing sound effect.");
                        Debug.Log("Please make sure you didn't input the id of an audioClip by accident, instead.");
                    }
                }
                // New sound effects are started only when not skipping, so skipped nodes do not
                // stack up sounds.
                if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeSkipEnabled == false)
                {
                    //Add
                    foreach (soundEffect effect in dialogue_prefs[j].soundEffects)
                    {
                        // Each effect gets its own AudioSource on the shared audio holder, at the
                        // current sound volume. Re-entering this node first stops the source the
                        // effect got last time and takes it out of the global list.
                        if (CE_Database.core.globalSoundEffects.Remove(effect))
                        {
                            Destroy(effect.audioSource);
                        }
                        // All effect sources live on one shared holder object, one component per
                        // effect.
                        AudioSource newRef = CE_ReferenceHolder.core.AudioHolder.AddComponent<AudioSource>();
                        newRef.volume = CE_Database.core.soundVolume;
                        // The configured soundEffect object itself is stored in the global list.
                        effect.audioSource = newRef;
                        CE_Database.core.globalSoundEffects.Add(effect);
                        // Called before the clip is set; a missing clip leaves a silent source
                        // that is still tracked in the global list.
                        newRef.Stop();
                        AudioClip soundToPlay = CE_FunctionDB.core.getAudioClipById(effect.audioClipId);
                        if (soundToPlay != null)
                        {                            
                            newRef.clip = soundToPlay;
                            newRef.loop = effect.playOnLoop;
                            newRef.Play();                           
                            if (!effect.playOnLoop)
                            {
                                // One-shot effects are handed to a coroutine that cleans up after
                                // playback; looping ones stay until a node kills them.
                                StartCoroutine(CE_FunctionDB.core.audioSourceKiller(effect));
                            }
                        }
                    }
                }

                //ALTERING CUSTOM VARIABLES
                foreach(alterCustomVariable alterCustomVariable in dialogue_prefs[j].alterCustomVariables)
                {
                    // A variable id not found in the database logs a message and the entry is
                    // skipped.
                    int customVariableIndex = findCustomVariableIndexById(alterCustomVariable.variableId);
                    int toSubtract = alterCustomVariable.toSubtract;
                    int toAdd = alterCustomVariable.toAdd;
                    bool setExactValue = alterCustomVariable.setExactValue;
                    int toSet = alterCustomVariable.toSet;
                    if(customVariableIndex != -1)
                    {
                        // Subtraction runs before addition. Example: value 10, toSubtract 3, toAdd
                        // 5 gives 10 − 3 + 5 = 12. With setExactValue the add and subtract fields
                        // are ignored.
                        if(!setExactValue)
                        {
                            if (toSubtract != 0)
                            {
                                CE_Database.core.custom_variables[customVariableIndex].value -= toSubtract;
                            }
                            if (toAdd != 0)
                            {
                                CE_Database.core.custom_variables[customVariableIndex].value += toAdd;
                            }
                        }
                        else
                        {
                            CE_Database.core.custom_variables[customVariableIndex].value = toSet;
                        }
                    }
                    else
                    {
                        Debug.Log("Invalid custom variable index.");
                    }
                }

                //UPDATING AFFECTIONS
                bool wereAffectionsEdited = false;
                // Each update picks one mode in the order increase, decrease, set; an entry with
                // none of the three flags changes nothing but still counts as an edit.
                foreach (affectionUpdate affectionUpdate in dialogue_prefs[j].affectionsToUpdate)
                {
                    int affectionAmount = affectionUpdate.affection;
                    int chara_id = affectionUpdate.character_id;
                    int chara_index = findCharacterIndexById(chara_id);

                    if (chara_index != -1)
                    {
                        character chara = CE_Database.core.characters[chara_index];
                        if (affectionUpdate.increase_affection)
                        {
                            // An increase that would pass max_affection is not applied at all: at
                            // 95 of 100, adding 10 leaves 95, while adding 5 gives 100.
                            if (chara.max_affection >= chara.current_affection + affectionAmount)
                            {
                                CE_Database.core.characters[chara_index].current_affection += affectionAmount;
                            }
                        }
                        else if (affectionUpdate.descrease_affection)
                        {
                            // A decrease bottoms out at zero: 3 − 5 gives 0.
                            if (chara.current_affection - affectionAmount >= 0)
                            {
                                CE_Database.core.characters[chara_index].current_affection -= affectionAmount;
                            }
                            else
                            {
                                CE_Database.core.characters[chara_index].current_affection = 0;
                            }
                        }
                        else if (affectionUpdate.set_affection)
                        {                            
                               // Setting clamps to the range 0 to max_affection: −4 gives 0, and
                               // 150 with a max of 100 gives 100.
                               if(affectionAmount < 0)
                            {
                                CE_Database.core.characters[chara_index].current_affection = 0;
                            }
                            else
                            {
                                if(affectionAmount <= chara.max_affection)
                                {
                                    CE_Database.core.characters[chara_index].current_affection = affectionAmount;
                                }
                                else
                                {
                                    CE_Database.core.characters[chara_index].current_affection = chara.max_affection;
                                }
                            }
                            
                        }
                       wereAffectionsEdited = true;
                    }
                    else
                    {
                        Debug.Log("Invalid character index in affectionsToUpdate, under node: " + dialogue_prefs[j].node);
                    }
                }
                // The affection display is refreshed once after all updates instead of once per
                // entry.
                if (wereAffectionsEdited)
                {
                    CE_Characters.core.UpdateAffections();
                    wereAffectionsEdited = false;
                }

                //UNLOCK CGs
                if (dialogue_prefs[j].cg_to_unlock.Count > 0)
                {
                    // Only the first CG with each id is unlocked, and global data is saved after
                    // each unlock so galleries keep it across sessions.
                    foreach(int cg_id in dialogue_prefs[j].cg_to_unlock)
                    {
                        foreach(cg current_cg in CE_Database.core.cg_list)
                        {
                            if(current_cg.id == cg_id)
                            {
                                current_cg.unlocked = true;
                                CE_GlobalDataLoader.core.globalSave();
                                break;
                            }
                        }
                    }
                }

                //FUNCTION BOOK
                foreach(invokeInfo functionData in dialogue_prefs[j].functionsToInvoke)
                {
                    // Each listed function is invoked by name with its own delay through the
                    // custom functions component.
                    CE_CustomFunctions.core.Invoke(functionData.functionName, functionData.delay);                    
                }

                //SHOWING CHARACTER NAME
                if (dialogue_prefs[j].display_name)
                {
                    char_name_object.SetActive(true);
                    // The player name comes from the PlayerName preference, which the name request
                    // form is expected to store.
                    if(dialogue_prefs[j].displayPlayerName)
                    {
                        char_name_object.transform.GetChild(1).gameObject.GetComponent<Text>().text = PlayerPrefs.GetString("PlayerName");
                    }
                    else
                    {
                        char_name_object.transform.GetChild(1).gameObject.GetComponent<Text>().text = CE_FunctionDB.core.getCharacterNameById(dialogue_prefs[j].characterNameId);
                    }
                    
                }
                else
                {
                    char_name_object.SetActive(false);
                }
                //DIS- TO DISTROY PREVIOUS NODE'S DIALOGUE OPTIONS
                if (dialogue_prefs[j].dispawn_prev_options)
                {
                    // The old option buttons are only queued here; they are destroyed after this
                    // node's options are spawned so a spawned option can be kept out of the queue.
                    options_area.transform.GetChild(0).gameObject.SetActive(false);
                    for (int k = 0; k < dialogue_option_spawn_points.Count; k++)
                    {
                        foreach (Transform child in dialogue_option_spawn_points[k])
                        {
                            toDestroy.Add(child);
                        }
                    }
                }
                // Restarting the skip timer on every node is what keeps skip mode moving through
                // the story while it stays on.
                if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeSkipEnabled)
                {
                    if(skipRoutine != null)
                    {
                        StopCoroutine(skipRoutine);
                    }
                    skipRoutine = StartCoroutine(skipEnum(j));
                }
                // When autoplay is on but this node needs player input, autoplay is turned off
                // here since genText would otherwise wait for it.
                if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeAutoplayEnabled)
                {
                    if (print_text)
                    {
                        if (canSwitch() == false)
                        {
                            switchAuto();
                        }
                    }                                        
                }
                // Stops the search so later entries with the same node number are ignored.
                break;
            }
        }
        bool calledSpawnOptions = false;
        // With animation on, genText spawns the options once typing ends, so they are not spawned
        // twice.
        if (dialogue_option_spawn_points.Count > 0 && print_text == false)
        {
            calledSpawnOptions = spawnOptions(i, calledSpawnOptions);
        }
        if(calledSpawnOptions)
        {
            options_area.transform.GetChild(0).gameObject.SetActive(true);
        }
        // Destroyed after spawning so the new options are in place before the old ones go.
        for (int k = 0; k < toDestroy.Count; k++)
        {
            Destroy(toDestroy[k].gameObject);
        }
        toDestroy.Clear();

        //SETTING CE_DIALOGUE SCRIPT IN DIALOGUE_TEXT_OBJECT TO SENSITIVE
        CE_Dialogue dialogue = dialogue_text_object.GetComponent<CE_Dialogue>();
        // The text area reacts to clicks only when the matched entry is marked sensitive; an
        // unknown node disables it.
        if (latest_node_index > -1)
        {
            if (dialogue_prefs[latest_node_index].text_area_sensitive)
            {
                dialogue.allowed = true;
            }
            else
            {
                dialogue.allowed = false;
            }
        }
        else
            dialogue.allowed = false;

        // Development checks over the whole list, run on every node change: duplicate node
        // numbers, sensitive text on nodes that also have choices, and more sprites than spawn
        // points.
        if (debugging)
        {
            List<int> listCopy = new List<int>();
            for (int j = 0; j < dialogue_prefs.Count; j++)
            {                
                if (listCopy.Contains(dialogue_prefs[j].node))
                {
                    Debug.Log("You have assigned node: " + dialogue_prefs[j].node + " to the element on index: " + j + ", however, this node is already assigned to another element. This will most likely cause the game to become unresponsive when the people reaches that node.");
                        }
                else
                    listCopy.Add(dialogue_prefs[j].node);
                if (dialogue_prefs[j].text_area_sensitive)
                {
                    for (int k = 0; k < choice_options.Count; k++)
                        if (choice_options[k].node == dialogue_prefs[j].node)
                            Debug.Log("Conflict: The dialogue area on list index " + j + " in dialogue_prefs is marked as sensitive ('text_area_sensitive = true'). However, there is a player dialogue option also assigned to the same node (" + dialogue_prefs[j].node + ") on index " + k + " in 'choice_options'.");
                }

                if(char_spawn_points.Count < dialogue_prefs[j].characterSprites.Count)
                {
                    Debug.Log("Potetntial issue : There are only " + char_spawn_points.Count + " character sprite spawn points. However, on index " + j + " of dialogue_prefs, the character sprite list 'characters' has length " + dialogue_prefs[j].characterSprites.Count + ". This means that not all character sprites assigned will be displayed.");
                }
            }
        }
    }

    /// <summary>
    /// Loads a clip into the background player without showing it; playback starts in
    /// PlayPreparedVideo once preparation completes.
    /// </summary>
    void ShowBackgroundVideo(VideoClip video, bool isLooping)
    {        
        VideoPlayer videoPlayer = videoPlayerObject.GetComponent<VideoPlayer>();        
        // Stopped first so a video already playing does not continue while the new clip is
        // prepared.
        videoPlayer.Stop();
        if (video == null)
        {
            DisableBackgroundVideo();
            return;
        }
        videoPlayer.clip = video;
        videoPlayer.isLooping = isLooping;

        AudioSource[] sources = GetComponents<AudioSource>();
        // Video sound is routed to the fourth AudioSource on this object, kept apart from music,
        // print sound and effects.
        AudioSource audioSource = sources[3];
                
        videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        videoPlayer.SetTargetAudioSource(0, audioSource);
        videoPlayer.source = VideoSource.VideoClip;
        
        

        // Preparation runs asynchronously; the prepareCompleted handler set in Awake shows the
        // render target and plays.
        videoPlayer.Prepare();         
    }

    /// <summary>
    /// The render target's enabled state is used as the sign that a video is on screen.
    /// </summary>
    bool videoPlayerActive => _videoPlayerRenderTarget.enabled;

    /// <summary>
    /// Called when preparation finishes; shows the RawImage only now so an empty or stale frame is
    /// not displayed while loading.
    /// </summary>
    public void PlayPreparedVideo(VideoPlayer vp)
    {
        _videoPlayerRenderTarget.enabled = true;
        vp.Play();
    }

    /// <summary>
    /// Returns early when nothing is shown, so calling it with no video playing leaves the player
    /// untouched.
    /// </summary>
    public void DisableBackgroundVideo()
    {
        if (!videoPlayerActive)
        {
            return;
        }
        VideoPlayer videoPlayer = videoPlayerObject.GetComponent<VideoPlayer>();
        videoPlayer.Stop();
        _videoPlayerRenderTarget.enabled = false;
    
    }

    /// <summary>
    /// Fills each character spawn point from entry j: a sprite if one is set, otherwise a prefab,
    /// otherwise the point is hidden. Points listed in spawnPointsToKeep are left as they are
    /// unless canKeep is true.
    /// </summary>
    public void spawnCharacters(int j, bool canKeep)
    {        
        // Holds the slot index for each slot that has a sprite id, or -1; example: sprite ids [7,
        // -1, 3] give [0, -1, 2].
        List<int> chara_sprites_ids = new List<int>();
        List<int> prefab_indexes = new List<int>();
        for (int spriteIndex = 0; spriteIndex < dialogue_prefs[j].characterSprites.Count; spriteIndex++)
        {
            if (dialogue_prefs[j].characterSprites[spriteIndex] != -1) {
                chara_sprites_ids.Add(spriteIndex);
            }
            else
                chara_sprites_ids.Add(-1);
        }
        // Same scheme for prefabs: slot index when a prefab is assigned, -1 when the slot is null.
        for (int prefabIndex = 0; prefabIndex < dialogue_prefs[j].prefabs.Count; prefabIndex++)
            if (dialogue_prefs[j].prefabs[prefabIndex] != null)
            {
                prefab_indexes.Add(prefabIndex);
            }
            else
                prefab_indexes.Add(-1);
        for (int i = 0; i < char_spawn_points.Count; i++)
        {
            // Kept points retain their children and sprite from the previous node, which lets a
            // character stay on screen across nodes.
            if (dialogue_prefs[j].spawnPointsToKeep.Contains(i) == false || canKeep) //Destroy children if not to keep or if the previous node was aa node with character spawn points.
            {
                // Old children, such as prefabs from the previous node, are removed before
                // anything new is placed.
                foreach (Transform child in char_spawn_points[i].transform)
                {
                    Destroy(child.gameObject);
                }
                //Instantiate story sprites here
                if (chara_sprites_ids.Count > i)
                {
                    // A slot marked -1 hides the point so the prefab step below can use it.
                    if (chara_sprites_ids[i] <= -1)
                    {
                        char_spawn_points[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        // The Image is re-enabled because the prefab branch disables it when a
                        // point was used for a prefab.
                        char_spawn_points[i].gameObject.GetComponent<Image>().enabled = true;
                        char_spawn_points[i].gameObject.SetActive(true);
                        if (dialogue_prefs[j].animate_sprite && dialogue_prefs[j].animationSpriteIds.Count > 0)
                        {
                            // Only the point named by animation_spawn is animated; the other
                            // points get their still sprite as usual.
                            if (dialogue_prefs[j].animation_spawn == i)
                            {
                                StartCoroutine(playSpriteAnimation(dialogue_prefs[j].animationSpriteIds, dialogue_prefs[j].loop_animation, dialogue_prefs[j].animation_spawn, dialogue_prefs[j].node, dialogue_prefs[j].animation_delay));
                            }
                            else
                            {
                                char_spawn_points[i].GetComponent<Image>().sprite = CE_FunctionDB.core.getImageById(dialogue_prefs[j].characterSprites[i]);
                                char_spawn_points[i].GetComponent<Image>().SetNativeSize();
                            }
                        }
                        else
                        {
                            char_spawn_points[i].GetComponent<Image>().sprite = CE_FunctionDB.core.getImageById(dialogue_prefs[j].characterSprites[i]);
                            char_spawn_points[i].GetComponent<Image>().SetNativeSize();
                            if (dialogue_prefs[j].animate_sprite && debugging)
                            {
                                if (dialogue_prefs[j].animationSpriteIds.Count <= 0)
                                {
                                    Debug.Log("The animate_sprite variable is set to true forever the animation sprite list is empty. Node: " + dialogue_prefs[j].node);
                                }
                            }
                        }
                        //SCALE
                        if (((dialogue_prefs[j].char_scale.Count - 1) >= i) && dialogue_prefs[j].char_scale[i] > 0)
                            char_spawn_points[i].GetComponent<RectTransform>().sizeDelta = new Vector2(char_spawn_points[i].GetComponent<RectTransform>().sizeDelta.x * dialogue_prefs[j].char_scale[i], char_spawn_points[i].GetComponent<RectTransform>().sizeDelta.y * dialogue_prefs[j].char_scale[i]);
                    }

                }
                else
                {
                    // More spawn points than sprite entries hides the extra points, which then
                    // fall through to the prefab step.
                    char_spawn_points[i].gameObject.SetActive(false);
                }


                //Instantiate story prefabs here
                if (!char_spawn_points[i].gameObject.activeSelf)
                {
                    if (prefab_indexes.Count > i)
                    {
                        if (prefab_indexes[i] > -1)
                        {
                            // The point's Image is turned off so only the instantiated prefab is
                            // visible there.
                            char_spawn_points[i].gameObject.GetComponent<Image>().enabled = false;
                            char_spawn_points[i].gameObject.SetActive(true);
                            Instantiate(dialogue_prefs[j].prefabs[i], char_spawn_points[i].transform);
                        }
                        else
                        {
                            char_spawn_points[i].gameObject.SetActive(false);
                        }

                    }
                    else
                    {
                        char_spawn_points[i].gameObject.SetActive(false);
                    }

                }
            }
        }
    }
    /// <summary>
    /// Swaps the background image, optionally cross-fading by covering it with a copy of the old
    /// image and fading that copy out.
    /// </summary>
    private IEnumerator backgroundTransition(dialogue d)
    {
        if (d.fadeTransition)
        {
            // The overlay takes the old sprite before the background changes, so the player sees
            // no jump when the new image is set underneath.
            backgroundTransitionObject.GetComponent<Image>().sprite = background_object.GetComponent<Image>().sprite;
            backgroundTransitionObject.SetActive(true); 
        }
        else
        {
            backgroundTransitionObject.SetActive(false);
        }
        background_object.GetComponent<Image>().sprite = CE_FunctionDB.core.getImageById(d.backgroundImageId);
        if (d.fadeTransition)
        {
            while (backgroundTransitionObject.GetComponent<Image>().color.a > 0f)
            {
                Color colorTemp = backgroundTransitionObject.GetComponent<Image>().color;
                // Alpha drops by backgroundFadeTransitionSpeed each frame and is floored at 0; at
                // 0.05 the fade takes 20 frames.
                colorTemp.a = (colorTemp.a - d.backgroundFadeTransitionSpeed) >= 0f ? (colorTemp.a - d.backgroundFadeTransitionSpeed) : 0f;
                backgroundTransitionObject.GetComponent<Image>().color = colorTemp;
                yield return new WaitForEndOfFrame();
            }
            backgroundTransitionObject.SetActive(false);
            // Alpha is restored to 1 after hiding the overlay so the next fade starts fully
            // opaque.
            Color resetColor = backgroundTransitionObject.GetComponent<Image>().color;
            resetColor.a = 1f;
            backgroundTransitionObject.GetComponent<Image>().color = resetColor;
        }        
    }
    /// <summary>
    /// Shows text at once and keeps currentText equal to what the Text component now holds,
    /// including earlier text when appending.
    /// </summary>
    private void displayText(string textToDisplay, bool appendToPreviousText,Text textObj)
    {
        if (!appendToPreviousText)
        {
            textObj.text = textToDisplay;
        }
        else
        {
            textObj.text += textToDisplay;
        }
        currentText = textObj.text;
    }
    /// <summary>
    /// Drives skip mode for entry j: waits for any screen fade, turns skipping off where the node
    /// needs the player, otherwise waits skipDelay and moves to the next node chosen by the checks.
    /// </summary>
    private IEnumerator skipEnum(int j)
    {
       
        if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeSkipEnabled) {
            // At least one frame passes before deciding, and the wait lasts as long as a screen
            // fade-in is running; turning skip off ends the wait early.
            do
            {
                yield return new WaitForEndOfFrame();
                if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeSkipEnabled == false)
                {
                    break;
                }
            }
            while (CE_Fade.fade.screenFadeInInProgress == true || CE_Fade.fade.screenFadeInInProgress == true);
        }
        if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeSkipEnabled)
        {
            // Nodes that load a level hand over to nextNode instead of genAdd; the handle is
            // cleared first since this coroutine ends here.
            if (dialogue_prefs[j].loadLevelOnClick)
            {
                skipRoutine = null;
                CE_Dialogue.core.nextNode();
                yield break;
            }
            // With no choices at all the loop below never runs, so the name-request and
            // unseen-node stops are checked here.
            if (choice_options.Count == 0 && (dialogue_prefs[j].requestPlayerName || (CE_Database.core.skipType == 1 && currentNodeNew)))
            {
                switchSkip();
            }
            // Skipping stops on a node with choices or a name request, and with skip type 1 also
            // on a node not reached before.
            for (int i = 0; i < choice_options.Count; i++)
            {
                if (dialogue_prefs[j].node == choice_options[i].node || dialogue_prefs[j].requestPlayerName)
                {
                    switchSkip();
                    break;
                }               
                if(CE_Database.core.skipType == 1 && currentNodeNew)
                {
                    switchSkip();
                    break;
                }
            }
            // Checked again because switchSkip above may have just turned skipping off.
            if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeSkipEnabled)
            {
                yield return new WaitForSeconds(CE_Database.core.skipDelay);

                bool customVariableCheckPassed = true;
                int customRedirect = -1;
                foreach (variableCheck variableCheck in dialogue_prefs[j].variableCheck)
                {
                    int valueIndex = findCustomVariableIndexById(variableCheck.variableId);
                    if (valueIndex != -1)
                    {
                        int toCompare = CE_Database.core.custom_variables[valueIndex].value;
                        int valueToCheck = variableCheck.valueToCheck;

                        // A check passes when any enabled comparison holds: exact match, variable
                        // below valueToCheck, or variable above it. Example: valueToCheck 5 with
                        // checkLessThan passes for a value of 3 and fails for 7. With no flag set
                        // the check always fails.
                        if (!(variableCheck.checkExactValue && valueToCheck == toCompare) && !(variableCheck.checkLessThan && valueToCheck > toCompare) && !(variableCheck.checkMoreThan && valueToCheck < toCompare))
                        {
                            customVariableCheckPassed = false;
                            customRedirect = variableCheck.redirectNodeIdOnCheckFail;
                            break;
                        }
                    }
                    else
                    {
                        // An unknown variable id stops the loop without failing, so the checks
                        // after it are not evaluated.
                        Debug.Log("Invalid custom variable id.");
                        break;
                    }
                }

                bool affectionCheckPassed = true;
                foreach (affectionCheck affectionCheck in dialogue_prefs[j].affectionsCheck)
                {
                    int characterIndex = findCharacterIndexById(affectionCheck.characterId);

                    if (characterIndex != -1)
                    {
                        character character = CE_Database.core.characters[characterIndex];
                        // Failing needs the character's current affection to be strictly below the
                        // minimum; equal passes.
                        if (character.current_affection < affectionCheck.minimumRequiredAffection)
                        {
                            affectionCheckPassed = false;
                            break;
                        }
                    }
                    else
                    {
                        Debug.Log("Invalid character id (during affection check).");
                        break;
                    }
                }

                bool itemCheckPassed = true;
                foreach (int itemId in dialogue_prefs[j].itemCheck)
                {
                    bool haveItem = false;
                    // Only the first item with the required id is considered; a missing id counts
                    // as not owned and fails the check.
                    foreach (Items item in CE_Database.core.items_list)
                    {
                        if (item.id == itemId)
                        {
                            if (item.obtained)
                            {
                                haveItem = true;
                                break;
                            }
                            else
                            {
                                break;
                            }

                        }
                    }
                    if (!haveItem)
                    {
                        itemCheckPassed = false;
                        break;
                    }
                }

                // Redirects are applied in order, so an item failure overrides an affection
                // failure, which overrides the variable redirect.
                int nextNode = !dialogue_prefs[j].next_is_random ? dialogue_prefs[j].next_node : CE_Dialogue.core.randNodeGen(dialogue_prefs[j].random_nodes);
                if (!customVariableCheckPassed)
                {
                    nextNode = customRedirect;
                }
                if (!affectionCheckPassed)
                {
                    nextNode = dialogue_prefs[j].next_node_affection_fail;
                }
                if (!itemCheckPassed)
                {
                    nextNode = dialogue_prefs[j].next_node_item_fail;
                }
                genAdd(nextNode, false);
            }
        }
        else
        {
            switchSkip();
        }
    }
    /// <summary>
    /// Records the node as visited for the current scene, saving when it is new, appends it to the
    /// history and then applies it.
    /// </summary>
    public void genAdd(int nn, bool starting)
    {
        traversedNode newTraversedNode = new traversedNode();
        newTraversedNode.nodeId = nn;
        // Visits are keyed by node id and scene build index, so the same node number in another
        // scene counts as a new node.
        newTraversedNode.levelIndex = SceneManager.GetActiveScene().buildIndex;
        if (!traversedNodesContains(newTraversedNode))
        {
            currentNodeNew = true;
            CE_Database.core.traversedNodes.Add(newTraversedNode);
            // Saved only for a first visit, so revisiting nodes does not write global data again.
            CE_GlobalDataLoader.core.globalSave();
        }
        else
        {
            currentNodeNew = false;
        }
        nodes.Add(nn);
        gen(nn, starting);
    }
    /// <summary>
    /// Linear search over all traversed nodes matching both scene and node id.
    /// </summary>
    private bool traversedNodesContains(traversedNode tn)
    {
        foreach(traversedNode node in CE_Database.core.traversedNodes)
        {
            if (node.levelIndex == tn.levelIndex && node.nodeId == tn.nodeId)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Cycles the given sprites on one spawn point, waiting delay seconds per frame; it stops as
    /// soon as the current node is no longer nodeCalled.
    /// </summary>
    IEnumerator playSpriteAnimation(List<int> spriteIds, bool loop, int spriteToAnimate, int nodeCalled, float delay)
    {

        List<Sprite> sprites = new List<Sprite>();
        foreach (int spriteId in spriteIds) {
            sprites.Add(CE_FunctionDB.core.getImageById(spriteId));
            }
        if (loop)
        {
            // The last history entry acts as a stop signal: once genAdd moves on, the loop exits
            // after the current wait.
            while (nodes[nodes.Count - 1] == nodeCalled)
            {
                if (sprites.Count > 0)
                {
                    foreach (Sprite clip in sprites)
                    {

                        // Checked before each frame so a node change during a wait stops the next
                        // sprite from being set.
                        if (nodes[nodes.Count - 1] == nodeCalled)
                        {
                            char_spawn_points[spriteToAnimate].GetComponent<Image>().sprite = clip;
                            char_spawn_points[spriteToAnimate].GetComponent<Image>().SetNativeSize();
                            yield return new WaitForSeconds(delay);
                        }

                    }
                }
                else
                {
                    if (debugging)
                    {
                        Debug.Log("The animate_sprite variable is set to true forever the animation sprite list is empty. Node: " + nodeCalled);
                    }
                    // An empty list would make the while loop spin without yielding, so it exits
                    // here.
                    break;
                }
            }
        }
        else
        {

            // Without looping, each sprite is shown once and the last one stays on screen.
            if (nodes[nodes.Count - 1] == nodeCalled)
            {
                if (sprites.Count > 0)
                {
                    foreach (Sprite clip in sprites)
                    {
                        if (nodes[nodes.Count - 1] == nodeCalled)
                        {
                            char_spawn_points[spriteToAnimate].GetComponent<Image>().sprite = clip;
                            char_spawn_points[spriteToAnimate].GetComponent<Image>().SetNativeSize();
                            yield return new WaitForSeconds(delay);
                        }

                    }
                }
                else
                {
                    if (debugging)
                    {
                        Debug.Log("The animate_sprite variable is set to true forever the animation sprite list is empty. Node: " + nodeCalled);
                    }
                }
            }

        }

    }
    /// <summary>
    /// Reports whether auto or skip modes may run on the current node: false when it requests the
    /// player's name or has any choice attached.
    /// </summary>
    public bool canSwitch()
    {
        // Reads the last history entry, so genAdd must have run at least once before this is
        // called.
        int currentNode = nodes[nodes.Count - 1];
        for (int i = 0; i < dialogue_prefs.Count; i++)
        {
            if (dialogue_prefs[i].node == currentNode)
            {
                if (dialogue_prefs[i].requestPlayerName)
                {
                    return false;
                }
                for (int j = 0; j < choice_options.Count; j++)
                {
                    if (dialogue_prefs[i].node == choice_options[j].node)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Toggles autoplay; turning it on is refused on nodes needing input and, when allowed,
    /// advances right away so the mode starts without waiting for a click.
    /// </summary>
    public void switchAuto()
    {
        if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeAutoplayEnabled)
        {
            GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeAutoplayEnabled = false;            
            clickCatcher.SetActive(false);
        }
        else
        {
            if (canSwitch())
            {
                GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeAutoplayEnabled = true;                
                clickCatcher.SetActive(true);
                CE_Dialogue.core.nextNode();
            }
        }
    }
    /// <summary>
    /// Same toggle for skip mode; skipEnum also calls it to stop skipping when it reaches a node
    /// that needs the player.
    /// </summary>
    public void switchSkip()
    {
        if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeSkipEnabled)
        {
            GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeSkipEnabled = false;            
            clickCatcher.SetActive(false);
        }
        else
        {
            if (canSwitch())
            {
                GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeSkipEnabled = true;                
                clickCatcher.SetActive(true);
                CE_Dialogue.core.nextNode();
            }
        }
    }
    /// <summary>
    /// Clears both modes in the persistent storage and hides the click catcher in one call.
    /// </summary>
    public void TurnOffAutoModes()
    {
        GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.ResetAutoModes();
        clickCatcher.SetActive(false);
    }  
    
    
    /// <summary>
    /// Fades the music out, swaps in the looping clip and fades back up to the stored sound volume.
    /// At a speed of 0.01 per frame, a full fade from 1 takes about 100 frames each way.
    /// </summary>
    public IEnumerator audioChange(AudioSource musicSource, AudioClip clip)
    {
        changingAudioSource = musicSource;
        // AudioSource volume is clamped to 0..1, so the loop ends when subtraction reaches zero.
        while (musicSource.volume > 0)
        {            
            musicSource.volume -= audio_transitions_fade_speed;
            yield return new WaitForEndOfFrame();
        }
        musicSource.clip = clip;
        musicSource.loop = true;
        musicSource.Play();
        // The target is the saved soundVolume, not the starting volume, so a settings change is
        // picked up by the next fade.
        while (musicSource.volume < CE_Database.core.soundVolume)
        {
            
            musicSource.volume += audio_transitions_fade_speed;
            yield return new WaitForEndOfFrame();
        }
        changingAudioSource = null;
    }

    /// <summary>
    /// Stops a running music fade; the volume is left wherever the fade had reached.
    /// </summary>
    public void sCoroutine()
    {
        if(soundCoroutine != null)
        {
            StopCoroutine(soundCoroutine);
        }
    }
    public void sTextCoroutine()
    {
        if (textCoroutine != null)
        {
            StopCoroutine(textCoroutine);
        }
    }
    /// <summary>
    /// Spawns a button for each choice of node i into the option spawn points in order, returning
    /// true if any was spawned. Choices beyond the number of points are dropped.
    /// </summary>
    private bool spawnOptions(int i, bool spawnedOptions)
    {
        int keeperPosition = 0;
        for (int j = 0; j < choice_options.Count; j++)
        {
            if (choice_options[j].node == i)
            {
                spawnedOptions = true;
                // keeperPosition is the next free point; with three points, a fourth choice on the
                // same node is not spawned.
                GameObject newObj = Instantiate(dialogue_option_prefab, dialogue_option_spawn_points[keeperPosition]);
                newObj.GetComponent<CE_Choices>().nodeOnClick = choice_options[j].next_node;
                newObj.GetComponent<CE_Choices>().choiceIndex = j;

                // Any child of the new option found in the removal queue is taken out so gen does
                // not destroy it.
                foreach (Transform child in newObj.transform)
                {
                    for (int k = 0; k < toDestroy.Count; k++)
                    {
                        if (toDestroy[k] == child)
                        {
                            toDestroy.Remove(child);
                        }


                    }
                    // The child named Content receives the choice text in the current language.
                    if (child.name == "Content")
                    {
                        child.GetComponent<Text>().text = CE_FunctionDB.core.getListContentByLanguage(choice_options[j].content);
                    }
                }

                if ((keeperPosition + 1) < dialogue_option_spawn_points.Count)
                {
                    keeperPosition += 1;
                }
                else
                {
                    break;
                }
            }
        }
        return spawnedOptions;
    }
    /// <summary>
    /// Types toSet one character per step into textObj, then spawns node k's choices and, with
    /// autoplay on, moves to the next node after the checks used by skipEnum.
    /// </summary>
    IEnumerator genText(Text textObj, string toSet, int node, int nextNode, int j, int k)
    {
        // When replacing, the box is cleared first so the old text does not show while the first
        // character is typed.
        if (dialogue_prefs[j].appendToPreviousText == false)
            textObj.text = string.Empty;

        AudioSource[] sources = GetComponents<AudioSource>();
        // The third AudioSource plays the print sound; it is played again on every step, cutting
        // off the previous play.
        AudioSource source = sources[2];
        if (print_sound)
        {
            source.clip = print_sound_clip;
        }
        string prevText = textObj.text;
        currentText = !dialogue_prefs[j].appendToPreviousText ? toSet : prevText+toSet;
        // Runs Length + 1 steps so both the empty string and the full text appear; "Hi" shows "",
        // "H", then "Hi".
        for (int i = 0; i < toSet.Length + 1; i++)
        {
            // When appending, the earlier text stays in front of the part typed so far.
            textObj.text = !dialogue_prefs[j].appendToPreviousText ? toSet.Substring(0, i) : prevText + toSet.Substring(0, i);
            if (print_sound)
            {
                source.Play();
            }

            yield return new WaitForSeconds(animation_speed);

        }

        bool calledSpawnOptions = false;
        // Choices appear only after the whole text is typed.
        if (dialogue_option_spawn_points.Count > 0)
        {
            calledSpawnOptions = spawnOptions(k, calledSpawnOptions);
        }
        if (calledSpawnOptions)
        {
            options_area.transform.GetChild(0).gameObject.SetActive(true);
        }
        if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeAutoplayEnabled)
        {
            // As in skipEnum, at least one frame passes and the wait lasts while a screen fade-in
            // runs; turning autoplay off ends it early.
            do
            {
                yield return new WaitForEndOfFrame();

                if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeAutoplayEnabled == false)
                {
                    break;
                }
            }
            while (CE_Fade.fade.screenFadeInInProgress == true || CE_Fade.fade.screenFadeInInProgress == true);
        }
        // Checked again since autoplay may have been turned off during the wait above.
        if (GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.nodeAutoplayEnabled)
        {
            yield return new WaitForSeconds(CE_Database.core.autoDelay);


            bool customVariableCheckPassed = true;
            int customRedirect = -1;
            foreach (variableCheck variableCheck in dialogue_prefs[j].variableCheck)
            {
                int valueIndex = findCustomVariableIndexById(variableCheck.variableId);
                if (valueIndex != -1)
                {
                    int toCompare = CE_Database.core.custom_variables[valueIndex].value;
                    int valueToCheck = variableCheck.valueToCheck;

                    if (!(variableCheck.checkExactValue && valueToCheck == toCompare) && !(variableCheck.checkLessThan && valueToCheck > toCompare) && !(variableCheck.checkMoreThan && valueToCheck < toCompare))
                    {
                        customVariableCheckPassed = false;
                        customRedirect = variableCheck.redirectNodeIdOnCheckFail;
                        break;
                    }
                }
                else
                {
                    Debug.Log("Invalid custom variable id.");
                    break;
                }
            }

            bool affectionCheckPassed = true;
            foreach(affectionCheck affectionCheck in dialogue_prefs[j].affectionsCheck)
            {
                int characterIndex = findCharacterIndexById(affectionCheck.characterId);

                if(characterIndex != -1)
                {
                    character character = CE_Database.core.characters[characterIndex];
                    if(character.current_affection < affectionCheck.minimumRequiredAffection)
                    {
                        affectionCheckPassed = false;
                        break;
                    }
                }
                else
                {
                    Debug.Log("Invalid character id (during affection check).");
                    break;
                }
            }

            bool itemCheckPassed = true;
            foreach (int itemId in dialogue_prefs[j].itemCheck)
            {
                bool haveItem = false; 
                foreach(Items item in CE_Database.core.items_list)
                {
                    if(item.id == itemId)
                    {
                        if (item.obtained)
                        {
                            haveItem = true;
                            break;
                        }                        
                        else
                        {
                            break;
                        }
                        
                    }
                }
                if(!haveItem)
                {
                    itemCheckPassed = false;
                    break;
                }
            }

            // The level-load check runs after the random pick, so a random node is drawn even when
            // nextNode takes over.
            int nn = !dialogue_prefs[j].next_is_random ? nextNode : CE_Dialogue.core.randNodeGen(dialogue_prefs[j].random_nodes);
            if (dialogue_prefs[j].loadLevelOnClick)
            {
                CE_Dialogue.core.nextNode();
                yield break;
            }            
            if (!customVariableCheckPassed)
            {
                nn = customRedirect;
            }
            if(!affectionCheckPassed)
            {
                nn = dialogue_prefs[j].next_node_affection_fail;
            }
            if (!itemCheckPassed)
            {
                nn = dialogue_prefs[j].next_node_item_fail;
            }
            genAdd(nn,false);           
        }

    }
    /// <summary>
    /// Shows one popup for the most recently added item name and removes it from the list; nothing
    /// happens when the list is empty.
    /// </summary>
    public void itemNotification()
    {
        if (notifications.Count > 0)
        {
            notification_Object.SetActive(true);
            notification_Object.transform.GetChild(0).gameObject.GetComponent<Text>().text = "You have received: <b>" + notifications[notifications.Count - 1] + "</b> !";
            notifications.RemoveAt(notifications.Count - 1);
        }
    }
    /// <summary>
    /// Widens the skip slider range when needed so the stored delay fits, then shows it. Example: a
    /// delay of 3 with a maximum of 2 raises the maximum to 3.
    /// </summary>
    protected override void InitializeSpecificSettings()
    {
        float value = CE_Database.core.skipDelay;
        if(value < skipSlider.minValue)
        {
            skipSlider.minValue = value;
        }
        if (value > skipSlider.maxValue)
        {
            skipSlider.maxValue = value;
        }
        skipSlider.value = value;
    }

    /// <summary>
    /// Copies the text of the two key inputs into the key bindings component on this object.
    /// </summary>
    protected override void ApplySpecificSettings()
    {
        GetComponent<CE_KeyBindings>().logKey = logInput.text;
        GetComponent<CE_KeyBindings>().hideText = hideUIinput.text;
    }
    /// <summary>
    /// Replaces the [name] placeholder with the stored player name in each entry's current-language
    /// text. The change is written into dialogue_prefs, so later languages or names are not
    /// substituted again.
    /// </summary>
    public void NameCheck()
    {
        if (PlayerPrefs.HasKey("PlayerName"))
        {
            foreach (dialogue dialogue in dialogue_prefs)
            {
                string value = CE_FunctionDB.core.getListContentByLanguage(dialogue.content);
                if (value.Contains("[name]"))
                {
                    // Writes back into the same language item whose content was read, so only the
                    // current language is changed.
                    dialogue.content[CE_FunctionDB.core.getListItemIdByLanguage(dialogue.content)].content = value.Replace("[name]", PlayerPrefs.GetString("PlayerName"));
                }
            }
        }
    }

    /// <summary>
    /// Starts at -1 and increments before comparing, so the first character gives 0; returns the
    /// first match or -1.
    /// </summary>
    private int findCharacterIndexById(int id)
    {
        int index = -1;
        foreach (character chara in CE_Database.core.characters)
        {
            index++;
            if (chara.id == id)
            {
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same scheme as findCharacterIndexById, over the custom variable list.
    /// </summary>
    private int findCustomVariableIndexById(int id)
    {
        int index = -1;
        foreach (customVariable variable in CE_Database.core.custom_variables)
        {
            index++;
            if (variable.id == id)
            {
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// Loads global data, starts fades, picks the starting node and then loads it unless a custom
    /// load takes over.
    /// </summary>
    void Start()
    {
        CE_GlobalDataLoader.core.globalLoad();
        if (fadeInOnLoad)
        {
            CE_Fade.fade.fadeInStarter();
        }
        // A preference keyed by the scene build index overrides starting_node once. Example: key
        // "2" holding 15 in scene 2 starts at node 15, and the key is deleted so the next load
        // starts normally.
        if (PlayerPrefs.HasKey(SceneManager.GetActiveScene().buildIndex.ToString()))
        {            
            starting_node = PlayerPrefs.GetInt(SceneManager.GetActiveScene().buildIndex.ToString());
            PlayerPrefs.DeleteKey(SceneManager.GetActiveScene().buildIndex.ToString());
        }
        // Settings are initialised before being applied so the UI fields hold the stored values
        // first.
        InitializeSettings();
        ApplySettings();
        if (fadeSoundOnStart)
        {
            CE_FadeSound.core.FadeAudioIn();
        }      
        if(CE_Database.core == null)
        {
            Debug.Log("It seems like the database object has not been initiated properly.");
            Debug.Log("Please, make sure to start the game from the main menu scene.");
            Debug.Log("Game will now be paused.");
            // Pauses the editor, since every node step depends on the database.
            Debug.Break();
        }
        else if (customLoadOnStart == false)
        {
            genAdd(starting_node, true);
        }        
    }
    /// <summary>
    /// Sets the singleton, restores the click catcher from the persistent mode flags and prepares
    /// the video player so clips are shown only once ready.
    /// </summary>
    void Awake()
    {
       
        if (core == null)
        {
            core = this;
        }
        else if (core != this)
        {
            Destroy(this.gameObject);
        }
        bool anyAutoModeOn = GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.anyAutoModeEnabled;       
        // Auto modes can still be on from an earlier scene, so the click catcher is matched to
        // them at load.
        clickCatcher.SetActive(anyAutoModeOn);


        _videoPlayerRenderTarget = videoPlayerObject.GetComponent<RawImage>();
        // Hidden until the first prepared video plays, which also makes DisableBackgroundVideo a
        // no-op before then.
        _videoPlayerRenderTarget.enabled = false;
        VideoPlayer videoPlayer = videoPlayerObject.GetComponent<VideoPlayer>();
        // Subscribed once here; every Prepare call from ShowBackgroundVideo ends in
        // PlayPreparedVideo.
        videoPlayer.prepareCompleted += PlayPreparedVideo;
        // The object stays active so the player can prepare clips; visibility is handled by the
        // RawImage alone.
        videoPlayerObject.SetActive(true);
    }
}
