using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the example's scenes in a persistent folder of its own: the main menu is loaded
/// and every input goes through the stand-in's host calls.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly List<string> log = new List<string>();
    public readonly string dataPath;

    public Game(Action beforeStart = null)
    {
        dataPath = Directory.CreateTempSubdirectory("vn-test").FullName;
        Restart(beforeStart);
    }

    /// <summary>Quits and starts again: only the files in the persistent folder are kept.</summary>
    public void Restart(Action beforeStart = null)
    {
        Host.Reset();
        Host.persistentDataPath = dataPath;
        Host.Log = log.Add;
        Scenes.Register();
        beforeStart?.Invoke();
        Host.LoadScene(Scenes.MainMenu);
        Host.Run(2f);
    }

    public static ChoiceEngineCore Engine { get { return ChoiceEngineCore.core; } }
    public static CE_Database Db { get { return CE_Database.core; } }
    public static int Node { get { return Engine.nodes[Engine.nodes.Count - 1]; } }
    public static string Scene { get { return SceneManager.GetActiveScene().name; } }
    public static PersistentVariablesStorage Modes { get { return GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance; } }

    public static GameObject Find(string name) { return Program.Find(name); }
    public static T Get<T>(string name) { return Find(name).GetComponent<T>(); }
    public static string TextOf(string name) { return Get<Text>(name).text; }
    /// <summary>A save slot's file name, from its "NAME : DATE" label.</summary>
    public static string TextOfSlot(GameObject slot) { return slot.transform.GetChild(0).GetChild(0).GetComponent<Text>().text.Split(" : ")[0]; }
    public static void Click(string name) { Assert.True(Host.Click(Find(name)), "could not click " + name); }
    public static void Click(GameObject go) { Assert.True(Host.Click(go), "could not click " + go.name); }
    public static void Key(string key) { Host.PressKey(key); Host.Step(); }

    /// <summary>Clicks New game on the menu, optionally at a saved start node, and waits for the story.</summary>
    public void NewGame(int startNode = -1)
    {
        if (startNode >= 0) PlayerPrefs.SetInt(Scenes.Story.ToString(), startNode);
        Click("NewGame");
        Host.Run(4f);
        Assert.NotEqual("main_menu", Scene);
    }

    /// <summary>Goes to a node as the story would and waits until its text is typed.</summary>
    public static void Goto(int node)
    {
        Engine.genAdd(node, false);
        Host.Run(2f);
    }

    /// <summary>The spawned option whose label is text.</summary>
    public static GameObject Option(string text)
    {
        return Host.Objects.First(o => o.GetComponent<CE_Choices>() != null && o.transform.GetChild(0).GetComponent<Text>().text == text);
    }

    public static GameObject[] Children(string name)
    {
        return Find(name).transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
    }

    public string File(string name) { return Path.Combine(dataPath, name); }

    public void Dispose()
    {
        Host.Reset();
        Directory.Delete(dataPath, true);
    }
}
