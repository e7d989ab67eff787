using UnityEngine;

public class HealBullet : MonoBehaviour
{
    public MedicController firedBy;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Same 15-unit despawn radius as Bullet. MedicController reads firedBy on collision.
        if (transform.position.magnitude > 15){
            Destroy(gameObject);
        }
    }
}
