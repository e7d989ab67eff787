using UnityEngine;
using SinputSystems;
using UnityEngine.SceneManagement;

public class RebindQuit : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Leaves the rebinding screen by loading the title scene.
    /// </summary>
    public void QuitRebind(){
        SceneManager.LoadScene("Title");
    }
}
