using UnityEngine;

public class Bullet : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Despawns beyond 15 units from the world origin, not from its spawn point.
        if (transform.position.magnitude > 15){
            Destroy(gameObject);
        }
    }
}
