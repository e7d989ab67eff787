/*
 * Turns the object 0.03 degrees about its local up axis each physics step.
 */
using UnityEngine;

public class SpinGround : MonoBehaviour
{
    private void FixedUpdate() {
        transform.Rotate(Vector3.up, 0.03f);
    }
}
