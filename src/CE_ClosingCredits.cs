/*
 * Plays the closing credits. On start a full-cover image fades out while the credits scroll up to
 * endPositionY. After that the sound fades, the cover fades back in, and the scene with build
 * index SceneToLoad loads. Each fade steps alpha by 0.01 per frame, so it takes about 100 frames.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CE_ClosingCredits : MonoBehaviour {
    public float speed = 0.01f;
    public float endPositionY;
    public GameObject manager;
    public GameObject transitionObject;
    public int SceneToLoad;

    void Start()
    {
        StartCoroutine(fade_in());
        StartCoroutine(roll());
    }

    IEnumerator roll()
    {
        float x, y;
        x = transform.localPosition.x; y = transform.localPosition.y;
        // Movement is per frame, not per second: at speed 0.01 a 1000-unit climb takes 100000
        // frames, and a speed of zero or below never finishes.
        while (transform.localPosition.y < endPositionY)
        {
            y += speed;
            transform.localPosition = new Vector2(x, y);
            yield return new WaitForEndOfFrame();
        }

        if(transform.localPosition.y >= (endPositionY - 500))
        {
            manager.GetComponent<CE_FadeSound>().FadeAudioOut();
            StartCoroutine(fade_out());
        }
    }

    IEnumerator fade_in()
    {
        var tempColor = transitionObject.GetComponent<Image>().color;
        tempColor.a = 1.0f;
        transitionObject.GetComponent<Image>().color = tempColor;
        while (transitionObject.GetComponent<Image>().color.a > 0.0f)
        {
            var image_color = transitionObject.GetComponent<Image>().color;
            image_color.a -= 0.01f;
            transitionObject.GetComponent<Image>().color = image_color;
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator fade_out()
    {
        var tempColor = transitionObject.GetComponent<Image>().color;
        tempColor.a = 0.0f;
        transitionObject.GetComponent<Image>().color = tempColor;
        while (transitionObject.GetComponent<Image>().color.a < 1.0f)
        {
            var image_color = transitionObject.GetComponent<Image>().color;
            image_color.a += 0.01f;
            transitionObject.GetComponent<Image>().color = image_color;
            yield return new WaitForEndOfFrame();
        }
        // Loading by int uses the scene's build index.
        SceneManager.LoadScene(SceneToLoad);
    }
}
