/*
 * Main-menu controller built on SettingsStorage. On Start it loads global settings from disk,
 * initializes and applies the settings UI, fades audio in when configured and resets auto modes.
 * newGame fades out and loads scene_id through CE_FunctionDB's waitForFade coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CE_MainMenu : SettingsStorage {
    [Space(10)]
    [Header ("The id of the scene to load (in build settings) when creating a new game.")]
    [Space(5)]
    public int scene_id;

    [Space(10)]
    [Header ("Min and max values (in seconds) for 'skip delay' parameter in settings.")]
    public float minSkipDelayValue = 0.1f;
    public float maxSkipDelayValue = 1f;

	// Use this for initialization
	void Start () {
        // globalLoad runs first so that InitializeSettings sees the values read from data.gdat.
        CE_GlobalDataLoader.core.globalLoad();
        InitializeSettings();
        ApplySettings();
        // Although it's the main menu, it's still a scene...
        if(CE_FadeSound.core.fadeOnStart){
            CE_FadeSound.core.FadeAudioIn();
        }
        GameCreator.Core.Singleton<PersistentVariablesStorage>.Instance.ResetAutoModes();
	}

    // Start new game with delay
	public void newGame () {
        CE_Fade.fade.fadeOutStarter();
        IEnumerator coroutine = CE_FunctionDB.core.waitForFade(scene_id);
        CE_FunctionDB.core.StartCoroutine(coroutine);
	}

    // Quit application
    public void exit () {
        Application.Quit();
	}

    protected override void InitializeSpecificSettings(){
        skipSlider.minValue = minSkipDelayValue;
        skipSlider.maxValue = maxSkipDelayValue;
        // Clamped so that a saved skipDelay outside the slider's range shows at the nearest limit:
        // with max 1, a saved 2 shows as 1.
        skipSlider.value = Mathf.Clamp(CE_Database.core.skipDelay, minSkipDelayValue, maxSkipDelayValue);
    }
}
