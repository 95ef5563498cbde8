/*
 * Fades the alpha of a full-screen transition image, one step per frame. fade_out raises alpha to
 * 1 and may also fade the music through CE_FadeSound; fade_in sets alpha to 1 and then lowers it
 * to 0. Each waits until the other direction's progress flag is clear, and other code such as
 * waitForFade polls these flags to know when a fade is done. The starters stop an earlier
 * coroutine of the same direction before starting a new one. Every Awake overwrites the static
 * fade, so the instance that woke last is used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/*
 * 
 * CE
 * CE_Fade transition script
 * 
*/

public class CE_Fade : MonoBehaviour {

	public static CE_Fade fade;

	[HideInInspector]
	public bool screenFadeOutInProgress = false;

    [HideInInspector]
    public bool screenFadeInInProgress = false;

    /// <summary>
    /// Speeds are alpha per frame, not per second; 0.01 takes about 100 frames for a full fade.
    /// </summary>
    public float fadeInSpeed = 0.01f;
	public float fadeOutSpeed = 0.01f;
	public float fadeOutAudioSpeed = 0.01f;

	public GameObject transition_obj;
	public bool fadeInOnStart;

	public bool fadeSoundOnTransition;

	private void Awake()
	{
		// This overwrites rather than keeping the first instance as the other singletons do.
		fade = this;
	}

	private Coroutine fadeInRoutine;
	private Coroutine fadeOutRoutine;
	private Coroutine soundRoutine;

	private void Start()
	{
		//If it's on choice_engine, on_scene_load will start the fade in
		if (fadeInOnStart && ChoiceEngineCore.core == null)
		{
			if (fadeInRoutine != null)
			{
				StopCoroutine(fadeInRoutine);
			}

			fadeInRoutine = StartCoroutine(fade_in());
		}
	}

	public void fadeOutStarter()
	{
		if (fadeOutRoutine != null)
		{
			StopCoroutine(fadeOutRoutine);
		}

		fadeOutRoutine = StartCoroutine(fade_out());
	}

	public void fadeInStarter()
	{
		if (fadeInRoutine != null)
		{
			StopCoroutine(fadeInRoutine);
		}

		fadeInRoutine = StartCoroutine(fade_in());
	}



	public IEnumerator fade_out()
	{
		// Wait for a running fade in so the two coroutines do not fight over alpha.
		while (screenFadeInInProgress)
		{
			yield return new WaitForEndOfFrame();
		}

		screenFadeOutInProgress = true;

		// Music fades if either this object or ChoiceEngineCore asks for it.
		if (fadeSoundOnTransition || (ChoiceEngineCore.core != null && ChoiceEngineCore.core.fadeSoundOnTransition))
		{
			CE_FadeSound.core.FadeAudioOut();
		}

		while (transition_obj.GetComponent<Image>().color.a < 1)
		{
			Color col = transition_obj.GetComponent<Image>().color;
			// Clamped so alpha ends at exactly 1; for example, 0.995 + 0.01 gives 1, which ends
			// the loop.
			col.a = col.a + fadeOutSpeed <= 1 ? col.a + fadeOutSpeed : 1;

			transition_obj.GetComponent<Image>().color = col;
			yield return new WaitForEndOfFrame();
		}

		screenFadeOutInProgress = false;
	}

	public IEnumerator fade_in()
	{
		while (screenFadeOutInProgress)
		{
			yield return new WaitForEndOfFrame();
		}

		screenFadeInInProgress = true;

		Color color = transition_obj.GetComponent<Image>().color;
		// A fade in always starts from opaque, whatever the current alpha is.
		color.a = 1;
		transition_obj.GetComponent<Image>().color = color;

		while (transition_obj.GetComponent<Image>().color.a > 0)
		{
			Color col = transition_obj.GetComponent<Image>().color;
			// Clamped at 0 so the loop condition can become false.
			col.a = col.a - fadeInSpeed >= 0 ? col.a - fadeInSpeed : 0;
			transition_obj.GetComponent<Image>().color = col;

			yield return new WaitForEndOfFrame();
		}

		screenFadeInInProgress = false;
	}
}
