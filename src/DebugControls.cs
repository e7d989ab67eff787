using UnityEngine.SceneManagement;

public class DebugControls : UnityEngine.MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Reset returns to the title from any scene that has this.
        if (Sinput.GetButtonDown("Reset")){
            SceneManager.LoadScene("Title");
        }
    }
}
