/*
 * While canRotate is true, spins the object around its local z axis at speed degrees per second.
 */
using UnityEngine;

public class JustRotate : MonoBehaviour {

    public bool canRotate = true;
    public float speed = 10.0f;

	void Update () {

        if (canRotate)
        {
            transform.Rotate(speed * Vector3.forward * Time.deltaTime);
        }
    }
}
