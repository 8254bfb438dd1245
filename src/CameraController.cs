/*
 * Eases the camera toward a target position and rotation that other code sets, and reports
 * progress through the moving flag.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public Vector3 targetPos;
    public Quaternion targetRot;
    public bool moving;

    public float speed = 2f;

    void Start()
    {
        targetPos = transform.position;
        targetRot = transform.rotation;
    }
    void Update()
    {
        if (transform.position.Equals(targetPos))
        {
            moving = false;
            return;
        }
        else
        {
            moving = true;
        }
        // Each frame covers a fixed fraction of the remaining distance, so the camera slows near
        // the target without ever exactly arriving.
        transform.position = Vector3.Lerp(transform.position, targetPos, speed * Time.deltaTime);
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, speed * Time.deltaTime * 2);
        // Snapping within 0.01 lets the exact Equals check above end the movement next frame.
        if( Vector3.Distance(targetPos, transform.position) < 0.01f)
        {
            transform.position = targetPos;
            transform.rotation = targetRot;
        }
    }
}
