/*
 * Runs the main-menu scenarios from start to finish. Each test builds one or more Game instances,
 * and each one starts a fresh host loop on the main menu scene in its own temporary persistent
 * folder. The tests drive buttons, sliders, dropdowns and keys through the host, then check scene
 * names, UI state, the database singleton and files in that folder. Restart keeps only the
 * folder's files, so the tests that restart check what survives through data.gdat and saved
 * preferences. Disposing each Game resets the host and deletes the folder, and the assembly turns
 * off parallel runs, so the static singletons don't carry over between tests.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs that start on the main menu: 1, 2, 12, 13, 14, 18, 28.</summary>
public class MenuTests
{
    [Fact]
    public void MainMenuOpensWithSettingsFilledFadeAndMusicAndNoAutoMode()
    {
        // The auto mode is switched on before the menu loads, so the false anyAutoModeEnabled at
        // the end proves that opening the menu turns auto modes off.
        using (Game game = new Game(() => Game.Modes.nodeAutoplayEnabled = true))
        {
            Assert.Equal(new[] { "English", "Français" }, Game.Get<Dropdown>("Language").options.Select(o => o.text));
            Assert.Equal(1f, Game.Get<Slider>("Volume").value);
            Assert.Equal("l", Game.Get<InputField>("LogKey").text);
            Assert.NotNull(Game.Db.currentResolution);
            Assert.Equal(0f, Game.Get<Image>("Fade").color.a);
            Assert.Equal(Game.Db.soundVolume, Game.Get<AudioSource>("Menu").volume);
            Assert.False(Game.Modes.anyAutoModeEnabled);
        }
    }

    [Fact]
    public void NewGameFadesOutSavesGlobalDataAndLoadsTheStory()
    {
        using (Game game = new Game())
        {
            // Deleting the file first means the later File.Exists can only pass if starting a new
            // game writes data.gdat again.
            File.Delete(game.File("data.gdat"));
            Game.Click("NewGame");
            // Half a second in, the scene is still the menu and the fade image has begun to show,
            // so the scene change waits for the fade.
            Host.Run(0.5f);
            Assert.Equal("main_menu", Game.Scene);
            Assert.True(Game.Get<Image>("Fade").color.a > 0f);
            // The menu's sound fade is run directly before the three-second wait that must end on
            // the story scene.
            Game.Get<CE_FadeSound>("Menu").sCoroutine();
            Host.Run(3f);
            Assert.Equal("story", Game.Scene);
            Assert.True(File.Exists(game.File("data.gdat")));
        }
    }

    [Fact]
    public void SettingsAreAppliedSavedAndShownAgainAfterARestart()
    {
        using (Game game = new Game())
        {
            Game.Get<Slider>("Volume").value = 0.5f;
            Game.Get<Slider>("AutoDelay").value = 4f;
            Game.Get<Slider>("SkipDelay").value = 0.3f;
            Game.Get<Dropdown>("SkipType").value = 1;
            Game.Get<InputField>("LogKey").text = "k";
            Game.Get<InputField>("HideKey").text = "j";
            Game.Get<Dropdown>("Language").value = 1;
            // Index 3 of FullScreenMode is Windowed, and Resolution index 1 is the stub's second
            // mode, 1920 x 1080, which the asserts after Apply check.
            Game.Get<Dropdown>("ScreenMode").value = 3;
            Game.Get<Dropdown>("Resolution").value = 1;
            Game.Click("SettingsButton");
            Host.Step();
            Game.Click("Apply");
            Assert.Equal(0.5f, Game.Db.soundVolume);
            Assert.Equal(0.5f, Game.Get<AudioSource>("Menu").volume);
            Assert.Equal(1, Game.Db.selectedLanguageId);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Equal(1920, Screen.currentResolution.width);

            // After the restart, every control is read back from saved data except LogKey; the log
            // key is checked instead on the story's CE_KeyBindings after NewGame.
            game.Restart();
            Assert.Equal(0.5f, Game.Get<Slider>("Volume").value);
            Assert.Equal(4f, Game.Get<Slider>("AutoDelay").value);
            Assert.Equal(0.3f, Game.Get<Slider>("SkipDelay").value);
            Assert.Equal(1, Game.Get<Dropdown>("SkipType").value);
            Assert.Equal("j", Game.Get<InputField>("HideKey").text);
            Assert.Equal(1, Game.Get<Dropdown>("Language").value);
            Assert.Equal(3, Game.Get<Dropdown>("ScreenMode").value);
            Assert.Equal(1, Game.Get<Dropdown>("Resolution").value);

            game.NewGame();
            Assert.Equal("k", Game.Get<CE_KeyBindings>("Core").logKey);
            Assert.Equal("j", Game.Get<CE_KeyBindings>("Core").hideText);
        }
    }

    [Fact]
    public void EachSettingsScreenKeepsItsOwnSkipSliderRule()
    {
        using (Game game = new Game())
        {
            // A skip delay of 5 shows as 1 on the menu slider, because the slider clamps into its
            // range and the menu does not widen it.
            Game.Db.skipDelay = 5f;
            Game.Get<CE_MainMenu>("Menu").InitializeSettings();
            Assert.Equal(1f, Game.Get<Slider>("SkipDelay").value);

            game.NewGame();
            // The story screen stretches its slider instead: a delay of 7 raises maxValue to 7 and
            // the value stays 7.
            Game.Db.skipDelay = 7f;
            Game.Engine.InitializeSettings();
            Slider storySlider = Game.Engine.skipSlider;
            Assert.Equal(7f, storySlider.maxValue);
            Assert.Equal(7f, storySlider.value);
            // A delay of 0.01 lowers minValue to 0.01 in the same way, so the story slider can
            // hold values below its usual range.
            Game.Db.skipDelay = 0.01f;
            Game.Engine.InitializeSettings();
            Assert.Equal(0.01f, storySlider.minValue);
        }
    }

    [Fact]
    public void GlobalDataKeepsCgUnlocksSettingsAndTraversedNodesAcrossARestart()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // Reaching node 4 must unlock cg 1 and record node 4 under level 1, which is checked
            // after the restart.
            Game.Goto(4);
            Game.Db.autoDelay = 7f;
            // The save is called directly because Restart keeps only what is already in the
            // folder's files.
            CE_GlobalDataLoader.core.globalSave();
            game.Restart();
            Assert.True(Game.Db.cg_list[1].unlocked);
            Assert.Equal(7f, Game.Db.autoDelay);
            Assert.Contains(Game.Db.traversedNodes, n => n.levelIndex == 1 && n.nodeId == 4);
        }
    }

    [Fact]
    public void GlobalDataMergesCgUnlocksWithTheFileAndIgnoresABadFile()
    {
        using (Game game = new Game())
        {
            // The first save holds cg 0 unlocked, and the second holds only cg 1 in memory; both
            // being unlocked after the restart shows that saving merges unlocks with the file
            // instead of overwriting it.
            Game.Db.cg_list[0].unlocked = true;
            CE_GlobalDataLoader.core.globalSave();
            Game.Db.cg_list[0].unlocked = false;
            Game.Db.cg_list[1].unlocked = true;
            CE_GlobalDataLoader.core.globalSave();
            game.Restart();
            Assert.True(Game.Db.cg_list[0].unlocked && Game.Db.cg_list[1].unlocked);

            // An unreadable file gives the defaults (cg 0 locked, autoDelay 2) and a logged
            // message instead of a crash.
            File.WriteAllText(game.File("data.gdat"), "not a save");
            game.Restart();
            Assert.False(Game.Db.cg_list[0].unlocked);
            Assert.Equal(2f, Game.Db.autoDelay);
            Assert.Contains(game.log, l => l.Contains("can't deserialize settings file"));

            File.Delete(game.File("data.gdat"));
            // With a third cg saved, the file holds one more cg than the two-entry list after the
            // restart, and the settings must still load.
            Game.Db.cg_list.Add(new cg { id = 2 });
            Game.Db.autoDelay = 7f;
            CE_GlobalDataLoader.core.globalSave();
            game.Restart();
            Assert.Equal(7f, Game.Db.autoDelay);
        }
    }

    [Fact]
    public void GalleryShowsUnlockedCgsAndLocksTheOthersAndEscapeClosesTheExpandedView()
    {
        using (Game game = new Game())
        {
            // Only cg 1 is unlocked, so the first button must show the locked sprite and the
            // second its own.
            Game.Db.cg_list[1].unlocked = true;
            Game.Click("Gallery");
            Host.Step();
            GameObject[] buttons = Game.Children("CGs");
            Assert.Equal(new[] { "locked", "cg_beach" }, buttons.Select(b => b.GetComponent<Image>().sprite.name));
            // A locked cg still opens the expanded view, and it shows the locked sprite.
            Game.Click(buttons[0]);
            Assert.Equal("locked", Game.Get<Image>("ExpandedCG").sprite.name);
            Game.Click(buttons[1]);
            Assert.Equal("cg_beach", Game.Get<Image>("ExpandedCG").sprite.name);
            Assert.True(Game.Find("ExpandedCG").activeSelf);
            // Game.Key runs one frame, so the escape press is handled before the check.
            Game.Key("escape");
            Assert.False(Game.Find("ExpandedCG").activeSelf);
        }
    }

    [Fact]
    public void MenuHelpersToggleExitAndQuit()
    {
        using (Game game = new Game())
        {
            Game.Click("Exit");
            Assert.True(Game.Find("ExitWindow").activeSelf);
            Game.Click("Stay");
            Assert.False(Game.Find("ExitWindow").activeSelf);
            Game.Click("Exit");
            Game.Click("Quit");
            Assert.True(Host.quitRequested);
        }
        // A second Game is needed to reach the story scene's escape menu, which has its own exit
        // and quit buttons.
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Click("MenuButton");
            Assert.True(Game.Find("EscMenu").activeSelf);
            Game.Click("ExitButton");
            Game.Click("Quit");
            Assert.True(Host.quitRequested);
            // The flag is cleared here so the game goes on to test the return to the main menu.
            Host.quitRequested = false;
            // Deleting data.gdat before going back shows that returning to the main menu writes
            // the global data again.
            File.Delete(game.File("data.gdat"));
            Game.Click("MainMenu");
            Host.Run(4f);
            Assert.Equal("main_menu", Game.Scene);
            Assert.True(File.Exists(game.File("data.gdat")));
        }
    }
}
