/*
 * Pans the camera across the horizontal plane with WASD or the arrow keys, switching to fastSpeed
 * while left Shift is held.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public float moveSpeed = 10f;
    public float fastSpeed = 20f;

    void Update()
    {
        float speed = Input.GetKey(KeyCode.LeftShift) ? fastSpeed : moveSpeed;
        Vector3 move = Vector3.zero;

        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))    move += Vector3.forward;
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))  move += Vector3.back;
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))  move += Vector3.left;
        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) move += Vector3.right;

        // Scaling by Time.deltaTime keeps the speed in units per second regardless of frame rate;
        // opposite keys cancel out.
        transform.position += move * speed * Time.deltaTime;
    }
}
