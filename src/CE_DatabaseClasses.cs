/*
 * Serializable data records for a branching dialogue: dialogue describes one node, choice
 * describes one option attached to a node, and the small classes below are the entries of their
 * lists. Records link by int ids: node is a record's own id, while next_node, the *_fail fields,
 * random_nodes and variableCheck.redirectNodeIdOnCheckFail name other nodes. Every class is
 * [Serializable] so Unity can show and store it, and Space, Header and Tooltip only shape the
 * Inspector. XmlSerializer skips each [XmlIgnore] member, so after an XML round trip those fields
 * keep their initializers, such as an empty list.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml.Serialization;

/// <summary>
/// One dialogue node. CE_Visualizer finds a node's record by taking the first entry with a matching
/// node value and falls back to index 0 when none matches, so with duplicate node values only the
/// first record is drawn.
/// </summary>
[Serializable]
public class dialogue
{
	[Space(10)]
	[Header("Character Sprites ids list")]
	[Space(5)]
	[Tooltip("Please, leave these fields empty if you wish to have no character sprite.")]
	[Space(5)]
	public List<int> characterSprites = new List<int>();

	/// <summary>
	/// GameObject references cannot be written to XML, so this list is skipped there and comes back
	/// empty after an XML load.
	/// </summary>
	[Space(10)]
	[Header("A list of 3D prefabs to be displayed (lower priority than character sprites)")]
	[Space(5)]
	[XmlIgnore]
	public List<GameObject> prefabs = new List<GameObject>();

	[Space(10)]
	[Header("Character Sprite scaling (leave 0 for default)")]
	[Space(5)]
	public List<float> char_scale = new List<float>();


	[Space(10)]
	[Header("Dialogue text")]
	[Space(5)]
	public List<contentInfo> content = new List<contentInfo>();

	[Space(10)]
	[Header("The speed of the background fade transition.")]
	[Space(5)]
	public float backgroundFadeTransitionSpeed = 0.01f;

	/// <summary>
	/// Node ids, in the same id space as next_node.
	/// </summary>
	[Space(10)]
	[Header("Random node list")]
	[Space(5)]
	[Tooltip("If the above option is true, the next node will be randomly selected from one of these node.")]
	public List<int> random_nodes = new List<int>();

	[Space(10)]
	[Header("List of items (ids) to receive.")]
	[Space(5)]
	public List<int> items = new List<int>();

	[Space(10)]
	[Header("Sound effects to play.")]
	[Space(5)]
	public List<soundEffect> soundEffects = new List<soundEffect>();

	[Space(10)]
	[Header("Sound effects (ids) to stop.")]
	[Space(5)]
	public List<int> soundEffectsToKill = new List<int>();

	[Space(15)]
	[Header("Animation sprite ids list.")]
	[Space(5)]
	public List<int> animationSpriteIds = new List<int>();

	[Space(15)]
	[Header("Delay between changing sprites during animation.")]
	[Space(5)]
	public float animation_delay = 0.1f;

	/// <summary>
	/// Like the other condition and effect lists marked XmlIgnore here, these values are kept only
	/// by Unity's own serialization, not by XML.
	/// </summary>
	[Space(15)]
	[Header("Affections to be updated / values (refer to doc.)")]
	[Space(5)]
	[XmlIgnore]
	public List<affectionUpdate> affectionsToUpdate = new List<affectionUpdate>();

	[Space(10)]
	[Header("Alter custom variable(s) ?")]
	[Space(5)]
	[XmlIgnore]
	public List<alterCustomVariable> alterCustomVariables = new List<alterCustomVariable>();

	[Space(15)]
	[Header("List of CG (ids) to unlock")]
	[Space(5)]
	public List<int> cg_to_unlock = new List<int>();

	[Space(15)]
	[Header("GameObjects to spawn")]
	[Space(5)]
	[XmlIgnore]
	public List<objectSpawnData> objectsToSpawn = new List<objectSpawnData>();

	[Space(15)]
	[Header("Functions to invoke from CE_CustomFunctions.cs")]
	[Space(5)]
	[XmlIgnore]
	public List<invokeInfo> functionsToInvoke = new List<invokeInfo>();




	[Space(10)]
	[Header("Check custom variable(s) ?")]
	[Space(5)]
	[XmlIgnore]
	public List<variableCheck> variableCheck = new List<variableCheck>();

	[Space(10)]
	[Header("Check character affection(s) ?")]
	[Space(5)]
	[XmlIgnore]
	public List<affectionCheck> affectionsCheck = new List<affectionCheck>();


	[Space(10)]
	[Header("Check item(s).")]
	[Space(5)]
	public List<int> itemCheck = new List<int>();






	[Space(10)]
	[Header("The index positions of spawn points to keep intact.")]
	[Space(5)]
	public List<int> spawnPointsToKeep = new List<int>();




	/// <summary>
	/// CE_Visualizer uses this as both the box text and the GameObject name of the node's box.
	/// </summary>
	[Space(10)]
	public string label;

	/// <summary>
	/// CE_Visualizer's walk starts at node 0, and it draws under a dialogue every choice whose node
	/// value equals this one.
	/// </summary>
	[Space(10)]
	[Header("Current node")]
	[Space(5)]
	public int node;

	/// <summary>
	/// CE_Visualizer follows this unless the target was already drawn; in that case, if
	/// text_area_sensitive is true, it adds an "Entering a loop with node" box instead.
	/// </summary>
	[Space(10)]
	[Header("Next node")]
	[Space(5)]
	public int next_node;

	[Space(10)]
	[Header("Keep previously generated text and append the new text to it ?")]
	[Space(5)]
	public bool appendToPreviousText;

	[Space(10)]
	[Header("Node on affection check fail.")]
	[Space(5)]
	public int next_node_affection_fail;

	[Space(10)]
	[Header("Node if item check fails.")]
	[Space(5)]
	public int next_node_item_fail;

	[Space(10)]
	[Header("Load a scene on text area click?")]
	[Space(5)]
	public bool loadLevelOnClick;

	[Space(10)]
	[Header("The id of the scene to be loaded (in build settings).")]
	[Space(5)]
	public int loadLevelBuildSettingsIndex;

	[Space(10)]
	[Header("Fade screen when loading a new scene (uses CE_Fade) ?")]
	[Space(5)]
	public bool fadeOnLoading;

	[Space(10)]
	[Header("Custom starting node for the level to be loaded (leave 0 for default).")]
	[Space(5)]
	public int customStartingNode;

	[Space(10)]
	[Header("Text area sensitivity")]
	[Space(5)]
	[Tooltip("Is the player allowed to get to the next node by clicking on the text area ?")]
	public bool text_area_sensitive;

	[Space(10)]
	[Header("Should the previous dialogue options be dispawned ?")]
	[Space(5)]
	[Tooltip("This value should be true if generating new dialogue options.")]
	public bool dispawn_prev_options;

	[Space(10)]
	[Header("Change background image ?")]
	[Space(5)]
	public bool change_background;

	[Space(10)]
	[Header("The id of the image to be used as background.")]
	[Space(5)]
	public int backgroundImageId;

	[Space(10)]
	[Header("Use fade transition during background change ?")]
	[Space(5)]
	public bool fadeTransition;

	public bool DisableBackgroundImage;

	[Space(10)]
	[Header("Play background video ?")]
	[Space(5)]
	public bool setBackgroundVideo;

	[Space(10)]
	[Header("Video to play")]
	[Space(5)]
	public int backgroundVideoId;

	[Space(10)]
	[Header("Loop background video ?")]
	[Space(5)]
	public bool loopBackgroundVideo;

	[Space(10)]
	[Header("Request the player to submit a name?")]
	[Space(5)]
	public bool requestPlayerName;

	[Space(10)]
	[Header("Display character name ?")]
	[Space(5)]
	public bool display_name;

	[Space(10)]
	[Header("The Id of the character whos name you want to display.")]
	[Space(5)]
	public int characterNameId;

	[Space(10)]
	[Header("Displaying player's name if one has been chosen.")]
	[Space(5)]
	public bool displayPlayerName;

	[Space(10)]
	[Header("Should the next node be random (random events) ?")]
	[Space(1)]
	[Header("(*This option will override the effect of 'next_node'.)")]
	[Space(5)]
	public bool next_is_random;



	[Space(15)]
	[Header("Change background music ?")]
	[Space(5)]
	public bool change_sound;

	[Space(10)]
	[Header("Sound/Music clip id in the database.")]
	[Space(5)]
	public int soundId;

	[Space(10)]
	[Header("Slowly fade the sound ?")]
	[Space(5)]
	public bool fade;






	[Space(15)]
	[Header("Animate sprite ?")]
	[Space(5)]
	public bool animate_sprite;

	[Space(15)]
	[Header("Loop animation ?")]
	[Space(5)]
	public bool loop_animation;

	[Space(15)]
	[Header("Index of sprite spawn point to have the animation applied to.")]
	[Header("The spawn point in question must be assigned a sprite (via the characters list) beforehand.")]
	[Space(5)]
	public int animation_spawn;



	[Space(10)]
	[Header("Show character portrait?")]
	[Space(5)]
	public bool showCharPortrait;

	[Space(10)]
	[Header("Character portrait to show.")]
	[Space(5)]
	public int characterPortraitId;

	[Space(10)]
	[Header("Hide character portrait ?")]
	[Space(5)]
	public bool hideCharPortrait;


	//Editor Control Elements
	[XmlIgnore, HideInInspector] public int tab;
	/// <summary>
	/// Editor state: hidden in the Inspector and never written to XML, so tab and tabStr reset to 0
	/// and null on XML load.
	/// </summary>
	[XmlIgnore, HideInInspector] public string tabStr;
}

/// <summary>
/// One option belonging to the dialogue with the same node value. CE_Visualizer draws such choices
/// in list order, each one column further right, and continues from next_node unless that node was
/// already drawn, which is how loops end.
/// </summary>
[Serializable]
public class choice
{
	[Space(10)]
	[Header("Current node")]
	[Space(5)]
	public int node;

	[Space(10)]
	[Header("Next node")]
	[Space(5)]
	public int next_node;






	[Space(10)]
	[Header("Choice text")]
	[Space(5)]
	public List<contentInfo> content = new List<contentInfo>();






	[Space(10)]
	[Header("Redirect node if affection check fails.")]
	[Space(5)]
	public int next_node_affection_fail;

	[Space(10)]
	[Header("Redirect node if item check fails.")]
	[Space(5)]
	public int next_node_item_fail;


	[Space(10)]
	[Header("Should the next node be random (random events) ?")]
	[Space(1)]
	[Header("(*This option will override the effect of 'next_node'.)")]
	[Space(5)]
	public bool next_is_random;

	[Space(10)]
	[Header("Play an audio clip on click ?")]
	[Space(5)]
	public bool sound_on_click;
	/// <summary>
	/// Has no Header of its own, so it appears directly under sound_on_click in the Inspector.
	/// </summary>
	public int soundId;



	[Space(10)]
	[Header("Check custom variable(s) ?")]
	[Space(5)]
	[XmlIgnore]
	public List<variableCheck> variableCheck = new List<variableCheck>();

	[Space(10)]
	[Header("Alter custom variable(s) ?")]
	[Space(5)]
	[XmlIgnore]
	public List<alterCustomVariable> alterCustomVariable = new List<alterCustomVariable>();


	[Space(10)]
	[Header("Is the next node based on affection?")]
	[Space(5)]
	[XmlIgnore]
	public List<affectionCheck> affectionsCheck = new List<affectionCheck>();


	[Space(10)]
	[Header("Check item(s) possession (ids in DB).")]
	[Space(5)]
	public List<int> itemCheck = new List<int>();

	[Space(10)]
	[Header("Random node list")]
	[Space(5)]
	[Tooltip("If the above option is true, the next node will be randomly selected from one of these node.")]
	public List<int> random_nodes = new List<int>();

	[Space(15)]
	[Header("Functions to invoke from CE_CustomFunctions.cs")]
	[Space(5)]
	[XmlIgnore]
	public List<invokeInfo> functionsToInvoke = new List<invokeInfo>();

	//Editor Control Elements
	[XmlIgnore, HideInInspector] public int tab;
	[XmlIgnore, HideInInspector] public string tabStr;

	/// <summary>
	/// Text of this choice's box in CE_Visualizer, and the name of that box's GameObject.
	/// </summary>
	[Space(10)]
	public string label;
}

/// <summary>
/// One piece of text tagged with a languageId; [TextArea] gives content a multi-line box in the
/// Inspector.
/// </summary>
[Serializable]
public class contentInfo
{
	public int languageId;

	[TextArea]
	public string content;
}

/// <summary>
/// Lists of these are XmlIgnore in both dialogue and choice, so they are kept only by Unity
/// serialization.
/// </summary>
[Serializable]
public class invokeInfo
{
	public string functionName;
	public float delay;
}

[Serializable]
public class affectionCheck
{
	public int characterId;
	public int minimumRequiredAffection;
}

/// <summary>
/// The three bool flags pick how affection is applied; nothing in this class keeps them exclusive,
/// so more than one can be true at once.
/// </summary>
[Serializable]
public class affectionUpdate
{
	public int character_id;
	public bool increase_affection;
	public bool descrease_affection;
	public bool set_affection;
	public int affection;
}

/// <summary>
/// checkExactValue, checkMoreThan and checkLessThan are independent flags compared against
/// valueToCheck. Each check carries its own redirect node for failure, unlike the single
/// next_node_affection_fail on dialogue and choice.
/// </summary>
[Serializable]
public class variableCheck
{
	public int variableId;
	public bool checkExactValue;
	public bool checkMoreThan;
	public bool checkLessThan;
	public int valueToCheck;
	public int redirectNodeIdOnCheckFail;
}

/// <summary>
/// toSubtract and toAdd are separate fields, and setExactValue with toSet is a third option; the
/// class does not make them exclusive.
/// </summary>
[Serializable]
public class alterCustomVariable
{
	public int variableId;
	public int toSubtract;
	public int toAdd;
	public bool setExactValue;
	public int toSet;
}

/// <summary>
/// Holds a prefab reference, which XML cannot store, so dialogue.objectsToSpawn is XmlIgnore.
/// </summary>
[Serializable]
public class objectSpawnData
{
	public GameObject prefabToSpawn;
	public Vector3 coordinates;
	public bool setCustomScale;
	public Vector3 customScale;
}

/// <summary>
/// A sound to start. dialogue.soundEffectsToKill names these by id, which is why the header asks
/// for ids unique across every list.
/// </summary>
[Serializable]
public class soundEffect
{
	[Header("Please not that the id of a sound effect should be unique across all sound effect lists.")]
	public int id;

	public int audioClipId;
	public bool playOnLoop;

	/// <summary>
	/// Runtime-only handle: hidden in the Inspector and not written to XML.
	/// </summary>
	[XmlIgnore, HideInInspector] public AudioSource audioSource;
}
