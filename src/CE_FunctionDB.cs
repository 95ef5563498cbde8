/*
 * Shared helpers reached through the static core: loading a scene after fades end, lookups in
 * CE_Database by id or by the selected language, and cleanup of finished sound effects.
 * waitForFade and audioSourceKiller are coroutines and do nothing unless passed to StartCoroutine.
 * The lookups return string.Empty, -1 or null when nothing matches, and the asset lookups also
 * log.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class CE_FunctionDB : MonoBehaviour {

	public static CE_FunctionDB core;

	private void Awake()
	{
		if (core == null)
		{
			core = this;
		}
	}

	public void LoadMain()
	{
		// Build index 0 is loaded once the fade ends.
		CE_Fade.fade.fadeOutStarter(); 
		StartCoroutine(waitForFade(0));
	}

	public IEnumerator waitForFade(int sceneId)
	{
		// Waits for both screen fades and any music fade, so global data is saved and the scene is
		// loaded only after every fade has ended.
		while (CE_Fade.fade.screenFadeOutInProgress || CE_Fade.fade.screenFadeInInProgress || (CE_FadeSound.core != null && CE_FadeSound.core.fadeSoundInProgress))
		{
			yield return new WaitForEndOfFrame();
		}

		CE_GlobalDataLoader.core.globalSave();

		SceneManager.LoadScene(sceneId);
    }

	public soundEffect getGlobalSoundEffectById(int id)
	{
		return CE_Database.core.globalSoundEffects.Find(x => x.id == id);
	}

	public IEnumerator audioSourceKiller(soundEffect se)
	{
		// Cached so the later checks still work if the entry changes.
		AudioSource audioSource = se.audioSource;

		// The null check also ends the wait if the source is destroyed elsewhere.
		while (audioSource != null && audioSource.isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}

		if (audioSource != null)
		{
			// Only the AudioSource component is destroyed, not its GameObject.
			Destroy(audioSource);
		}

		if (CE_Database.core.globalSoundEffects.Contains(se))
		{
			CE_Database.core.globalSoundEffects.Remove(se);
		}
	}

	public void toggle(GameObject gm)
	{
		gm.SetActive(gm.activeSelf ? false : true);
	}

	public string getListContentByLanguage(List<contentInfo> contentInfoList)
	{
		// Returns the first entry in the selected language, or string.Empty if that language has
		// none.
		foreach (contentInfo c in contentInfoList)
		{
			if (c.languageId == CE_Database.core.selectedLanguageId)
			{
				return c.content;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Position of the first entry in the selected language, or -1.
	/// </summary>
	public int getListItemIdByLanguage(List<contentInfo> contentInfoList)
	{
		int counter = 0;
		foreach (contentInfo c in contentInfoList)
		{
			if (c.languageId == CE_Database.core.selectedLanguageId)
			{
				return counter;
			}
			counter++;
		}

		return -1;
	}

	public List<string> getLanguageNameList()
	{
		List<string> languageNameList = new List<string>();
		foreach (language l in CE_Database.core.languages)
		{
			languageNameList.Add(l.name);
		}
		return languageNameList;
	}

	/// <summary>
	/// Position in languages of the selected language, or -1.
	/// </summary>
	public int getActiveLanguageIndex()
	{
		int counter = 0;
		foreach (language l in CE_Database.core.languages)
		{
			if (l.id == CE_Database.core.selectedLanguageId)
			{
				return counter;
			}
			counter++;
		}
		return -1;
	}

	public string getCharacterNameById(int id)
	{
		foreach (character c in CE_Database.core.characters)
		{
			if (c.id == id)
			{
				// Returns the first character with this id, with its name in the selected
				// language.
				return getListContentByLanguage(c.name);
			}
		}

		return string.Empty;
	}

	public int findGenderInstanceIndexById(int id)
    {
        // Index in genders, or -1.
        return CE_Database.core.genders.FindIndex(x => x.id == id);
	}

	public AudioClip getAudioClipById(int id)
	{
		// Returns null and logs when no clip has this id; the image and video lookups below work
		// the same way.
		audioData searchResult = CE_Database.core.audioClips.Find(x => x.id == id);

		if (searchResult != null)
		{
			return searchResult.audio;
		}

		Debug.Log("Can't load sound with id '" + id + "' - sound doesn't exist.");
		return null;
	}

	public Sprite getImageById(int id)
	{
		imageData searchResult = CE_Database.core.images.Find(x => x.id == id);

		if (searchResult != null)
		{
			return searchResult.image;
		}

		Debug.Log("Can't load image with id '" + id + "' - image doesn't exist.");
		return null;
	}

	public VideoClip getVideoClipById(int id)
	{
		videoData searchResult = CE_Database.core.videos.Find(x => x.id == id);

		if (searchResult != null)
		{
			return searchResult.video;
		}

		Debug.Log("Can't load video with id '" + id + "' - video doesn't exist.");
		return null;
	}

}
