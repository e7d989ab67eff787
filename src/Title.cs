/*
 * Title screen input: Fire starts the game, Reset opens rebinding and Cancel quits, checked in
 * that order so only one acts per frame.
 */
using UnityEngine;
using SinputSystems;
using UnityEngine.SceneManagement;

public class Title : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if (Sinput.GetButtonDown("Fire")){
            SceneManager.LoadScene("Game");
        } else if (Sinput.GetButtonDown("Reset")){
            SceneManager.LoadScene("Rebinding");
        } else if (Sinput.GetButtonDown("Cancel")){
            Application.Quit();
        }
    }
}
