/*
 * Plays an intro movie stretched over the whole screen with its audio, then fades both out and
 * deactivates itself. Any key or left click skips with a fast fade; otherwise a timer fires a slow
 * fade after 61.5 seconds.
 */
using UnityEngine;
using System.Collections;

public class IntroScript : MonoBehaviourBase
{
    [SerializeField]
    MovieTexture movieTexture;

    [SerializeField]
    AudioSource movieAudio;

    [SerializeField]
    AudioSource ambientAudio;

    Color fadeColour = new Color(1, 1, 1, 1);

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        movieTexture.Play();

        // Starts at half of music volume times master volume.
        movieAudio.volume = 0.5f * OptionsMenuGameState.AudioSettings.MusicVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
        movieAudio.time = 0;
        movieAudio.Play();

        Screen.showCursor = false;

        StartCoroutine(StopMovie());
    }

    IEnumerator StopMovie()
    {
        yield return new WaitForSeconds(61.5f);
        Skip(0.3f);
    }

    void OnGUI()
    {
        GUI.color = fadeColour;
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), movieTexture, ScaleMode.StretchToFill);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.anyKeyDown || Input.GetMouseButtonDown(0))
        {
            Skip();
        }
    }

    void Skip(float speed = 5.0f)
    {
        // Stops the pending timer so it cannot start a second fade; a key press during the fade
        // calls this again and restarts the fade from its current values.
        StopAllCoroutines();
        Screen.showCursor = true;
        StartCoroutine(FadeOut(speed));
    }

    IEnumerator FadeOut(float speed)
    {
        ambientAudio.Play();
        
        while (true)
        {
            // At speed 5 alpha falls from 1 to 0 in 0.2 seconds; at the timer's 0.3 it takes about
            // 3.3 seconds.
            fadeColour.a = Mathf.Max(0, fadeColour.a - speed * Time.deltaTime);
            movieAudio.volume = Mathf.Max(0, movieAudio.volume - speed * Time.deltaTime);

            // The loop ends only once both the picture and the movie audio have reached zero.
            if (fadeColour.a == 0 && movieAudio.volume == 0)
            {
                break;
            }

            yield return null;
        }

        movieTexture.Stop();
        movieAudio.Stop();
        this.gameObject.SetActive(false);
        movieAudio.gameObject.SetActive(false);
    }
}
