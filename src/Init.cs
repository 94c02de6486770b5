/*
 * Caps the frame rate at 60 in Awake, then loads the Bootstrap scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Init: MonoBehaviour
{
    public void Awake()
    {
        Application.targetFrameRate = 60;
    }

    public void Start()
    {
        SceneManager.LoadScene("Bootstrap");
    }
}
