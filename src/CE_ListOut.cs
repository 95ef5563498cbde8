/*
 * Moves ChoiceEngineCore's dialogue_prefs and choice_options lists, found on this GameObject, into
 * and out of files. importFromTextFile splits a plain text file into blocks and turns each block
 * into a dialogue node or a choice holding one contentInfo for the given language. write and load
 * serialize either list to or from an XML file inside xmlExportAndImportPath, and they log any
 * exception instead of throwing. The two static helpers do the XmlSerializer work.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public class CE_ListOut : MonoBehaviour {
    private const string sPrefabNullPath = "__NULL__";

    public void importFromTextFile(string filePath, int languageId, bool nodes)
    {
        string scenario = File.ReadAllText(filePath);
        // Blocks are separated by two platform newlines in a row, and empty blocks are dropped. On
        // Unix, "Hi\n\nBye" gives two blocks. Extra newlines stay at the start of the next block,
        // and a file whose line endings differ from the platform's doesn't split.
        string[] splitScenario = scenario.Split(new string[]{System.Environment.NewLine+System.Environment.NewLine}, System.StringSplitOptions.RemoveEmptyEntries);
        List<dialogue> nodeList = new List<dialogue>();
        List<choice> choiceList = new List<choice>();

        foreach(string text in splitScenario)
        {
            if(nodes)
            {
                dialogue newNode = new dialogue();
                contentInfo newContentInfo = new contentInfo();
                newContentInfo.languageId = languageId;
                newContentInfo.content = text;

                List<contentInfo> listContentInfo = new List<contentInfo>();
                listContentInfo.Add(newContentInfo);
                newNode.content = listContentInfo;

                nodeList.Add(newNode);
            }else
            {
                choice newChoice = new choice();
                contentInfo newContentInfo = new contentInfo();
                newContentInfo.languageId = languageId;
                newContentInfo.content = text;

                List<contentInfo> listContentInfo = new List<contentInfo>();
                listContentInfo.Add(newContentInfo);
                newChoice.content = listContentInfo;

                choiceList.Add(newChoice);
            }
        }
        // The engine's list is replaced as a whole, and only when at least one block was found, so
        // an empty file leaves its data unchanged.
        if(nodes)
        {
            if(nodeList.Count > 0)
                GetComponent<ChoiceEngineCore>().dialogue_prefs = nodeList;
        }else
        {
            if(choiceList.Count > 0)
                GetComponent<ChoiceEngineCore>().choice_options = choiceList;
        }
    }

    // Write XML file
    public void write(bool writeMain)
    {
        // With prefix "ch1", choices go to choices_ch1.xml and dialogue to dialogue_ch1.xml inside
        // this path.
        string filePrefix = GetComponent<ChoiceEngineCore>().xmlFilePrefix;
        string filePath = GetComponent<ChoiceEngineCore>().xmlExportAndImportPath;

        List<choice> choiceOptions = gameObject.GetComponent<ChoiceEngineCore>().choice_options;
        List<dialogue> dialoguePrefs = gameObject.GetComponent<ChoiceEngineCore>().dialogue_prefs;

        try
        {
            if(!writeMain)
            {
                var fileName = "choices";
                // append is false, so an existing file is overwritten.
                WriteToXmlFile<List<choice>>(Path.Combine(filePath, fileName + "_" + filePrefix + ".xml"), choiceOptions, false);
            }else
            {
                var fileName = "dialogue";
                WriteToXmlFile<List<dialogue>>(Path.Combine(filePath, fileName + "_" + filePrefix + ".xml"), dialoguePrefs, false);
            }
            Debug.Log("File created in : " + filePath);
        }
        catch(System.Exception e)
        {
            Debug.Log("Oops, it seems that something went wrong. Error : " + e);
        }
    }

    // Load XML file
    public void load(bool importMain)
    {
        string filePrefix = GetComponent<ChoiceEngineCore>().xmlFilePrefix;
        string filePath = GetComponent<ChoiceEngineCore>().xmlExportAndImportPath;

        // Load
        try
        {
            ChoiceEngineCore engine = GetComponent<ChoiceEngineCore>();
            if(!importMain)
            {
                var fileName = "choices";
                // A missing or malformed file throws inside ReadFromXmlFile before the assignment,
                // so the current list stays and the error is only logged.
                engine.choice_options = ReadFromXmlFile<List<choice>>(Path.Combine(filePath, fileName + "_" + filePrefix + ".xml"));
            }
            else
            {
                var fileName = "dialogue";
                engine.dialogue_prefs = ReadFromXmlFile<List<dialogue>>(Path.Combine(filePath, fileName + "_" + filePrefix + ".xml"));
            }
            Debug.Log("File loaded from : " + filePath);
        }
        catch(System.Exception e)
        {
            Debug.Log("Oops, it seems that something went wrong. Error : " + e);
        }
    }

    /// <summary>
    /// With append false the file is created or truncated; the finally closes the writer even if
    /// serialization throws.
    /// </summary>
    public static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
    {
        TextWriter writer = null;
        try
        {
            var serializer = new XmlSerializer(typeof(T));
            writer = new StreamWriter(filePath, append);
            serializer.Serialize(writer, objectToWrite);
        }
        finally
        {
            if (writer != null)
                writer.Close();
        }
    }
 
    public static T ReadFromXmlFile<T>(string filePath) where T : new()
    {
        TextReader reader = null;
        try
        {
            var serializer = new XmlSerializer(typeof(T));
            reader = new StreamReader(filePath);
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are refused and no resolver is set, so the reader won't process DTD
            // declarations or fetch external resources.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader xmlReader = XmlReader.Create(reader, settings))
            {
                return (T)serializer.Deserialize(xmlReader);
            }
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }
    }
}
