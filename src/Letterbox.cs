using UnityEngine;

public class Letterbox : MonoBehaviour
{
    private Camera cam;
    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        
        // Crops to a centred square every frame, so resizes apply. 1920x1080 gives w 0.4375,
        // viewport x 0.219, width 0.5625. Square screens keep the current rect.
        if (Screen.height > Screen.width){
            float h = 1 - (float)Screen.width / Screen.height;
            cam.rect = new Rect(0, h /2, 1, 1 - h);
        } else if (Screen.height < Screen.width){
            float w = 1 - (float)Screen.height / Screen.width;
            cam.rect = new Rect(w/2, 0, 1-w, 1);
        }
    }
}
