/*
 * Exercises saving and loading end to end: named and quick saves with their thumbnails, the slot
 * lists and confirmation prompts inside the story, restoring state from a save, and listing,
 * deleting and loading saves from the main menu. Saves are files reached through game.File, and
 * named saves get a numeric suffix such as chapter_0. The tests mix UI clicks with direct calls on
 * CE_SaveLoad and CE_MainMenuLoadGame, and let frames or seconds run wherever a result shows up
 * only later, such as thumbnails and scene loads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>Jobs 10, 11 and 12: saving, loading in the story and loading from the main menu.</summary>
public class SaveTests
{
    /// <summary>
    /// Reads a PNG into a texture and returns its width and height; LoadImage replaces the 2x2
    /// starting size with the image's own, and the assert fails if the bytes are not a valid image.
    /// </summary>
    static int[] PngSize(string path)
    {
        Texture2D texture = new Texture2D(2, 2);
        Assert.True(texture.LoadImage(File.ReadAllBytes(path)));
        return new[] { texture.width, texture.height };
    }

    [Fact]
    public void SavesGetTheNextFreeNameAThumbnailAnIconAndCanBeOverwritten()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(2);
            Game.Click("MenuButton");
            Game.Click("Save");
            // A new save named chapter is written as chapter_0.dat, the first free index for that
            // name, and the save icon shows at once.
            Game.Click("NewSave");
            Game.Get<InputField>("SaveName").text = "chapter";
            Game.Click("SaveOk");
            Assert.True(File.Exists(game.File("chapter_0.dat")));
            Assert.True(Game.Find("SaveIcon").activeSelf);
            // The thumbnail is read only after a frame has run; it is 256 by 144 pixels.
            Host.Step();
            Assert.Equal(new[] { 256, 144 }, PngSize(game.File("chapter_0.png")));
            Assert.StartsWith("chapter_0 : ", Game.TextOf("SlotText"));

            // The quick save uses the fixed name playerData, and six seconds later the save icon
            // has gone again.
            Game.Click("QuickSave");
            Host.Step();
            Assert.True(File.Exists(game.File("playerData.dat")) && File.Exists(game.File("playerData.png")));
            Host.Run(6f);
            Assert.False(Game.Find("SaveIcon").activeSelf);

            // Saving again at node 3 lists only chapter_0 as a slot, not the quick save; choosing
            // it asks to overwrite, and Yes rewrites chapter_0.dat in place instead of creating
            // chapter_1.
            Game.Goto(3);
            byte[] before = File.ReadAllBytes(game.File("chapter_0.dat"));
            Game.Click("Save");
            Host.Step();
            GameObject slot = Assert.Single(Game.Children("SaveSlots"));
            Game.Click(slot);
            Assert.Equal("Overwrite save file \"chapter_0\" ?", Game.TextOf("ConfirmText"));
            Game.Click("Yes");
            Assert.NotEqual(before, File.ReadAllBytes(game.File("chapter_0.dat")));
            Assert.False(File.Exists(game.File("chapter_1.dat")));

            CE_SaveLoad saveLoad = Game.Get<CE_SaveLoad>("Core");
            // An empty name falls back to save, and the second call takes the next index, save_1.
            saveLoad.newSave("");
            saveLoad.newSave("");
            Assert.True(File.Exists(game.File("save_0.dat")) && File.Exists(game.File("save_1.dat")));
        }
    }

    [Fact]
    public void LoadingInTheStoryRestoresTheStateAndDeletingRemovesTheSave()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(2);
            Game.Goto(3);
            CE_SaveLoad saveLoad = Game.Get<CE_SaveLoad>("Core");
            // Variable 1 is set before the named save at node 3; the quick save is then made at
            // node 6, after passing the video node 5.
            Game.Db.custom_variables[1].value = 9;
            saveLoad.newSave("slot");
            Game.Goto(5);
            Game.Goto(6);
            saveLoad.quickSave();
            Game.Goto(4);
            // Load with no argument reads the quick save: after a second the video from node 5 is
            // shown and playing again, and node 3's spawnPointsToKeep reads 0 and 1.
            saveLoad.Load();
            Host.Run(1f);
            Assert.True(Game.Get<RawImage>("Video").enabled && Game.Get<VideoPlayer>("Video").isPlaying);
            dialogue choice = Game.Engine.dialogue_prefs.Find(d => d.node == 3);
            Assert.Equal(new[] { 0, 1 }, choice.spawnPointsToKeep);

            // spawnPointsToKeep is altered before loading slot_0 from the Load menu, whose prompt
            // names the save without its extension.
            choice.spawnPointsToKeep = new List<int> { 1 };
            Game.Click("MenuButton");
            Game.Click("Load");
            Game.Click(Assert.Single(Game.Children("LoadSlots")));
            Assert.Equal("Load file \"slot_0\" ?", Game.TextOf("ConfirmText"));
            Game.Click("Yes");
            Host.Run(2f);
            // After loading the save made at node 3 the history is 0, 2, 3 and node 3's text is
            // shown, the right sprite is bob and enabled, and the video and portrait left on by
            // the quick save are switched off.
            Assert.Equal(new[] { 20, 23 }, choice.characterSprites);
            Assert.Equal(new[] { 0, 2, 3 }, Game.Engine.nodes);
            Assert.Equal(new[] { 3, 0 }, Game.Db.characters.Take(2).Select(c => c.current_affection));
            Assert.Equal(new[] { true, false }, Game.Db.items_list.Select(i => i.obtained));
            Assert.Equal(new[] { 2, 0 }, Game.Db.custom_variables.Select(v => v.value));
            Assert.Equal("bg_street", Game.Get<Image>("Background").sprite.name);
            Assert.Equal("story_theme", Game.Find("Core").GetComponents<AudioSource>()[0].clip.name);
            Assert.Contains(Game.Db.globalSoundEffects, e => e.id == 100 && e.audioSource.isPlaying);
            Assert.Equal("bob", Game.Get<Image>("SpriteRight").sprite.name);
            Assert.True(Game.Get<Image>("SpriteRight").enabled);
            Assert.False(Game.Find("Portrait").activeSelf);
            Assert.False(Game.Get<RawImage>("Video").enabled);
            Assert.Equal("Where shall we go?", Game.TextOf("Text"));

            Game.Click("Load");
            // Child 1 of a slot is its delete control; confirming removes both the .dat and the
            // .png, and the list becomes empty.
            Game.Click(Game.Children("LoadSlots")[0].transform.GetChild(1).gameObject);
            Assert.Equal("Delete file \"slot_0\" ?", Game.TextOf("ConfirmText"));
            Game.Click("Yes");
            Host.Step();
            Assert.False(File.Exists(game.File("slot_0.dat")) || File.Exists(game.File("slot_0.png")));
            Assert.Empty(Game.Children("LoadSlots"));
        }
    }

    [Fact]
    public void ASaveOfAnotherSceneLoadsThatSceneAndFinishesThere()
    {
        // The setup registers a copy of the story as scene 3, named story_copy.
        using (Game game = new Game(() => Host.RegisterScene(3, "story_copy", Scenes.BuildStory)))
        {
            // The preference keyed by the scene id holds the start node, so a new game from a menu
            // pointed at scene 3 starts at node 5.
            PlayerPrefs.SetInt("3", 5);
            Game.Get<CE_MainMenu>("Menu").scene_id = 3;
            game.NewGame();
            Game.Get<CE_SaveLoad>("Core").newSave("copy");
            Game.Click("MenuButton");
            Game.Click("MainMenu");
            Host.Run(3f);
            // After returning to the main menu a new game is started again, and loading copy_0.dat
            // then switches to story_copy, where the history is only node 5 and the loadPath
            // preference is gone.
            game.NewGame();
            Game.Get<CE_SaveLoad>("Core").LoadingCore("copy_0.dat");
            Host.Run(1f);
            Assert.Equal("story_copy", Game.Scene);
            Assert.Equal(new[] { 5 }, Game.Engine.nodes);
            Assert.False(PlayerPrefs.HasKey("loadPath"));
        }
    }

    [Fact]
    public void ASaveHoldingOtherTypesIsRefused()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // A BinaryFormatter file holding a list of strings in place of save data; the in-story
            // loader and, after Restart, the main-menu loader both throw SerializationException
            // for it.
            using (FileStream file = File.Create(game.File("foreign.dat")))
                new BinaryFormatter().Serialize(file, new List<string> { "not", "a", "save" });
            Assert.Throws<SerializationException>(() => Game.Get<CE_SaveLoad>("Core").LoadingCore("foreign.dat"));
            game.Restart();
            Assert.Throws<SerializationException>(() => Game.Get<CE_MainMenuLoadGame>("Menu").Load("foreign.dat"));
        }
    }

    [Fact]
    public void TheMainMenuListsSavesDeletesThemAndLoadsOneIntoItsScene()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // The name Sam is entered at node 1 so the restored backlog can be checked for it;
            // keep is saved at node 12 together with a quick save, and old at node 3.
            Game.Goto(1);
            Game.Get<InputField>("NameInput").text = "Sam";
            Game.Click("NameOk");
            Game.Click("NameYes");
            Game.Goto(2);
            Game.Goto(12);
            CE_SaveLoad saveLoad = Game.Get<CE_SaveLoad>("Core");
            saveLoad.newSave("keep");
            saveLoad.quickSave();
            Game.Goto(3);
            saveLoad.newSave("old");
            Host.Step();

            game.Restart();
            Game.Click("LoadGame");
            // The main menu lists the two named saves but not the quick save; the order is not
            // relied on, so names are sorted before comparing.
            Assert.Equal(new[] { "keep_0", "old_0" }, Game.Children("Saves").Select(s => Game.TextOfSlot(s)).OrderBy(n => n));
            GameObject old = Game.Children("Saves").First(s => Game.TextOfSlot(s) == "old_0");
            Game.Click(old.transform.GetChild(1).gameObject);
            // Unlike the in-story prompts, the main-menu prompts name the file with its .dat
            // extension.
            Assert.Equal("Delete file \"old_0.dat\" ?", Game.TextOf("ConfirmText"));
            Game.Click("Yes");
            Host.Step();
            Assert.False(File.Exists(game.File("old_0.dat")));

            Game.Click(Assert.Single(Game.Children("Saves")));
            Assert.Equal("Load file \"keep_0.dat\" ?", Game.TextOf("ConfirmText"));
            // Loading keep_0 opens the story scene with history 0, 1, 2, 12, item 0 obtained and
            // status Acquaintance; backlog entry 2 shows the entered name in place of the
            // placeholder, and the loadPath preference is removed afterwards.
            Game.Click("Yes");
            Host.Run(4f);
            Assert.Equal("story", Game.Scene);
            Assert.Equal(new[] { 0, 1, 2, 12 }, Game.Engine.nodes);
            Assert.True(Game.Db.items_list[0].obtained);
            Assert.Equal("Acquaintance", Game.Db.characters[0].status);
            Game.Key("l");
            Assert.Equal("Alice : Nice to meet you, Sam. Take this key.", Game.Children("LogEntries")[2].GetComponent<Text>().text);
            Assert.False(PlayerPrefs.HasKey("loadPath"));
        }
    }
}
