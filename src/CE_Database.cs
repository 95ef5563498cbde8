/*
 * Declares the serializable records the story scripts read and edit and the component that holds
 * them. These include items, characters with affection levels, CG entries, custom variables,
 * languages, genders and id-keyed media tables. The first CE_Database to wake becomes the shared
 * core and is kept across scene loads. Other scripts reach every list through CE_Database.core, so
 * the data lasts as long as that object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

[Serializable]
public class Items 
{
    [Space(10)]
    [Tooltip("Item Id")] public int id;
    [Space(10)]
    [Tooltip("Item Image")] public Sprite image;
    [Space(10)]
    [Tooltip("Does the player possess the item?")] public bool obtained = false;
    [Space(10)]
    [Tooltip("What category does the item belong to ?")] public int category;
    [Space(10)]
    [Tooltip("Item name")] public List<contentInfo> name = new List<contentInfo>();
    [Space(10)]
    [Tooltip("Item Description")] public List<contentInfo> description = new List<contentInfo>();
}

[Serializable]
public class character
{
    [Space(10)]
    [Tooltip("Character ID")] public int id;
    [Space(10)]
    [Tooltip("Character Avatar")] public Sprite avatar;
    [Space(10)]
    [Tooltip("Player's current affection towards that character")] public int current_affection;
    [Space(10)]
    [Tooltip("Maximum possible affection towards the character")] public int max_affection;
    [Space(10)]
    [Tooltip("Character's gender id in the genders list")] public int gender;
    [Space(10)]
    [Tooltip("Character's age")] public int age;
    [Space(10)]
    [Tooltip("Should the character be displayed in the characters window?")] public bool displayInCharactersWindow;
    [Space(10)]
    [Tooltip("Character Name")] public List<contentInfo> name = new List<contentInfo>();
    [Space(10)]
    [Tooltip("Character Description")] public List<contentInfo> description = new List<contentInfo>();
    /// <summary>
    /// Overwritten by UpdateAffections with the text of the highest level reached.
    /// </summary>
    [HideInInspector] public string status = "Assigned automatically";

    [Space(10)]
    [Tooltip("List of affection levels.")] public List<affection> affection_list = new List<affection>();
}

[Serializable]
public class gender
{
    [Space(10)]
    [Tooltip("Name of gender")] public string name;
    [Space(10)]
    [Tooltip("Id of gender")] public int id;
    [Space(10)]
    [Tooltip("Gender's icon")] public Sprite icon;
}

[Serializable]
public class affection
{
    [Space(10)]
    [Tooltip("Minimum affection needed to obtain status")] public int minimum_affection_value;
    [Space(10)]
    [Tooltip("Status name")] public List<contentInfo> relationship_status = new List<contentInfo>();
}

[Serializable]
public class cg
{
    [Space(10)]
    [Tooltip("ID of CG")] public int id;
    [Space(10)]
    [Tooltip("CG Image")] public Sprite sprite;
    /// <summary>
    /// While false, the gallery shows the shared lock image instead of sprite.
    /// </summary>
    [Space(10)]
    [Tooltip("Can the player view the image ?")] public bool unlocked = false;
}

[Serializable]
public class customVariable
{
    [Space(10)]
    [Tooltip("Id of custom variable")] public int id;
    /// <summary>
    /// Choice variable checks compare this against their valueToCheck.
    /// </summary>
    [Space(10)]
    [Tooltip("Current value")] public int value;

    [Space(10)]
    [Tooltip("If false, variable changes will not be saved (after restart)")] public bool permanent = false;
}

[Serializable]
public class language
{
    [Space(10)]
    [Tooltip("Name of language")] public string name;
    [Space(10)]
    [Tooltip("Id of language")] public int id;
}

[Serializable]
public class audioData
{
    public int id;
    public AudioClip audio;
}

[Serializable]
public class imageData
{
    public int id;
    public Sprite image;
}

[Serializable]
public class videoData
{
    public int id;
    public VideoClip video;
}

[Serializable]
public class traversedNode
{
    public int levelIndex;
    public int nodeId;
}

public class CE_Database : MonoBehaviour
{
    public static CE_Database core;
    public List<Items> items_list = new List<Items>();
    [Space(10)]
    public List<character> characters = new List<character>();
    [Space(10)]
    public List<cg> cg_list = new List<cg>();
    [Space(10)]
    public List<customVariable> custom_variables = new List<customVariable>();
    [Space(10)]
    public List<language> languages = new List<language>();
    [Space(10)]
    public List<gender> genders = new List<gender>();
    [Space(10)]
    public List<audioData> audioClips = new List<audioData>();
    [Space(10)]
    public List<imageData> images = new List<imageData>();
    [Space(10)]
    public List<videoData> videos = new List<videoData>();
    [Space(10)]
    public int selectedLanguageId;

    [HideInInspector] public List<traversedNode> traversedNodes = new List<traversedNode>();
    public List<soundEffect> globalSoundEffects = new List<soundEffect>();

    [HideInInspector] public int skipType = 0, screenMode = 0;
    /// <summary>
    /// Nullable, so a missing stored resolution is represented by null.
    /// </summary>
    [HideInInspector] public Resolution? currentResolution = null;
    [HideInInspector] [Range(0, 1)] public float soundVolume = 1.0f;
    /// <summary>
    /// Range only limits inspector editing; code can still assign values outside it.
    /// </summary>
    [HideInInspector] [Range(0, 10)] public float autoDelay = 2.0f;
    [HideInInspector] public float skipDelay = 0.2f;
    [HideInInspector] public string logKey = "l", hideUIKey = "h";

    /// <summary>
    /// A later instance, for example from reloading a scene that contains one, neither replaces
    /// core nor is destroyed.
    /// </summary>
    void Awake()
    {
        if (core == null)
        {
            DontDestroyOnLoad(gameObject);
            core = this;
        }
    }
}
