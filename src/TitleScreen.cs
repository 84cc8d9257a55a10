/*
 * Handles the title screen's play action by logging and loading the scene named main.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

public class TitleScreen : MonoBehaviour
{
    public void OnPlay()
    {
        Debug.Log("OnPlay");
        SceneManager.LoadScene("main");
    }
}
