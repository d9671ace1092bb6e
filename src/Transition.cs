/*
 * Fades a color overlay in to full opacity, loads the named scene, then fades the overlay out and
 * destroys it. The overlay is kept across the scene load, and the shared busy flag makes calls
 * during a transition return early.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Threading.Tasks;

public static class Transition
{
    private static GameObject transitionCanvas = GetTransitionCanvas;
    private static bool busy = false;
    private static Image image;

    private static GameObject GetTransitionCanvas { get => (GameObject)Resources.Load("TransitionCanvas"); }

	public static async void LoadScene(string levelName, Color color, float time)
    {
        if (busy)
        {
            Debug.Log("Already transitioning!");
            return;
        }
        busy = true;

        GameObject canvas = Object.Instantiate(transitionCanvas);
        Object.DontDestroyOnLoad(canvas);
        image = canvas.GetComponent<Image>();

        float startTime = Time.time;
        while (Time.time < startTime + time)
        {
            // Alpha rises linearly with elapsed time: with time 2 and 0.5 seconds gone, alpha is
            // 0.25.
            float timeVal = (Time.time - startTime) / time;
            image.color = new Color(color.r, color.g, color.b, timeVal);
            await Task.Delay(1);
        }

        // The loop exits before alpha reaches 1, so full cover is set here before loading.
        image.color = new Color(color.r, color.g, color.b, 1);

        await Task.Delay(1);

        SceneManager.LoadScene(levelName);

        startTime = Time.time;
        while (Time.time < startTime + time)
        {
            float timeVal = (Time.time - startTime) / time;
            image.color = new Color(color.r, color.g, color.b, 1- timeVal);
            await Task.Delay(1);
        }

        Object.Destroy(canvas);
        busy = false;
    }
}
