/*
 * Fades the volume of the first AudioSource on this object toward 0 or toward the database's
 * soundVolume, one step per frame. Both starters read the target volume, stop any running fade and
 * start VolumeManager. fadeSoundInProgress stays true while it runs, so waitForFade can wait for
 * it. Before changing the volume, the fade waits while ChoiceEngineCore reports this source as its
 * changingAudioSource.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/*
 * 
 * CE
 * CE_FadeSound fade script for background music
 * 
*/

public class CE_FadeSound : MonoBehaviour {

    public static CE_FadeSound core;

    /// <summary>
    /// Read when a fade starts, so a change to soundVolume during a fade does not apply to it.
    /// </summary>
    private float maxVolume;

    public bool fadeOnStart;

	[HideInInspector]
	public Coroutine soundCoroutine;
    public bool fadeSoundInProgress;

	/// <summary>
	/// Volume change per frame; 0.01 takes about 100 frames from 0 to full volume.
	/// </summary>
	public float speed = 0.01f;

    private void Awake()
    {
        if (core == null)
        {
            core = this;

        }
    }

    public void FadeAudioIn()
    {
        maxVolume = CE_Database.core.soundVolume;
		if (soundCoroutine != null)
		{
			StopCoroutine(soundCoroutine);
		}
		soundCoroutine = StartCoroutine(VolumeManager(true));		
	}

    public void FadeAudioOut()
    {
        maxVolume = CE_Database.core.soundVolume;
		if (soundCoroutine != null)
		{
			StopCoroutine(soundCoroutine);
		}
		soundCoroutine = StartCoroutine(VolumeManager(false));
	}

    IEnumerator VolumeManager(bool up)
    {
        AudioSource[] sources = GetComponents<AudioSource>();
        // Only the first AudioSource is faded; there must be at least one.
        AudioSource a = sources[0]; 

        fadeSoundInProgress = true;

        if (ChoiceEngineCore.core != null)
        {
            while(ChoiceEngineCore.core.changingAudioSource == a)
            {
                yield return new WaitForEndOfFrame();
            }
        }


        if (up)
        {
            // A fade in always restarts from silence.
            a.volume = 0f;
            while (a.volume < maxVolume)
            {
                // Clamped to the target: with maxVolume 0.5, 0.495 + 0.01 gives 0.5.
                a.volume = a.volume + speed <= maxVolume ? a.volume + speed : maxVolume;
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            while (a.volume > 0)
            {
                a.volume = a.volume - speed >= 0 ? a.volume - speed : 0;
                yield return new WaitForEndOfFrame();
            }
        }

        fadeSoundInProgress = false;
	}

	/// <summary>
	/// Stops the current fade, leaving volume where it was, and no longer reports a fade in
	/// progress.
	/// </summary>
	public void sCoroutine()
	{
		if (soundCoroutine != null)
		{
			StopCoroutine(soundCoroutine);
		}
		fadeSoundInProgress = false;
	}
}
