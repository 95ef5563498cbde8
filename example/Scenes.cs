/*
 * Builds the game's three scenes in code and registers each builder with Host under its index and
 * name. Program then loads them by index. Each builder creates objects through the Obj, Label, Btn
 * and Prefab helpers, adds the scene's scripts, and fills their fields and button listeners. Most
 * windows start inactive and are opened by buttons that call functions.toggle. The main menu
 * builder also creates the database of languages, genders, characters, items, CGs, variables,
 * audio and images. The story builder fills ChoiceEngineCore with the dialogue nodes and choices
 * from StoryData, and those nodes refer to database entries by id. Art and Clip cache sprites and
 * clips by name across every build.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Builds the three scenes in code, as Unity would load them from the build settings: every
/// field is set as an inspector would set it, buttons call what their OnClick lists name, and art,
/// clips and the video are blank placeholders.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These indices are what LoadScene, menu.scene_id, loadLevelBuildSettingsIndex and
    /// credits.SceneToLoad refer to.
    /// </summary>
    public const int MainMenu = 0, Story = 1, Credits = 2;

    public static void Register()
    {
        Host.RegisterScene(MainMenu, "main_menu", BuildMainMenu);
        Host.RegisterScene(Story, "story", BuildStory);
        Host.RegisterScene(Credits, "credits", BuildCredits);
    }

    // ---------------------------------------------------------------- main menu

    static void BuildMainMenu()
    {
        // The database object is created only here, in the main menu. The story and credits
        // builders make none of their own.
        BuildDatabase();

        GameObject menuObject = Obj("Menu");
        CE_MainMenu menu = menuObject.AddComponent<CE_MainMenu>();
        // New game leads to scene index 1, the story.
        menu.scene_id = Story;
        CE_FadeSound fadeSound = menuObject.AddComponent<CE_FadeSound>();
        fadeSound.fadeOnStart = true;
        // Adds an AudioSource on this object that starts menu_theme looping. BuildDatabase has
        // already created that clip, so the cached one is reused.
        Music(menuObject, "menu_theme");
        menuObject.AddComponent<CE_GlobalDataLoader>();
        CE_FunctionDB functions = menuObject.AddComponent<CE_FunctionDB>();
        CE_Fade fade = menuObject.AddComponent<CE_Fade>();
        fade.fadeInOnStart = true;
        fade.fadeSoundOnTransition = true;
        CE_CG gallery = menuObject.AddComponent<CE_CG>();
        CE_Exit exit = menuObject.AddComponent<CE_Exit>();
        CE_MainMenuLoadGame loader = menuObject.AddComponent<CE_MainMenuLoadGame>();

        Transform root = menuObject.transform;
        Label("Title", root, "A rainy day");
        // These are declared before the buttons but assigned further down. The lambdas capture the
        // variables rather than their current null values, so by the time a click runs they hold
        // the windows created below.
        GameObject settings = null, loadWindow = null, galleryWindow = null;
        Btn("NewGame", root, "New game", menu.newGame);
        // The window is toggled first and then filled with save slots by loader.gen.
        Btn("LoadGame", root, "Load game", () => { functions.toggle(loadWindow); loader.gen(); });
        Btn("SettingsButton", root, "Settings", () => functions.toggle(settings));
        Btn("Gallery", root, "Gallery", () => { functions.toggle(galleryWindow); gallery.spawn(); });
        Btn("Exit", root, "Exit", exit.Exit);

        // Inactive at first, so Program neither prints nor numbers their contents until a button
        // toggles them on.
        settings = Obj("Settings", root, false);
        loadWindow = Obj("LoadWindow", root, false);
        galleryWindow = Obj("GalleryWindow", root, false);
        GameObject exitWindow = Obj("ExitWindow", root, false);
        GameObject confirm = Obj("Confirm", root, false);

        // The main menu's skip delay ranges from 0.1 to 1, while the story scene uses 0.05 to 0.5.
        SettingsControls(menu, settings.transform, 0.1f, 1f);
        Btn("Apply", settings.transform, "Apply", menu.ApplySettings);

        // Both fields refer to the same window object.
        loader.loadGameWindow = loadWindow;
        loader.LoadWindow = loadWindow;
        loader.loadWindowSaves = Obj("Saves", loadWindow.transform).transform;
        loader.slotPrefab = SlotPrefab();
        Btn("CloseLoad", loadWindow.transform, "Close", () => functions.toggle(loadWindow));
        loader.confirmationWindow = confirm;
        // Btn with a null action adds no listener, so Yes does nothing by itself. The loader
        // receives its GameObject through confirmationButton.
        loader.confirmationText = Label("ConfirmText", confirm.transform, "").gameObject;
        loader.confirmationButton = Btn("Yes", confirm.transform, "Yes", null).gameObject;
        Btn("No", confirm.transform, "No", () => functions.toggle(confirm));

        gallery.CGContainer = Obj("CGs", galleryWindow.transform);
        // A template built through Host.MakePrefab, holding an Image and a Button for each gallery
        // entry.
        gallery.CGPrefab = Prefab("CGPrefab", go => { go.AddComponent<Image>(); go.AddComponent<Button>(); });
        gallery.locked_image = Art("locked");
        // Starts hidden, and its Image is added after the object is created.
        gallery.ExpandedCG = Obj("ExpandedCG", galleryWindow.transform, false);
        gallery.ExpandedCG.AddComponent<Image>();
        Btn("CloseGallery", galleryWindow.transform, "Close", () => functions.toggle(galleryWindow));

        exit.ExitWindow = exitWindow;
        Label("ExitQuestion", exitWindow.transform, "Quit the game?");
        // Yes calls menu.exit. No calls exit.Exit, the same method the main Exit button uses.
        Btn("Quit", exitWindow.transform, "Yes", menu.exit);
        Btn("Stay", exitWindow.transform, "No", exit.Exit);

        // The fade gets a black overlay of its own, created last in this scene.
        fade.transition_obj = Overlay();
    }

    /// <summary>
    /// Static, so a name keeps its sprite or clip across every scene build and reload.
    /// Art("locked") on a second visit to the menu returns the sprite from the first.
    /// </summary>
    static readonly Dictionary<string, Sprite> art = new Dictionary<string, Sprite>();
    static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    static void BuildDatabase()
    {
        CE_Database db = Obj("Database").AddComponent<CE_Database>();
        // Language ids 0 and 1 match the languageId values Say gives its English and French texts.
        db.languages.Add(new language { id = 0, name = "English" });
        db.languages.Add(new language { id = 1, name = "Français" });
        // Gender ids are what each character's gender field names: Alice 1 is Female, Bob 0 is
        // Male, the Narrator 2 is Other.
        db.genders.Add(new gender { id = 0, name = "Male", icon = Art("icon_male") });
        db.genders.Add(new gender { id = 1, name = "Female", icon = Art("icon_female") });
        db.genders.Add(new gender { id = 2, name = "Other", icon = Art("icon_other") });
        // Alice's affection thresholds rise 3, 7, 10, ending at her max_affection of 10.
        db.characters.Add(new character
        {
            id = 0, avatar = Art("alice_avatar"), max_affection = 10, gender = 1, age = 21, displayInCharactersWindow = true,
            name = Say("Alice", "Alice"), description = Say("A curious neighbour.", "Une voisine curieuse."),
            affection_list =
            {
                new affection { minimum_affection_value = 3, relationship_status = Say("Acquaintance", "Connaissance") },
                new affection { minimum_affection_value = 7, relationship_status = Say("Friend", "Amie") },
                new affection { minimum_affection_value = 10, relationship_status = Say("Best friend", "Meilleure amie") },
            },
        });
        db.characters.Add(new character
        {
            id = 1, avatar = Art("bob_avatar"), max_affection = 10, gender = 0, age = 25, displayInCharactersWindow = true,
            name = Say("Bob", "Bob"), description = Say("Keeps the letters.", "Garde les lettres."),
            affection_list = { new affection { minimum_affection_value = 0, relationship_status = Say("Stranger", "Inconnu") } },
        });
        // The Narrator has no avatar and leaves displayInCharactersWindow unset.
        db.characters.Add(new character { id = 2, max_affection = 10, gender = 2, name = Say("Narrator", "Narrateur") });
        // Item ids 0 and 1 are given by nodes 2 and 5, and the Door choice checks for item 1.
        // Categories 1 and 2 match the inventory's Tools and Letters buttons.
        db.items_list.Add(new Items { id = 0, category = 1, image = Art("item_key"), name = Say("Old key", "Vieille clé"), description = Say("It opens something.", "Elle ouvre quelque chose.") });
        db.items_list.Add(new Items { id = 1, category = 2, image = Art("item_letter"), name = Say("Letter", "Lettre"), description = Say("Sealed with wax.", "Scellée à la cire.") });
        // CG 0 is unlocked by node 5 and CG 1 by node 4.
        db.cg_list.Add(new cg { id = 0, sprite = Art("cg_home") });
        db.cg_list.Add(new cg { id = 1, sprite = Art("cg_beach") });
        // Node 2 adds 2 to variable 0, which the Home choice then checks. Node 5 sets variable 1
        // to exactly 7.
        db.custom_variables.Add(new customVariable { id = 0, permanent = true });
        db.custom_variables.Add(new customVariable { id = 1 });
        // An audio id is the name's position in this array. For example, soundId 1 is story_theme,
        // audioClipId 2 is rain, choice soundId 4 is click and soundId 9 is sea_theme.
        string[] sounds = { "menu_theme", "story_theme", "rain", "waves", "click", "typing", "credits_theme", "door", "chime", "sea_theme" };
        // Lengths in seconds, parallel to sounds. Clip caches by name, so these lengths win over
        // any later request for the same name.
        float[] seconds = { 120, 120, 10, 2, 0.2f, 0.02f, 60, 1, 1, 120 };
        for (int i = 0; i < sounds.Length; i++) db.audioClips.Add(new audioData { id = i, audio = Clip(sounds[i], seconds[i]) });
        // Image ids come from the parallel imageIds array, not from positions. Backgrounds are 10
        // to 12, sprites 20 to 23 and portraits 30 and 31, so backgroundImageId 10 is bg_street
        // and characterPortraitId 31 is bob_portrait.
        string[] images = { "bg_street", "bg_beach", "bg_home", "alice", "alice_blink", "alice_smile", "bob", "alice_portrait", "bob_portrait" };
        int[] imageIds = { 10, 11, 12, 20, 21, 22, 23, 30, 31 };
        for (int i = 0; i < images.Length; i++) db.images.Add(new imageData { id = imageIds[i], image = Art(images[i]) });
        // Video id 0 is the backgroundVideoId that node 5 plays.
        db.videos.Add(new videoData { id = 0, video = new VideoClip { name = "rain_video" } });
    }

    // ---------------------------------------------------------------- story

    public static void BuildStory()
    {
        Obj("MainCamera").AddComponent<Camera>().tag = "MainCamera";
        GameObject background = Obj("Background");
        background.AddComponent<Image>();
        // The background transition object starts inactive.
        GameObject backgroundFade = Obj("BackgroundFade", null, false);
        backgroundFade.AddComponent<Image>();
        GameObject video = Obj("Video");
        video.AddComponent<RawImage>();
        video.AddComponent<VideoPlayer>();
        Obj("ObjectHolder").tag = "ObjectHolder";
        GameObject sprites = Obj("Sprites");
        List<Transform> spawnPoints = new List<Transform>();
        // The list order makes SpriteLeft index 0 and SpriteRight index 1. A dialogue's
        // characterSprites such as {20, 23} pairs its entries with these positions in that order.
        foreach (string point in new[] { "SpriteLeft", "SpriteRight" })
        {
            GameObject p = Obj(point, sprites.transform);
            // Each spawn point is 300 by 600 units in size.
            p.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 600);
            p.AddComponent<Image>();
            spawnPoints.Add(p.transform);
        }
        // Named image parts for node 9 and node 10, built before the core objects.
        BuildCompanion();
        GameObject portrait = Obj("Portrait", null, false);
        portrait.AddComponent<Image>();

        GameObject core = Obj("Core");
        // Every story script shares this one Core object, which is also handed to the list
        // generator below.
        CE_SaveLoad saveLoad = core.AddComponent<CE_SaveLoad>();
        ChoiceEngineCore engine = core.AddComponent<ChoiceEngineCore>();
        CE_Name nameForm = core.AddComponent<CE_Name>();
        CE_KeyBindings keys = core.AddComponent<CE_KeyBindings>();
        CE_Backlog backlog = core.AddComponent<CE_Backlog>();
        CE_Inventory inventory = core.AddComponent<CE_Inventory>();
        CE_ListOut listOut = core.AddComponent<CE_ListOut>();
        core.AddComponent<CE_FadeSound>();
        // Adds an AudioSource with no clip that is not started. Core ends up with four sources,
        // and Program lists only the playing ones.
        Music(core, null);
        core.AddComponent<AudioSource>();
        core.AddComponent<AudioSource>();
        core.AddComponent<AudioSource>();
        CE_FunctionDB functions = core.AddComponent<CE_FunctionDB>();
        core.AddComponent<CE_GlobalDataLoader>();
        CE_Fade fade = core.AddComponent<CE_Fade>();
        fade.fadeInOnStart = true;
        CE_Characters characters = core.AddComponent<CE_Characters>();
        core.AddComponent<CE_CustomFunctions>();
        CE_ReferenceHolder references = core.AddComponent<CE_ReferenceHolder>();
        CE_CountDown countDown = core.AddComponent<CE_CountDown>();
        // The entry names node 9, nextNode 11 and a 3 second wait, the same target as node 9's own
        // next_node.
        core.AddComponent<CE_NodeTimer>().nodeTimers.Add(new NodeTimerInfo { node = 9, nextNode = 11, waitTime = 3 });
        CE_AntiClickThrough antiClick = core.AddComponent<CE_AntiClickThrough>();
        CE_Exit exit = core.AddComponent<CE_Exit>();
        CE_InvokeFromDB invoker = core.AddComponent<CE_InvokeFromDB>();
        CE_DVListGenerator tree = core.AddComponent<CE_DVListGenerator>();
        tree.choiceManagerObject = core;

        engine.background_object = background;
        engine.backgroundTransitionObject = backgroundFade;
        engine.videoPlayerObject = video;
        engine.char_spawn_points = spawnPoints;
        engine.charPortrait = portrait;
        engine.print_text = true;
        engine.animation_speed = 0.03f;
        engine.print_sound = true;
        engine.print_sound_clip = Clip("typing", 0.02f);
        // Read once, when the story scene is built.
        engine.xmlExportAndImportPath = Application.persistentDataPath;
        engine.xmlFilePrefix = "example";
        // Runs after the engine's fields are set, and replaces its dialogue and choice lists
        // outright.
        StoryData(engine);

        GameObject textBox = Obj("TextBox");
        GameObject nameBox = Obj("NameBox", textBox.transform, false);
        Obj("NameFrame", nameBox.transform).AddComponent<Image>().sprite = Art("name_frame");
        Label("Name", nameBox.transform, "");
        GameObject text = Label("Text", textBox.transform, "").gameObject;
        // The text object also gets a BoxCollider2D. Program numbers it as a control only if one
        // of its scripts declares OnMouseDown.
        text.AddComponent<CE_Dialogue>().showFullTextOnClick = true;
        text.AddComponent<BoxCollider2D>();
        engine.char_name_object = nameBox;
        engine.dialogue_text_object = text;

        GameObject options = Obj("Options");
        options.AddComponent<AudioSource>();
        GameObject optionsPanel = Obj("OptionsPanel", options.transform, false);
        // Three spots under the panel: node 3 offers three choices and node 8 offers two.
        for (int i = 0; i < 3; i++) engine.dialogue_option_spawn_points.Add(Obj("Spot" + i, optionsPanel.transform).transform);
        engine.options_area = options;
        engine.dialogue_option_prefab = Prefab("Option", go =>
        {
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            go.AddComponent<CE_Choices>();
            Label("Content", go.transform, "");
        });

        GameObject hud = Obj("HUD");
        GameObject escMenu = Obj("EscMenu", null, false);
        Btn("Auto", hud.transform, "Auto", engine.switchAuto);
        Btn("Skip", hud.transform, "Skip", engine.switchSkip);
        Btn("MenuButton", hud.transform, "Menu", () => functions.toggle(escMenu));
        Btn("Bonus", hud.transform, "Bonus", () => invoker.invokeFunction("example"));
        // Btn makes an active root, so the catcher is switched off right after building it.
        engine.clickCatcher = Btn("ClickCatcher", null, "Stop auto", engine.TurnOffAutoModes).gameObject;
        engine.clickCatcher.SetActive(false);

        engine.notification_Object = Obj("Notification", null, false);
        Label("NotificationText", engine.notification_Object.transform, "");
        Btn("NotificationOk", engine.notification_Object.transform, "OK", () => functions.toggle(engine.notification_Object));
        countDown.countDownObject = Obj("CountDown", null, false);
        Label("Timer", countDown.countDownObject.transform, "");
        // The entry names node 8, a 5 second limit and node 10. Node 8 has no next_node of its
        // own, only the Run and Hide choices.
        countDown.countDownList.Add(new countDownInfo { countDownNode = 8, timeToChoose = 5, redirectNode = 10 });

        GameObject requestForm = Obj("NameForm", null, false);
        nameForm.input = Obj("NameInput", requestForm.transform).AddComponent<InputField>();
        // Declared before NameOk's lambda and assigned just after it, so a click sees the confirm
        // window.
        GameObject nameConfirm = null;
        // OK stores the name, fills the confirmation text, then shows the confirmation.
        Btn("NameOk", requestForm.transform, "OK", () => { nameForm.SetName(); nameForm.ConfirmationText(); functions.toggle(nameConfirm); });
        nameConfirm = Obj("NameConfirm", requestForm.transform, false);
        nameForm.confirmationText = Label("ConfirmName", nameConfirm.transform, "");
        // Yes runs the engine's name check and then closes the whole request form.
        Btn("NameYes", nameConfirm.transform, "Yes", () => { engine.NameCheck(); functions.toggle(requestForm); });
        Btn("NameNo", nameConfirm.transform, "No", () => functions.toggle(nameConfirm));
        nameForm.NameObject = requestForm;
        nameForm.TextAreaObject = text;
        engine.requestForm = requestForm;

        // All of these are inactive roots, opened only from the Esc menu or by scripts.
        GameObject settings = Obj("SettingsPanel", null, false);
        GameObject saveWindow = Obj("SaveWindow", null, false);
        GameObject newSaveWindow = Obj("NewSaveWindow", null, false);
        GameObject loadWindow = Obj("LoadWindow", null, false);
        GameObject confirm = Obj("Confirm", null, false);
        GameObject log = Obj("Log", null, false);
        GameObject inventoryWindow = Obj("Inventory", null, false);
        GameObject charactersWindow = Obj("CharactersWindow", null, false);
        GameObject graph = Obj("Graph", null, false);
        GameObject exitWindow = Obj("ExitWindow", null, false);

        Transform esc = escMenu.transform;
        // Save passes 0 to gen and Load passes 1. Both windows use the one slot template assigned
        // below.
        Btn("Save", esc, "Save", () => { functions.toggle(saveWindow); saveLoad.gen(0); });
        Btn("Load", esc, "Load", () => { functions.toggle(loadWindow); saveLoad.gen(1); });
        Btn("QuickSave", esc, "Quick save", saveLoad.quickSave);
        Btn("QuickLoad", esc, "Quick load", saveLoad.Load);
        Btn("Settings", esc, "Settings", () => functions.toggle(settings));
        Btn("Characters", esc, "Characters", () => { functions.toggle(charactersWindow); characters.spawn(); });
        Btn("InventoryButton", esc, "Inventory", () => { functions.toggle(inventoryWindow); inventory.spawn(); });
        // The CE_Visualizer is looked up when the button is clicked. It is added further down,
        // which still precedes any click.
        Btn("GraphButton", esc, "Story graph", () => { functions.toggle(graph); graph.GetComponent<CE_Visualizer>().open(); });
        Btn("MainMenu", esc, "Main menu", functions.LoadMain);
        Btn("ExitButton", esc, "Exit", exit.Exit);

        // The story's skip delay ranges from 0.05 to 0.5.
        SettingsControls(engine, settings.transform, 0.05f, 0.5f);
        Btn("Apply", settings.transform, "Apply", engine.ApplySettings);

        saveLoad.SaveWindow = saveWindow;
        saveLoad.saveWindowSaves = Obj("SaveSlots", saveWindow.transform).transform;
        Btn("NewSave", saveWindow.transform, "New save", saveLoad.confirmSave);
        Btn("CloseSave", saveWindow.transform, "Close", () => functions.toggle(saveWindow));
        saveLoad.newSaveWindow = newSaveWindow;
        // newSaveInput holds the GameObject, and its InputField is added on the next line.
        saveLoad.newSaveInput = Obj("SaveName", newSaveWindow.transform);
        saveLoad.newSaveInput.AddComponent<InputField>();
        saveLoad.newSaveButton = Btn("SaveOk", newSaveWindow.transform, "OK", null).gameObject;
        saveLoad.LoadWindow = loadWindow;
        saveLoad.loadWindowSaves = Obj("LoadSlots", loadWindow.transform).transform;
        Btn("CloseLoad", loadWindow.transform, "Close", () => functions.toggle(loadWindow));
        saveLoad.confirmationWindow = confirm;
        saveLoad.confirmationText = Label("ConfirmText", confirm.transform, "").gameObject;
        saveLoad.confirmationButton = Btn("Yes", confirm.transform, "Yes", null).gameObject;
        Btn("No", confirm.transform, "No", () => functions.toggle(confirm));
        saveLoad.slotPrefab = SlotPrefab();
        saveLoad.saveIconObject = Obj("SaveIcon", null, false);
        saveLoad.saveIconObject.AddComponent<Image>().sprite = Art("save_icon");

        GameObject logEntries = Obj("LogEntries", log.transform);
        // The backlog's fields are private, so they are set by reflection. A field name that does
        // not match makes GetField return null and SetValue throw.
        Inspect(backlog, "log", log);
        Inspect(backlog, "logContainerRectTransform", logEntries.AddComponent<RectTransform>());
        Inspect(backlog, "logEntryPrefab", Prefab("LogEntry", go => go.AddComponent<Text>()));
        Btn("CloseLog", log.transform, "Close", () => functions.toggle(log));

        Transform inv = inventoryWindow.transform;
        // 0 shows every item, while 1 and 2 match the categories the database gives the key and
        // the letter.
        Btn("All", inv, "All", () => inventory.setCategory(0));
        Btn("Tools", inv, "Tools", () => inventory.setCategory(1));
        Btn("Letters", inv, "Letters", () => inventory.setCategory(2));
        inventory.items_object = Obj("Items", inv);
        inventory.item_prefab = Prefab("Item", go =>
        {
            Obj("Icon", go.transform).AddComponent<Image>();
            // ItemButton is a Text with a Button and an empty label. The visible name sits in its
            // child ItemName label.
            Label("ItemName", Btn("ItemButton", go.transform, "", null).transform, "");
        });
        GameObject inspector = Obj("Inspector", inv, false);
        Btn("CloseInspector", inspector.transform, "Close", () => functions.toggle(inspector));
        Obj("ItemImage", inspector.transform).AddComponent<Image>();
        Label("ItemDescription", inspector.transform, "");
        Label("ItemTitle", inspector.transform, "");
        // Drop gets no listener here.
        Btn("Drop", inspector.transform, "Drop", null);
        inventory.inspector_object = inspector;
        Btn("CloseInventory", inv, "Close", () => functions.toggle(inventoryWindow));

        characters.characters_container = Obj("Cards", charactersWindow.transform);
        characters.character_prefab = Prefab("Card", go =>
        {
            Obj("Avatar", go.transform).AddComponent<Image>();
            Label("CharacterName", go.transform, "");
            Label("Affection", go.transform, "");
            Label("Description", go.transform, "");
            Label("Status", go.transform, "");
            Obj("Gender", go.transform).AddComponent<Image>();
            Label("Age", go.transform, "");
        });
        Btn("CloseCharacters", charactersWindow.transform, "Close", () => functions.toggle(charactersWindow));

        // The graph object gets a RectTransform before the visualizer is added.
        graph.AddComponent<RectTransform>();
        Obj("GraphContent", graph.transform);
        CE_Visualizer visualizer = graph.AddComponent<CE_Visualizer>();
        visualizer.lineTxt = Art("line");
        visualizer.prefab = Prefab("Box", go => { go.AddComponent<Image>(); Label("BoxText", go.transform, ""); });
        Btn("CloseGraph", graph.transform, "Close", () => functions.toggle(graph));

        exit.ExitWindow = exitWindow;
        Label("ExitQuestion", exitWindow.transform, "Quit the game?");
        // Unlike the main menu's Yes, which calls menu.exit, this Yes calls exit.Quit.
        Btn("Quit", exitWindow.transform, "Yes", exit.Quit);
        Btn("Stay", exitWindow.transform, "No", exit.Exit);

        GameObject soundEffects = Obj("SoundEffects");
        references.AudioHolder = soundEffects;

        // Keys are given by name as strings.
        keys.escMenuKey = "escape";
        keys.inventoryKey = "i";
        keys.logArea = log;
        keys.textArea = textBox;
        keys.escMenuObject = escMenu;
        keys.inventory = inventoryWindow;
        // Ten windows close on escape. The Esc menu itself is handled through escMenuObject and is
        // not in this list.
        keys.closeOnEscape.AddRange(new[] { saveWindow, newSaveWindow, loadWindow, confirm, log, inventoryWindow, charactersWindow, graph, settings, exitWindow });
        // These two windows hold the scene's typed text fields: the save name and the player name.
        keys.preventKeybinds.AddRange(new[] { newSaveWindow, requestForm });
        antiClick.checkList = new List<GameObject> { escMenu, saveWindow, loadWindow, confirm, log, inventoryWindow, charactersWindow, graph, requestForm, exitWindow };

        // A title that a script keeps across scene loads until the credits or the main menu.
        GameObject chapter = Label("ChapterTitle", null, "Chapter 1: The rain").gameObject;
        chapter.AddComponent<CE_AutoDestroy>().other_scene_names.Add("credits");
        Object.DontDestroyOnLoad(chapter);

        fade.transition_obj = Overlay();
    }

    static void BuildCompanion()
    {
        // Each set is tied to a node. "calm" on node 9 shows the Body part with image 0 and the
        // Hat part with image 2. "chased" on node 10 swaps the Body to image 1, moves it to (80,
        // 0, 0) and disables the Hat.
        CE_DynamicImage companion = Obj("Companion").AddComponent<CE_DynamicImage>();
        companion.keepEnabledOnUnrelatedNodes = true;
        // Both parts are made from one shared template.
        GameObject part = Prefab("Part", go => go.AddComponent<Image>());
        companion.parts.Add(new partInfo { partId = 0, partName = "Body", partPrefab = part });
        // The Hat sits 40 units up, while the Body keeps the default zero coordinates.
        companion.parts.Add(new partInfo { partId = 1, partName = "Hat", partPrefab = part, coordinates = new Vector3(0, 40, 0) });
        companion.images.Add(new imageInfo { imageId = 0, imageName = "cat_sitting", image = Art("cat_sitting") });
        companion.images.Add(new imageInfo { imageId = 1, imageName = "cat_running", image = Art("cat_running") });
        companion.images.Add(new imageInfo { imageId = 2, imageName = "hat", image = Art("hat") });
        companion.sets.Add(new setInfo { setName = "calm", nodeId = 9, imageParts = { new newPartInfo { originalPartId = 0, newPartImageId = 0 }, new newPartInfo { originalPartId = 1, newPartImageId = 2 } } });
        companion.sets.Add(new setInfo { setName = "chased", nodeId = 10, imageParts = { new newPartInfo { originalPartId = 0, newPartImageId = 1, changeDefaultPartCoordinates = true, newPartCoordinates = new Vector3(80, 0, 0) }, new newPartInfo { originalPartId = 1, disablePart = true } } });
    }

    /// <summary>
    /// Street (0) -> name (1) -> gift (2) -> tune (12) -> choice (3): beach (4), home (5, variable check) or
    /// the door (7, item check; failures go to 6) -> count down (8) -> escape (9, node timer) or
    /// caught (10) -> the end (11), which loads the credits.
    /// </summary>
    static void StoryData(ChoiceEngineCore engine)
    {
        // Entries are listed in reading order, so node 12 sits between nodes 2 and 3. Each entry
        // is identified by its node field, and node 3 and node 8 have no next_node because their
        // choices lead on.
        engine.dialogue_prefs = new List<dialogue>
        {
            new dialogue
            {
                // The rain effect gets id 100 so that node 4 can stop it through
                // soundEffectsToKill. Its music soundId 1 is story_theme.
                node = 0, next_node = 1, label = "Street", text_area_sensitive = true, dispawn_prev_options = true,
                content = Say("Rain falls on the old street.", "La pluie tombe sur la vieille rue."),
                change_background = true, backgroundImageId = 10, fadeTransition = true, backgroundFadeTransitionSpeed = 0.05f,
                change_sound = true, soundId = 1,
                soundEffects = { new soundEffect { id = 100, audioClipId = 2, playOnLoop = true } },
                characterSprites = { 20, -1 }, char_scale = { 1.5f },
            },
            new dialogue
            {
                node = 1, next_node = 2, label = "Name", text_area_sensitive = true, requestPlayerName = true,
                content = Say("Hello! What is your name?", "Bonjour ! Comment t'appelles-tu ?"),
                display_name = true, characterNameId = 0, showCharPortrait = true, characterPortraitId = 30,
                characterSprites = { 20, -1 },
            },
            new dialogue
            {
                node = 2, next_node = 12, label = "Gift", text_area_sensitive = true,
                content = Say("Nice to meet you, [name]. Take this key.", "Enchantée, [name]. Prends cette clé."),
                display_name = true, characterNameId = 0, items = { 0 },
                affectionsToUpdate = { new affectionUpdate { character_id = 0, increase_affection = true, affection = 3 } },
                alterCustomVariables = { new alterCustomVariable { variableId = 0, toAdd = 2 } },
                characterSprites = { 20, 23 }, animate_sprite = true, animationSpriteIds = { 21, 22 }, animation_spawn = 0, loop_animation = true, animation_delay = 0.5f,
            },
            new dialogue
            {
                node = 12, next_node = 3, label = "Tune", text_area_sensitive = true,
                content = Say("Alice hums a quiet tune.", "Alice fredonne un air."),
                soundEffects = { new soundEffect { id = 103, audioClipId = 8 } }, characterSprites = { 20, 23 },
            },
            new dialogue
            {
                node = 3, label = "Choice", dispawn_prev_options = true,
                content = Say("Where shall we go?", "Où allons-nous ?"), display_name = true, characterNameId = 0,
                characterSprites = { 20, 23 }, spawnPointsToKeep = { 0, 1 },
            },
            new dialogue
            {
                node = 4, next_node = 8, label = "Beach", text_area_sensitive = true, dispawn_prev_options = true,
                content = Say("The sea is calm. Alice smiles.", "La mer est calme. Alice sourit."),
                change_background = true, backgroundImageId = 11, hideCharPortrait = true, cg_to_unlock = { 1 },
                change_sound = true, soundId = 9, fade = true,
                soundEffectsToKill = { 100 }, soundEffects = { new soundEffect { id = 101, audioClipId = 3 } },
                objectsToSpawn = { new objectSpawnData { prefabToSpawn = Prefab("Seashell", go => go.AddComponent<Image>().sprite = Art("seashell")), coordinates = new Vector3(50, -20, 0), setCustomScale = true, customScale = new Vector3(2, 2, 1) } },
                characterSprites = { 22, -1 }, prefabs = { null, Prefab("Statue", go => go.AddComponent<Image>().sprite = Art("statue")) },
                affectionsCheck = { new affectionCheck { characterId = 0, minimumRequiredAffection = 3 } }, next_node_affection_fail = 6,
            },
            new dialogue
            {
                node = 5, next_node = 8, label = "Home", text_area_sensitive = true, dispawn_prev_options = true,
                content = Say("Bob waits at home with a letter.", "Bob attend à la maison avec une lettre."),
                display_name = true, characterNameId = 1, showCharPortrait = true, characterPortraitId = 31,
                setBackgroundVideo = true, backgroundVideoId = 0, loopBackgroundVideo = true,
                change_sound = true, soundId = 1, items = { 1 }, cg_to_unlock = { 0 },
                affectionsToUpdate = { new affectionUpdate { character_id = 1, set_affection = true, affection = 12 } },
                alterCustomVariables = { new alterCustomVariable { variableId = 1, setExactValue = true, toSet = 7 } },
                characterSprites = { -1, 23 },
            },
            new dialogue
            {
                node = 6, next_node = 3, label = "Not yet", text_area_sensitive = true, dispawn_prev_options = true,
                content = Say("It does not work. Maybe later.", "Ça ne marche pas. Plus tard, peut-être."),
                display_name = true, displayPlayerName = true,
            },
            new dialogue
            {
                node = 7, next_node = 8, label = "Door", text_area_sensitive = true, dispawn_prev_options = true, appendToPreviousText = true,
                content = Say(" The door creaks open onto a dark, dusty hall.", " La porte s'ouvre en grinçant sur un couloir sombre."),
                functionsToInvoke = { new invokeInfo { functionName = "example", delay = 0.5f } },
                soundEffects = { new soundEffect { id = 102, audioClipId = 7 } },
            },
            new dialogue
            {
                node = 8, label = "Hurry", dispawn_prev_options = true,
                content = Say("Someone is coming! Quick, decide!", "Quelqu'un arrive ! Vite, décide !"),
                display_name = true, characterNameId = 0,
            },
            new dialogue
            {
                node = 9, next_node = 11, label = "Escape", text_area_sensitive = true, dispawn_prev_options = true,
                content = Say("You got away, with a cat at your heels.", "Tu t'es échappé, un chat sur tes talons."),
            },
            new dialogue
            {
                node = 10, label = "Caught", text_area_sensitive = true, dispawn_prev_options = true, next_is_random = true, random_nodes = { 11 },
                content = Say("Too slow! The cat found you.", "Trop lent ! Le chat t'a trouvé."),
            },
            new dialogue
            {
                node = 11, next_node = 11, label = "The end", text_area_sensitive = true, dispawn_prev_options = true,
                content = Say("The end.", "Fin."),
                loadLevelOnClick = true, loadLevelBuildSettingsIndex = Credits, fadeOnLoading = true,
            },
        };
        // A choice's node field ties it to the dialogue that shows it: three for node 3, two for
        // node 8. Node 2 raises Alice's affection by 3, which meets Beach's minimum of 3. It also
        // adds 2 to variable 0, which Home compares against 1. Door needs item 1, the letter,
        // which only node 5 gives, so before Home it fails to node 6 and back to node 3.
        engine.choice_options = new List<choice>
        {
            new choice { node = 3, next_node = 4, label = "Beach", content = Say("To the beach", "À la plage"), sound_on_click = true, soundId = 4 },
            new choice
            {
                node = 3, next_node = 5, label = "Home", content = Say("Go home", "Rentrer"),
                variableCheck = { new variableCheck { variableId = 0, checkMoreThan = true, valueToCheck = 1, redirectNodeIdOnCheckFail = 6 } },
            },
            new choice { node = 3, next_node = 7, label = "Door", content = Say("Open the old door", "Ouvrir la vieille porte"), itemCheck = { 1 }, next_node_item_fail = 6 },
            new choice { node = 8, next_node = 9, label = "Run", content = Say("Run", "Courir") },
            new choice { node = 8, next_node = 9, label = "Hide", content = Say("Hide", "Se cacher"), next_is_random = true, random_nodes = { 9, 10 }, functionsToInvoke = { new invokeInfo { functionName = "example" } } },
        };
    }

    // ---------------------------------------------------------------- credits

    static void BuildCredits()
    {
        GameObject manager = Obj("CreditsManager");
        // The credits scene gets its own sound fade and a looping credits_theme.
        manager.AddComponent<CE_FadeSound>();
        Music(manager, "credits_theme");
        // The credits script sits on the "Thanks for playing!" label, with the Author label as its
        // child.
        CE_ClosingCredits credits = Label("Credits", null, "Thanks for playing!").gameObject.AddComponent<CE_ClosingCredits>();
        Label("Author", credits.transform, "Story: the example");
        credits.speed = 10;
        credits.endPositionY = 1200;
        credits.manager = manager;
        // The credits lead back to scene 0, the main menu, closing the loop from node 11.
        credits.SceneToLoad = MainMenu;
        credits.transitionObject = Overlay();
    }

    // ---------------------------------------------------------------- helpers

    static void SettingsControls(SettingsStorage storage, Transform parent, float skipMin, float skipMax)
    {
        // Shared by CE_MainMenu and ChoiceEngineCore, which are both passed in as SettingsStorage.
        // Only the auto slider's maximum is changed from the defaults.
        storage.soundSlider = Control<Slider>("Volume", parent);
        storage.autoSlider = Control<Slider>("AutoDelay", parent);
        storage.autoSlider.maxValue = 10;
        storage.skipSlider = Control<Slider>("SkipDelay", parent);
        storage.skipSlider.minValue = skipMin;
        storage.skipSlider.maxValue = skipMax;
        storage.skipTypeDropdown = Control<Dropdown>("SkipType", parent);
        storage.skipTypeDropdown.AddOptions(new List<string> { "Skip all", "Skip seen only" });
        storage.logInput = Control<InputField>("LogKey", parent);
        storage.hideUIinput = Control<InputField>("HideKey", parent);
        // Language and resolution get no options here, so Program prints only their index.
        storage.languageDropdown = Control<Dropdown>("Language", parent);
        storage.screenModeDropdown = Control<Dropdown>("ScreenMode", parent);
        storage.screenModeDropdown.AddOptions(new List<string> { "Exclusive full screen", "Full screen window", "Maximized window", "Windowed" });
        storage.resolutionDropdown = Control<Dropdown>("Resolution", parent);
    }

    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        // A null parent leaves a root object. Passing false keeps the new object's local transform
        // values.
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Each control is a new child object holding a single component of type T.
    /// </summary>
    static T Control<T>(string name, Transform parent) where T : Component { return Obj(name, parent).AddComponent<T>(); }

    static Text Label(string name, Transform parent, string text)
    {
        Text label = Control<Text>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>A button with its label; onClick holds what the inspector's OnClick list calls.</summary>
    static Button Btn(string name, Transform parent, string label, UnityAction onClick)
    {
        // The Button goes on the label's own object, so Program prints the button's number and its
        // text on one line. A null action leaves the listener list empty.
        Button button = Label(name, parent, label).gameObject.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static GameObject Prefab(string name, System.Action<GameObject> build)
    {
        // The build callback fills the object before Host.MakePrefab receives it.
        GameObject go = new GameObject(name);
        build(go);
        return Host.MakePrefab(go);
    }

    static GameObject SlotPrefab()
    {
        // Each call builds a fresh slot template. The main menu loader and the story save/load
        // each get their own.
        return Prefab("Slot", go =>
        {
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            Label("SlotText", Obj("SlotInfo", go.transform).transform, "");
            Btn("Delete", go.transform, "Delete", null);
        });
    }

    /// <summary>The black screen that CE_Fade and the credits fade.</summary>
    static GameObject Overlay()
    {
        // The overlay is a black root Image. While it is active and opaque, Program prints it as
        // "<blank, alpha 1.00>".
        GameObject overlay = Obj("Fade");
        overlay.AddComponent<Image>().color = Color.black;
        return overlay;
    }

    static void Music(GameObject owner, string clip)
    {
        // The source is added even when no clip is given, which leaves it silent.
        AudioSource music = owner.AddComponent<AudioSource>();
        if (clip == null) return;
        // The clip is asked for at 120 seconds, but a name created earlier keeps its first length.
        music.clip = Clip(clip, 120);
        music.loop = true;
        music.Play();
    }

    /// <summary>A blank placeholder image.</summary>
    static Sprite Art(string name)
    {
        if (!art.TryGetValue(name, out Sprite sprite))
        {
            // A 64 by 64 texture using the full rect, a centred pivot and 100 pixels per unit.
            // Program prints the name set on the next line.
            sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            art[name] = sprite;
        }
        return sprite;
    }

    /// <summary>A silent placeholder clip.</summary>
    static AudioClip Clip(string name, float seconds)
    {
        // A mono clip at 44100 samples a second, truncated to whole samples: 0.02 s gives 882
        // samples and 120 s gives 5,292,000. The first length requested for a name wins.
        if (!clips.TryGetValue(name, out AudioClip clip)) clips[name] = clip = AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        return clip;
    }

    static List<contentInfo> Say(string english, string french)
    {
        // English always comes first with languageId 0 and French second with 1, matching the
        // database's languages.
        return new List<contentInfo> { new contentInfo { languageId = 0, content = english }, new contentInfo { languageId = 1, content = french } };
    }

    /// <summary>Sets a private [SerializeField] field, as the inspector does.</summary>
    static void Inspect(object target, string field, object value)
    {
        // Only instance fields that are not public are searched, so a public or misspelled field
        // name yields null and a NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
