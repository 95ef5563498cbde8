/*
 * Plays the example story through its scene UI and checks what each feature does: where the story
 * starts, what a node shows and changes, how clicks, choices, autoplay, skip, the name form,
 * backlog, key bindings and inventory behave, the timers, the dynamic image, the credits, the
 * graph and tree views, export and import, invoking functions by name and the object kept between
 * scenes. Each test starts a new game, moves with Game.Goto, genAdd, clicks or keys, and reads
 * results from Game.Engine, Game.Db, Game.Modes and named scene objects. Host.Step and Host.Run
 * let frames or seconds pass wherever a result appears only later.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>Jobs in the story scene: 3 to 9, 15 to 17, 19 to 27 and 29.</summary>
public class StoryTests
{
    [Fact]
    public void StoryStartsAtTheSavedStartNodeOnceAndRecordsIt()
    {
        using (Game game = new Game())
        {
            // Starting at node 6 leaves the history at just 6 and the preference key 1 absent
            // afterwards, so the start node is used once; the node is also recorded as traversed
            // for level 1.
            game.NewGame(startNode: 6);
            Host.Run(2f);
            Assert.Equal(new[] { 6 }, Game.Engine.nodes);
            Assert.False(PlayerPrefs.HasKey("1"));
            Assert.Contains(Game.Db.traversedNodes, n => n.levelIndex == 1 && n.nodeId == 6);
            // After two seconds the fade image is fully transparent and the log key has its
            // default, l.
            Assert.Equal(0f, Game.Get<Image>("Fade").color.a);
            Assert.Equal("l", Game.Get<CE_KeyBindings>("Core").logKey);
            Assert.Equal("It does not work. Maybe later.", Game.TextOf("Text"));
        }
    }

    [Fact]
    public void ANodeShowsItsTextCharactersBackgroundSoundsAndEffects()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // Node 0 at the start: street background with no fade in progress, alice on the left
            // at 96 units wide, the right slot hidden, story_theme playing and rain on the sound
            // effect source.
            Assert.Equal("bg_street", Game.Get<Image>("Background").sprite.name);
            Assert.False(Game.Find("BackgroundFade").activeSelf);
            Assert.Equal("alice", Game.Get<Image>("SpriteLeft").sprite.name);
            Assert.Equal(96f, Game.Get<RectTransform>("SpriteLeft").sizeDelta.x);
            Assert.False(Game.Find("SpriteRight").activeSelf);
            AudioSource music = Game.Find("Core").GetComponents<AudioSource>()[0];
            Assert.True(music.isPlaying && music.clip.name == "story_theme");
            Assert.Equal("rain", Game.Get<AudioSource>("SoundEffects").clip.name);
            Game.Goto(0);

            // After 0.1 seconds node 1's text is only partly typed and the typing sound is on
            // Core's third audio source; a second later it is complete, with Alice's name and
            // portrait and the name form open.
            Game.Engine.genAdd(1, false);
            Host.Run(0.1f);
            Assert.StartsWith("He", Game.TextOf("Text"));
            Assert.NotEqual("Hello! What is your name?", Game.TextOf("Text"));
            Assert.Equal("typing", Game.Find("Core").GetComponents<AudioSource>()[2].clip.name);
            Host.Run(1f);
            Assert.Equal("Hello! What is your name?", Game.TextOf("Text"));
            Assert.Equal("Alice", Game.TextOf("Name"));
            Assert.Equal("alice_portrait", Game.Get<Image>("Portrait").sprite.name);
            Assert.True(Game.Find("NameForm").activeSelf);

            // Node 2 gives item 0 with a notification, leaves Alice at 3 affection with status
            // Acquaintance, sets variable 0 to 2 and switches her sprite to one of two alternates.
            Game.Goto(2);
            Assert.True(Game.Db.items_list[0].obtained);
            Assert.Equal("You have received: <b>Old key</b> !", Game.TextOf("NotificationText"));
            Assert.Equal(3, Game.Db.characters[0].current_affection);
            Assert.Equal("Acquaintance", Game.Db.characters[0].status);
            Assert.Equal(2, Game.Db.custom_variables[0].value);
            Assert.Contains(Game.Get<Image>("SpriteLeft").sprite.name, new[] { "alice_blink", "alice_smile" });

            // Node 3 shows its three options in order, and text clicks are not allowed while they
            // are shown.
            Game.Goto(3);
            Assert.True(Game.Find("OptionsPanel").activeSelf);
            Assert.Equal(new[] { "To the beach", "Go home", "Open the old door" }, Game.Children("OptionsPanel").Select(spot => spot.transform.GetChild(0).GetChild(0).GetComponent<Text>().text));
            Assert.False(Game.Get<CE_Dialogue>("Text").allowed);

            // Node 4: beach background, spot 0 emptied, one object at scale 2, the statue as a
            // child image of the right slot whose own image is off, CG 1 unlocked, portrait
            // hidden, sound effect 100 and the rain removed, new music, and text clicks allowed
            // again.
            Game.Goto(4);
            Assert.Equal("bg_beach", Game.Get<Image>("Background").sprite.name);
            Assert.Empty(Game.Children("Spot0"));
            GameObject shell = Assert.Single(Game.Children("ObjectHolder"));
            Assert.Equal(2f, shell.transform.localScale.x);
            Assert.Equal("statue", Assert.Single(Game.Children("SpriteRight")).GetComponent<Image>().sprite.name);
            Assert.False(Game.Get<Image>("SpriteRight").enabled);
            Assert.True(Game.Db.cg_list[1].unlocked);
            Assert.False(Game.Find("Portrait").activeSelf);
            Assert.DoesNotContain(Game.Db.globalSoundEffects, e => e.id == 100);
            Assert.DoesNotContain(Game.Find("SoundEffects").GetComponents<AudioSource>(), a => a.clip != null && a.clip.name == "rain");
            Assert.Equal("sea_theme", music.clip.name);
            Assert.True(Game.Get<CE_Dialogue>("Text").allowed);

            // Node 5 plays the video on the raw image and speaks as Bob.
            Game.Goto(5);
            Assert.True(Game.Get<RawImage>("Video").enabled);
            Assert.True(Game.Get<VideoPlayer>("Video").isPlaying);
            Assert.Equal("bob_portrait", Game.Get<Image>("Portrait").sprite.name);
            Assert.Equal("Bob", Game.TextOf("Name"));

            // From node 3, node 7's custom function runs only after time has passed, and its text
            // is appended to node 3's question.
            Game.Goto(3);
            Game.Engine.genAdd(7, false);
            Assert.DoesNotContain("I got invoked!", game.log);
            Host.Run(2f);
            Assert.Contains("I got invoked!", game.log);
            Assert.Equal("Where shall we go? The door creaks open onto a dark, dusty hall.", Game.TextOf("Text"));
            // With print_text off, node 6's text appears at once without typing.
            Game.Engine.print_text = false;
            Game.Engine.genAdd(6, false);
            Assert.Equal("It does not work. Maybe later.", Game.TextOf("Text"));
        }
    }

    [Fact]
    public void ClickingTheTextCompletesItAdvancesRedirectsAndLoadsTheNextScene()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // The first click completes node 12's typing without leaving it; the second moves on
            // to node 3.
            Game.Engine.genAdd(12, false);
            Host.Step();
            Game.Click("Text");
            Assert.Equal("Alice hums a quiet tune.", Game.TextOf("Text"));
            Assert.Equal(12, Game.Node);
            Game.Click("Text");
            Assert.Equal(3, Game.Node);
            // At the choice node 3 a click on the text does nothing.
            Host.Run(1f);
            Game.Click("Text");
            Assert.Equal(3, Game.Node);

            Game.Engine.genAdd(7, false);
            Host.Step();
            // For node 7 the first click completes the joined text and the next goes on to 8.
            Game.Click("Text");
            Assert.Equal("Where shall we go? The door creaks open onto a dark, dusty hall.", Game.TextOf("Text"));
            Game.Click("Text");
            Assert.Equal(8, Game.Node);

            // While the menu is open a click on the text is ignored; the menu is closed again
            // before going on.
            Game.Goto(6);
            Game.Click("MenuButton");
            Host.Step();
            Game.Click("Text");
            Assert.Equal(6, Game.Node);
            Game.Click("MenuButton");
            Host.Step();

            // A click at node 4 leads to node 6.
            Game.Goto(4);
            Game.Click("Text");
            Assert.Equal(6, Game.Node);

            // Clicking at node 11 leaves preference 2 reading 0, and four seconds later the
            // credits scene is loaded.
            Game.Goto(11);
            Game.Click("Text");
            Assert.Equal(0, PlayerPrefs.GetInt("2"));
            Host.Run(4f);
            Assert.Equal("credits", Game.Scene);
        }
    }

    [Fact]
    public void AChoiceRunsItsSoundFunctionsAndChecksAndIsPushedOnce()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(3);
            // Go home leads to 6, and To the beach leads to 4 while playing the click sound on the
            // Options source.
            Game.Click(Game.Option("Go home"));
            Assert.Equal(6, Game.Node);

            Game.Goto(3);
            Game.Click(Game.Option("To the beach"));
            Assert.Equal(4, Game.Node);
            Assert.True(Game.Get<AudioSource>("Options").isPlaying);
            Assert.Equal("click", Game.Get<AudioSource>("Options").clip.name);

            // When the option points back at node 3 itself, clicking it adds no second entry to
            // the history.
            Game.Engine.choice_options[0].next_node = 3;
            Game.Goto(3);
            int count = Game.Engine.nodes.Count;
            Game.Click(Game.Option("To the beach"));
            Assert.Equal(count, Game.Engine.nodes.Count);

            // Hide at node 8 leads to either 9 or 10, and its custom function has logged after a
            // frame.
            Game.Goto(8);
            Game.Click(Game.Option("Hide"));
            Assert.Contains(Game.Node, new[] { 9, 10 });
            Host.Step();
            Assert.Contains("I got invoked!", game.log);
        }
    }

    [Fact]
    public void AutoplayWaitsForTheDelayIsRefusedOnChoicesAndIsKeptAcrossScenes()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // Autoplay is refused at a choice node.
            Game.Goto(3);
            Game.Click("Auto");
            Assert.False(Game.Modes.nodeAutoplayEnabled);

            // At node 10 it starts, shows the click catcher and moves to 11 at once.
            Game.Goto(10);
            Game.Click("Auto");
            Assert.True(Game.Modes.nodeAutoplayEnabled);
            Assert.True(Game.Find("ClickCatcher").activeSelf);
            Assert.Equal(11, Game.Node);
            // From a fresh node 10 it waits: still 10 after 1.5 seconds, 11 after 3.5, so the
            // delay lies between them; it then carries on into the credits and stays enabled in
            // the new scene.
            Game.Engine.genAdd(10, false);
            Host.Run(1.5f);
            Assert.Equal(10, Game.Node);
            Host.Run(2f);
            Assert.Equal(11, Game.Node);
            Host.Run(4f);
            Assert.Equal("credits", Game.Scene);
            Assert.True(Game.Modes.nodeAutoplayEnabled);
        }
    }

    [Fact]
    public void SkipMovesEverySkipDelayStopsAtChoicesAndStartsNoSoundEffects()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(2);
            // With a 5 second delay, the first move to 12 happens at once on clicking Skip;
            // clicking the catcher ends every auto mode and hides it, and six seconds are run out
            // before the next part.
            Game.Db.skipDelay = 5f;
            Game.Click("Skip");
            Assert.Equal(12, Game.Node);
            Game.Click("ClickCatcher");
            Assert.False(Game.Modes.anyAutoModeEnabled);
            Assert.False(Game.Find("ClickCatcher").activeSelf);
            Host.Run(6f);

            Game.Goto(2);
            // With 0.2 seconds per move the skip goes 2, 12, 3, stops at the choice and starts no
            // global sound effects.
            Game.Db.skipDelay = 0.2f;
            Game.Db.globalSoundEffects.Clear();
            Game.Click("Skip");
            Host.Run(1f);
            Assert.Equal(new[] { 2, 12, 3 }, Game.Engine.nodes.Skip(Game.Engine.nodes.Count - 3));
            Assert.False(Game.Modes.nodeSkipEnabled);
            Assert.Empty(Game.Db.globalSoundEffects);

            Game.Goto(0);
            Game.Goto(2);
            Game.Db.skipDelay = 5f;
            Game.Click("Skip");
            Game.Engine.genAdd(4, false);
            Assert.DoesNotContain(Game.Db.globalSoundEffects, e => e.id == 100);
            // During a skip, adding node 10 and waiting 5.1 seconds, just past the 5 second delay,
            // moves on to 11.
            Game.Engine.genAdd(10, false);
            Host.Run(5.1f);
            Assert.Equal(new[] { 10, 11 }, Game.Engine.nodes.Skip(Game.Engine.nodes.Count - 2));
        }
    }

    [Fact]
    public void ThePlayerNameIsStoredConfirmedAndPutIntoTheTexts()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // While the name form at node 1 is open, the key bindings and the text's collider are
            // off.
            Game.Goto(1);
            Assert.False(Game.Get<CE_KeyBindings>("Core").enabled);
            Assert.False(Game.Get<Collider2D>("Text").enabled);
            Game.Get<InputField>("NameInput").text = "Sam";
            // OK stores the name under PlayerName and asks for confirmation; Yes closes the form
            // and turns the bindings back on.
            Game.Click("NameOk");
            Assert.Equal("Sam", PlayerPrefs.GetString("PlayerName"));
            Assert.Equal("Choose the name : Sam?", Game.TextOf("ConfirmName"));
            Game.Click("NameYes");
            Host.Step();
            Assert.False(Game.Find("NameForm").activeSelf);
            Assert.True(Game.Get<CE_KeyBindings>("Core").enabled);
            // The next node's text shows Sam for its placeholder, and at node 6 the speaker name
            // reads Sam.
            Game.Click("Text");
            Host.Run(2f);
            Assert.Equal("Nice to meet you, Sam. Take this key.", Game.TextOf("Text"));
            Game.Goto(6);
            Assert.Equal("Sam", Game.TextOf("Name"));
        }
    }

    [Fact]
    public void TheBacklogShowsOneReusedEntryPerLineWithTheSpeakersName()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(2);
            // Narration has no prefix, spoken lines start with the speaker's name, and with no
            // name entered the placeholder stays as written; toggling the log twice more yields
            // the same two entries, with none added.
            Game.Key("l");
            Assert.True(Game.Find("Log").activeSelf);
            string[] expected = { "Rain falls on the old street.", "Alice : Nice to meet you, [name]. Take this key." };
            Assert.Equal(expected, Game.Children("LogEntries").Select(e => e.GetComponent<Text>().text));
            Game.Key("l");
            Game.Key("l");
            Assert.Equal(expected, Game.Children("LogEntries").Select(e => e.GetComponent<Text>().text));
        }
    }

    [Fact]
    public void KeyBindingsToggleTheirPanelsAndEscapeClosesOpenPanelsFirst()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // h hides the text box and a second press restores it.
            Game.Key("h");
            Assert.False(Game.Find("TextBox").activeSelf);
            Game.Key("h");
            Assert.True(Game.Find("TextBox").activeSelf);
            Game.Key("i");
            Assert.True(Game.Find("Inventory").activeSelf);
            // Escape first closes an open panel without opening the escape menu; the next presses
            // open and close that menu.
            Game.Key("escape");
            Assert.False(Game.Find("Inventory").activeSelf);
            Assert.False(Game.Find("EscMenu").activeSelf);
            Game.Key("escape");
            Assert.True(Game.Find("EscMenu").activeSelf);
            Game.Key("escape");
            Assert.False(Game.Find("EscMenu").activeSelf);

            Game.Get<CE_KeyBindings>("Core").logKey = "1";
            Game.Key("1");
            Assert.False(Game.Find("Log").activeSelf);
            // At node 1, with the name form open, i does not open the inventory.
            Game.Goto(1);
            Game.Key("i");
            Assert.False(Game.Find("Inventory").activeSelf);
        }
    }

    [Fact]
    public void TheInventoryShowsItemsByCategoryAndDropsThemFromTheInspector()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(2);
            Game.Goto(5);
            Game.Key("i");
            // After nodes 2 and 5 two items are held; the Letters filter shows the letter, All
            // shows both again, and under Tools the key's button opens the inspector.
            Assert.Equal(2, Game.Children("Items").Length);
            Game.Click("Letters");
            Host.Step();
            Assert.Equal("Letter", Game.TextOf("ItemName"));
            Game.Click("All");
            Host.Step();
            Assert.Equal(2, Game.Children("Items").Length);
            Game.Click("Tools");
            Host.Step();
            Game.Click("ItemButton");
            Assert.Equal("Old key", Game.TextOf("ItemTitle"));
            Assert.Equal("It opens something.", Game.TextOf("ItemDescription"));
            Assert.Equal("item_key", Game.Get<Image>("ItemImage").sprite.name);
            // Drop clears obtained, empties the Tools list and closes the inspector.
            Game.Click("Drop");
            Host.Step();
            Assert.False(Game.Db.items_list[0].obtained);
            Assert.Empty(Game.Children("Items"));
            Assert.False(Game.Find("Inspector").activeSelf);
        }
    }

    [Fact]
    public void TheCharactersWindowHasACardPerDisplayedCharacter()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(2);
            Game.Click("MenuButton");
            Game.Click("Characters");
            Host.Step();
            GameObject[] cards = Game.Children("Cards");
            // Two cards are built; child 0 holds the avatar, children 1 to 4 the name, affection,
            // description and status, child 5 the icon sprite and child 6 one more text.
            Assert.Equal(2, cards.Length);
            Transform alice = cards[0].transform;
            Assert.Equal("alice_avatar", alice.GetChild(0).GetComponent<Image>().sprite.name);
            Assert.Equal(new[] { "Alice", "3", "A curious neighbour.", "Acquaintance" }, Enumerable.Range(1, 4).Select(i => alice.GetChild(i).GetComponent<Text>().text));
            Assert.Equal("icon_female", alice.GetChild(5).GetComponent<Image>().sprite.name);
            Assert.Equal("21", alice.GetChild(6).GetComponent<Text>().text);
            Assert.Equal("icon_male", cards[1].transform.GetChild(5).GetComponent<Image>().sprite.name);
        }
    }

    [Fact]
    public void TheCountDownRedirectsWhenItRunsOutUnlessTheNodeWasLeft()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(8);
            // Node 8 shows a countdown near 3 seconds; once it runs out the story moves to 10 and
            // the countdown is hidden.
            Assert.True(Game.Find("CountDown").activeSelf);
            Assert.InRange(float.Parse(Game.TextOf("Timer"), System.Globalization.CultureInfo.InvariantCulture), 2.5f, 3.5f);
            Host.Run(3.5f);
            Assert.Equal(10, Game.Node);
            Assert.False(Game.Find("CountDown").activeSelf);

            // Choosing Run before it ends means 10 never follows this visit to 8, even after six
            // seconds.
            Game.Goto(8);
            Game.Click(Game.Option("Run"));
            Host.Run(6f);
            Assert.DoesNotContain(10, Game.Engine.nodes.Skip(Game.Engine.nodes.LastIndexOf(8)));
        }
    }

    [Fact]
    public void TheNodeTimerMovesOnOnlyIfTheNodeIsStillShown()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // Node 9 moves on to 11 after 1.5 seconds, and does so again on a second visit.
            Game.Goto(9);
            Assert.Equal(9, Game.Node);
            Host.Run(1.5f);
            Assert.Equal(11, Game.Node);
            Game.Goto(9);
            Host.Run(1.5f);
            Assert.Equal(11, Game.Node);
        }
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Engine.genAdd(9, false);
            Host.Run(1f);
            // Leaving node 9 for 6 before its time is up keeps the story at 6.
            Game.Goto(6);
            Host.Run(2f);
            Assert.Equal(6, Game.Node);

            Game.Engine.genAdd(9, false);
            Host.Run(1f);
            Game.Engine.genAdd(6, false);
            Host.Run(0.5f);
            Game.Engine.genAdd(9, false);
            Host.Run(2f);
            Assert.Equal(9, Game.Node);
        }
    }

    [Fact]
    public void TheDynamicImagePlacesChangesAndRemovesPartsAndHidesOnOtherNodes()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            CE_DynamicImage companion = Game.Get<CE_DynamicImage>("Companion");
            // An extra part entry is put first in set 0; node 10 then shows a single cat_running
            // part at x 80.
            companion.sets[0].imageParts.Insert(0, new newPartInfo { originalPartId = 0, newPartImageId = 99 });
            Game.Goto(10);
            GameObject body = Assert.Single(Game.Children("Companion"));
            Assert.Equal("cat_running", body.GetComponent<Image>().sprite.name);
            Assert.Equal(80f, body.transform.localPosition.x);
            // Node 9 shows cat_sitting with a hat 40 units up, and going back to 10 removes the
            // hat again.
            Game.Goto(9);
            GameObject[] parts = Game.Children("Companion");
            Assert.Equal(new[] { "cat_sitting", "hat" }, parts.Select(p => p.GetComponent<Image>().sprite.name));
            Assert.Equal(40f, parts[1].transform.localPosition.y);
            Game.Goto(10);
            Assert.Single(Game.Children("Companion"));

            // With keepEnabledOnUnrelatedNodes off, node 6 hides every part and node 9 turns its
            // two parts back on.
            companion.keepEnabledOnUnrelatedNodes = false;
            Game.Goto(6);
            Assert.DoesNotContain(Game.Children("Companion"), p => p.activeSelf);
            Game.Goto(9);
            Assert.Equal(2, Game.Children("Companion").Count(p => p.activeSelf));
        }
    }

    [Fact]
    public void TheClosingCreditsFadeInRollFadeOutAndLoadTheMenu()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(11);
            // Three seconds after clicking at node 11 the credits scene is fading in.
            Game.Click("Text");
            Host.Run(3f);
            Assert.Equal("credits", Game.Scene);
            Assert.True(Game.Get<Image>("Fade").color.a < 1f);
            Transform credits = Game.Find("Credits").transform;
            // Steps frames until the roll reaches 1200 or 600 frames pass; the scene is still
            // credits then, half a second later music and fade are going out, and two more seconds
            // bring the main menu.
            for (int frame = 0; frame < 600 && credits.localPosition.y < 1200f; frame++) Host.Step();
            Assert.Equal("credits", Game.Scene);
            Host.Run(0.5f);
            Assert.True(Game.Get<AudioSource>("CreditsManager").volume < 1f);
            Assert.True(Game.Get<Image>("Fade").color.a > 0f);
            Host.Run(2f);
            Assert.Equal("main_menu", Game.Scene);
        }
    }

    [Fact]
    public void TheGraphHasABoxPerNodeAndChoiceWithLinesLoopsAndTheCurrentNodeInGreen()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Goto(3);
            // A choice from 9 back to 8 is added, closing a loop 8, 9, 8.
            Game.Engine.choice_options.Add(new choice { node = 9, next_node = 8, label = "Back" });
            Game.Click("MenuButton");
            Game.Click("GraphButton");
            // The current node's box is green and a normal node's red channel is 1; a box marks a
            // loop with node 11, choices get boxes named by label, links use the line sprite, and
            // the graph gets a positive height.
            GameObject[] content = Game.Children("GraphContent");
            Assert.Equal(Color.green.g, content.First(b => b.name == "Choice").GetComponent<Image>().color.g);
            Assert.Equal(1f, content.First(b => b.name == "Street").GetComponent<Image>().color.r);
            Assert.Contains(content, b => b.name == "Entering a loop with node : 11");
            Assert.Contains(content, b => b.name == "Hide");
            Assert.Contains(content, b => b.name == "Back");
            Assert.Contains(content, b => b.GetComponent<Image>().sprite != null && b.GetComponent<Image>().sprite.name == "line");
            Assert.True(Game.Get<RectTransform>("Graph").sizeDelta.y > 0);
        }
    }

    [Fact]
    public void TheTreeListLinksEachNodeToItsChildrenWithLabelsAndExpandsItOnce()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            CE_DVListGenerator tree = Game.Get<CE_DVListGenerator>("Core");
            // The first entry is the root, with parent -1; node 3's children are 4, 6, 5, 6 and 7,
            // node 6 being listed twice, and the entry at index 1 carries the Go home label and
            // the failed variable check on variable 0; node 8 leads to 9 twice and to 10.
            tree.Visualize();
            Assert.Equal(-1, tree.toBeVisualized[0].parentId);
            nodeInfo[] fromChoice = tree.toBeVisualized.Where(n => n.parentId == 3).ToArray();
            Assert.Equal(new[] { 4, 6, 5, 6, 7 }, fromChoice.Select(n => n.id));
            Assert.Equal("Variable check on variable 0 failed.", fromChoice[1].transitionLabel);
            Assert.Equal("Go home", fromChoice[1].choiceLabel);
            Assert.Equal(new[] { 9, 9, 10 }, tree.toBeVisualized.Where(n => n.parentId == 8).Select(n => n.id));
        }
    }

    [Fact]
    public void TheStoryIsExportedToAndImportedFromTheChosenFolder()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // write is called by name with true for dialogue and false for choices, producing the
            // two example XML files; after both lists are cleared, load restores the same count
            // and texts.
            Program.Call("Core", "CE_ListOut", "write", "true");
            Program.Call("Core", "CE_ListOut", "write", "false");
            Assert.True(File.Exists(game.File("dialogue_example.xml")) && File.Exists(game.File("choices_example.xml")));
            int nodes = Game.Engine.dialogue_prefs.Count;
            Game.Engine.dialogue_prefs.Clear();
            Game.Engine.choice_options.Clear();
            CE_ListOut listOut = Game.Get<CE_ListOut>("Core");
            listOut.load(true);
            listOut.load(false);
            Assert.Equal(nodes, Game.Engine.dialogue_prefs.Count);
            Assert.Equal("Where shall we go?", Game.Engine.dialogue_prefs.First(d => d.node == 3).content[0].content);
            Assert.Equal("Go home", Game.Engine.choice_options[1].content[0].content);

            // Text import takes one entry per line and skips the blank one, replacing the dialogue
            // list with two entries tagged with language 1; importing the same file as choices
            // leaves two choices.
            File.WriteAllText(game.File("scene.txt"), "First line.\n\nSecond line.");
            listOut.importFromTextFile(game.File("scene.txt"), 1, true);
            Assert.Equal(new[] { "First line.", "Second line." }, Game.Engine.dialogue_prefs.Select(d => d.content[0].content));
            Assert.Equal(1, Game.Engine.dialogue_prefs[0].content[0].languageId);
            listOut.importFromTextFile(game.File("scene.txt"), 0, false);
            Assert.Equal(2, Game.Engine.choice_options.Count);
        }
    }

    [Fact]
    public void AButtonInvokesACustomFunctionByName()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // example logs its message after a frame; an unknown name logs that
            // CE_CustomFunctions.missing couldn't be called.
            Program.Call("Core", "CE_InvokeFromDB", "invokeFunction", "example");
            Host.Step();
            Assert.Contains("I got invoked!", game.log);
            Game.Get<CE_InvokeFromDB>("Core").invokeFunction("missing");
            Host.Step();
            Assert.Contains(game.log, l => l.Contains("CE_CustomFunctions.missing couldn't be called"));
        }
    }

    [Fact]
    public void AKeptObjectIsDestroyedOnTheMainMenuAndOnListedScenes()
    {
        using (Game game = new Game())
        {
            // ChapterTitle is gone once the credits scene is loaded, and also after returning to
            // the main menu from a new game.
            game.NewGame();
            Game.Goto(11);
            Game.Click("Text");
            Host.Run(3f);
            Assert.Equal("credits", Game.Scene);
            Assert.Null(Game.Find("ChapterTitle"));

            Host.Run(3f);
            game.NewGame();
            Game.Click("MenuButton");
            Game.Click("MainMenu");
            Host.Run(3f);
            Assert.Equal("main_menu", Game.Scene);
            Assert.Null(Game.Find("ChapterTitle"));
        }
    }
}
