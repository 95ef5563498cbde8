/*
 * Copies settings between CE_Database.core and the screen's sliders, dropdowns and input fields.
 * InitializeSettings loads the stored values into the controls and rebuilds the language and
 * resolution option lists. ApplySettings reads the controls back into CE_Database.core, sets the
 * music volume and the screen resolution and mode, and then saves through CE_GlobalDataLoader.
 * Subclasses add their own controls through InitializeSpecificSettings and ApplySpecificSettings,
 * each called after the shared steps. InitializeSettings must run before ApplySettings, because it
 * builds the resolution options that ApplySettings indexes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings screen shared by the main menu and the story: fills its controls from
/// CE_Database.core, writes them back, applies them and saves the global data.
/// </summary>
public abstract class SettingsStorage : MonoBehaviour
{
    [Space(10)] [Header("Settings screen controls.")] [Space(5)]
    public Slider soundSlider;
    public Slider autoSlider;
    public Slider skipSlider;
    public Dropdown skipTypeDropdown;
    public InputField logInput;
    public InputField hideUIinput;
    public Dropdown languageDropdown;
    [Tooltip("Its index is the screen mode.")]
    public Dropdown screenModeDropdown;
    public Dropdown resolutionDropdown;

    public void InitializeSettings()
    {
        soundSlider.value = CE_Database.core.soundVolume;
        autoSlider.value = CE_Database.core.autoDelay;
        skipTypeDropdown.value = CE_Database.core.skipType;
        logInput.text = CE_Database.core.logKey;
        hideUIinput.text = CE_Database.core.hideUIKey;
        languageDropdown.ClearOptions();
        languageDropdown.AddOptions(CE_FunctionDB.core.getLanguageNameList());
        languageDropdown.value = CE_FunctionDB.core.getActiveLanguageIndex();
        screenModeDropdown.value = CE_Database.core.screenMode;

        // Until a resolution is chosen, the screen's own one is selected.
        Resolution selected = CE_Database.core.currentResolution ?? Screen.currentResolution;
        List<string> resolutionNames = new List<string>();
        int selectedIndex = 0;
        // Each Screen.resolutions entry becomes one option in the same order, so an option's index
        // equals its array index. The match checks only width and height, so when several entries
        // share a size the last one wins, and with no match index 0 stays selected. With 1280 x
        // 720, 1920 x 1080, 1920 x 1080 and 1920 x 1080 stored, index 2 is selected.
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            resolutionNames.Add(Screen.resolutions[i].width + " x " + Screen.resolutions[i].height);
            if (Screen.resolutions[i].width == selected.width && Screen.resolutions[i].height == selected.height)
            {
                selectedIndex = i;
            }
        }
        resolutionDropdown.ClearOptions();
        resolutionDropdown.AddOptions(resolutionNames);
        resolutionDropdown.value = selectedIndex;

        InitializeSpecificSettings();
    }

    public void ApplySettings()
    {
        CE_Database.core.soundVolume = soundSlider.value;
        CE_Database.core.autoDelay = autoSlider.value;
        CE_Database.core.skipDelay = skipSlider.value;
        CE_Database.core.skipType = skipTypeDropdown.value;
        CE_Database.core.logKey = logInput.text;
        CE_Database.core.hideUIKey = hideUIinput.text;
        // A dropdown index past the end of the languages list leaves selectedLanguageId unchanged.
        // The dropdown's order is taken to line up with that list.
        if (languageDropdown.value < CE_Database.core.languages.Count)
        {
            CE_Database.core.selectedLanguageId = CE_Database.core.languages[languageDropdown.value].id;
        }

        // The first AudioSource on this object plays the music.
        AudioSource[] sources = GetComponents<AudioSource>();
        if (sources.Length > 0)
        {
            sources[0].volume = CE_Database.core.soundVolume;
        }

        CE_Database.core.screenMode = screenModeDropdown.value;
        // This indexes Screen.resolutions directly, which works only because InitializeSettings
        // built the options in that array's order.
        Resolution resolution = Screen.resolutions[resolutionDropdown.value];
        CE_Database.core.currentResolution = resolution;
        Screen.SetResolution(resolution.width, resolution.height, (FullScreenMode)CE_Database.core.screenMode);

        ApplySpecificSettings();
        CE_GlobalDataLoader.core.globalSave();
    }

    protected abstract void InitializeSpecificSettings();

    protected virtual void ApplySpecificSettings()
    {
    }
}
