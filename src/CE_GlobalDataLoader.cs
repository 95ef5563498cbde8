/*
 * Keeps settings shared by all save slots (volume, delays, key names, language, screen mode,
 * resolution, unlocked CGs and traversed nodes) in a binary file, data.gdat, under the persistent
 * data path, and moves them between that file and the CE_Database.core singleton. globalLoad
 * copies the file's values into the database and leaves the database unchanged when the file is
 * missing or can't be deserialized. globalSave builds a GlobalData from the database and writes it
 * back on every platform but WebGL. Before writing, it calls storeCG so that a CG unlocked in
 * either the file or the database stays unlocked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

// Class used to store some global settings
public class CE_GlobalDataLoader : MonoBehaviour {
    /// <summary>
    /// Set by the first instance to run Awake; later instances leave it unchanged.
    /// </summary>
    public static CE_GlobalDataLoader core;

    // Load settings
    public void globalLoad(){
        string path = Application.persistentDataPath + "/data.gdat";
        if(!File.Exists(path)){
            Debug.Log("CE_GlobalDataLoader::globalLoad - settings file doesn't exist, use defaultsettings");
            return;
        }

        FileStream file = File.OpenRead(path);
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new SaveDataBinder();
        GlobalData data = null;
        bool success;
        // Any exception while deserializing, such as a truncated file or one holding another type,
        // is swallowed and becomes success = false; the finally closes the stream in both cases.
        try{
            data = (GlobalData)bf.Deserialize(file);
            success = true;
        } catch {
            success = false;
        } finally{
            file.Close();
        }

        if(success == false){
            Debug.Log("CE_GlobalDataLoader::globalLoad - can't deserialize settings file, use defaultsettings");
            return;
        }

        // Entries are applied by position: saved entry i sets cg_list[i]. With 5 saved entries and
        // 4 CGs, the fifth entry is ignored. With 3 saved entries and 4 CGs, the fourth CG keeps
        // its current state.
        int i = 0;
        foreach(bool status in data.cgList){
            // A file from before CGs were removed holds more entries than the database.
            if(i >= CE_Database.core.cg_list.Count){
                break;
            }
            CE_Database.core.cg_list[i].unlocked = status;
            i += 1;
        }

        CE_Database.core.soundVolume = data.soundVolume;
        CE_Database.core.autoDelay = data.autoDelay;
        CE_Database.core.skipDelay = data.skipDelay;
        CE_Database.core.skipType = data.skipType;
        CE_Database.core.logKey = data.logKey;
        CE_Database.core.hideUIKey = data.hideUIKey;
        CE_Database.core.selectedLanguageId = data.languageId;
        CE_Database.core.screenMode = data.screenMode;
        // Resolution is nullable, so when none was saved the database gets null rather than the -1
        // values globalSave writes.
        if(data.resolutionSaved){
            CE_Database.core.currentResolution = new Resolution {width = data.resolutionWidth, height = data.resolutionHeight};
        } else {
            CE_Database.core.currentResolution = default(Resolution?);
        }
        CE_Database.core.traversedNodes = data.traversedNodes;
    }

    // Saving stuff
    public void globalSave(){
        // No global saving on webGL
        if(Application.platform != RuntimePlatform.WebGLPlayer){
            // storeCG reads and closes this same file, so it runs before the file is opened for
            // writing below.
            List<bool> resultingList = storeCG();
            BinaryFormatter bf = new BinaryFormatter();
            string path = Application.persistentDataPath + "/data.gdat";
            FileStream file;

            if(File.Exists(path)){
                file = File.OpenWrite(path);
            } else {
                file = File.Create(path);
            }

            GlobalData data = new GlobalData();
            data.soundVolume = CE_Database.core.soundVolume;
            data.autoDelay = CE_Database.core.autoDelay;
            data.skipDelay = CE_Database.core.skipDelay;
            data.logKey = CE_Database.core.logKey;
            data.hideUIKey = CE_Database.core.hideUIKey;
            data.skipType = CE_Database.core.skipType;
            data.languageId = CE_Database.core.selectedLanguageId;
            data.cgList = resultingList;
            data.screenMode = CE_Database.core.screenMode;
            if(CE_Database.core.currentResolution.HasValue){
                data.resolutionWidth = CE_Database.core.currentResolution.Value.width;
                data.resolutionHeight = CE_Database.core.currentResolution.Value.height;
                data.resolutionSaved = true;
            } else {
                // -1 marks no stored resolution; globalLoad tests resolutionSaved, not these
                // values.
                data.resolutionWidth = -1;
                data.resolutionHeight = -1;
                data.resolutionSaved = false;
            }
            data.traversedNodes = CE_Database.core.traversedNodes;

            // Serialize errors aren't caught here and propagate to the caller, unlike the
            // deserialize calls, which catch them.
            bf.Serialize(file, data);
            file.Close();
        }
    }

    // Stores cgs unlocked
    private List<bool> storeCG(){
        // Builds the CG list to save by merging. When data.gdat loads, the saved list is the base
        // and each CG unlocked in the database sets its index to true, so saving never clears an
        // unlock. Otherwise the database's flags are copied in order. Example: file
        // [true,false,false] and database [false,true,false] give [true,true,false].
        bool skipOver;
        List<bool> returnCG = new List<bool>();
        string path = Application.persistentDataPath + "/data.gdat";
        if(!File.Exists(path)){
            Debug.Log("CE_GlobalDataLoader::storeCG - settings file doesn't exist, cg list will be copied");
            skipOver = false;
        } else {
            FileStream file = File.Open(path, FileMode.Open);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new SaveDataBinder();
            GlobalData data = null;
            bool success;
            try{
                data = (GlobalData)bf.Deserialize(file);
                success = true;
            } catch {
                success = false;
            } finally {
                file.Close();
            }
            if(success){
                returnCG = data.cgList;
                int i = 0;
                foreach(cg cg in CE_Database.core.cg_list){
                    if(cg.unlocked){
                        // When the database holds more CGs than the saved list, locked CGs past
                        // its end are skipped and the merge stops at the first unlocked one. No
                        // entries are appended, so the list stays at the saved length.
                        if(returnCG.Count <= i){
                            Debug.Log("Oops, it seems like you've updated your CG_List! Please head to " 
                                + Application.persistentDataPath + " and delete the data.gdat file before proceeding.");
                            break;
                        }
                        returnCG[i] = true;
                    }
                    i += 1;
                }
                skipOver = true;
            } else {
                Debug.Log("CE_GlobalDataLoader::storeCG - settings file can't be loaded, cg list will be copied");
                skipOver = false;
            }
        }

        // Reached when no file exists or it failed to load; returnCG is still the empty list
        // created above, so the result matches cg_list one to one.
        if(!skipOver){
            foreach(cg cg in CE_Database.core.cg_list){
                returnCG.Add(cg.unlocked);
            }
        }

        return returnCG;
    }

    // Use this for initialization
    void Awake () {
        // Only the first instance registers as core; later instances stay active but can't be
        // reached through core.
        if (core == null)
        {
            core = this;
        }
    }
}

/// <summary>
/// The serialized shape of data.gdat. Changing these fields can make existing files fail to
/// deserialize, in which case globalLoad keeps the database's current values.
/// </summary>
[Serializable]
class GlobalData
{
    // flat parts
    public float soundVolume;
    public float autoDelay, skipDelay;
    public int skipType;
    public string logKey, hideUIKey;
    public int languageId;
    public int screenMode;
    public bool resolutionSaved;
    public int resolutionWidth, resolutionHeight;

    /// <summary>
    /// An auto-property, so BinaryFormatter stores its compiler-generated backing field.
    /// </summary>
    public List<bool> cgList {get; set;}
    public List<traversedNode> traversedNodes = new List<traversedNode>();
}
