using UnityEngine;

public class CoinController : MonoBehaviour
{
    private float speed = 3;
    public float timer;
    public Vector3 destination = Vector3.zero;
    public bool rotate = true;
    public Camera mainCam;

    void Update()
    {

        // if necessary, rotate
        if (rotate)
        {
            transform.Rotate(new Vector3(45,45,45) * Time.deltaTime * speed);
        }

        // if you have a destination, move there.
        if (destination != Vector3.zero)
        {
            transform.position = Vector3.Lerp(transform.position, destination, Time.deltaTime * speed);

            // Lerp only closes a fraction of the gap each frame and never arrives, so the snap
            // makes the equality check below reachable.
            if (Vector3.Distance(destination, transform.position) < 0.1f) // if you're a tiny bit close, 
            {
                transform.position = destination;                         // just set it to be the destination (stops jittering)
            }

            if (transform.position.Equals(destination))
            {
                this.enabled = false;
                Destroy(gameObject);
            }
        }

        else
        {
            // With no camera assigned the token keeps spinning in place forever once the timer
            // runs out.
            if (timer <= 0)
            {
                if (mainCam != null)
                {
                    // The target sits 3 units along world z from the camera, so it lands in front
                    // only for a camera facing +z.
                    destination = mainCam.transform.position + new Vector3(0, 0, 3f);
                }
            }
            else
            {
                timer -= Time.deltaTime;
            }
        }
    }
}
