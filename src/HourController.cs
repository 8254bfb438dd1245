using UnityEngine;

public class HourController : MonoBehaviour
{
    private float speed = 5;
    public float timer;
    public Vector3 destination = Vector3.zero;
    public bool rotate = true;
    public Camera mainCam;

    void Update()
    {

        // if necessary, rotate
        if (rotate)
        {
            // Spin ignores speed: a fixed 45 degrees per second about z, clockwise.
            transform.Rotate(new Vector3(0, 0, -45) * Time.deltaTime);
        }

        // if you have a destination, move there.
        if(destination != Vector3.zero)
        {
            transform.position = Vector3.Lerp(transform.position, destination, speed * Time.deltaTime);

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
            // if you have no destination, wait for timer to expire.
            if (timer <= 0 && mainCam != null)
            {
                // Returning skips the timer decrement; movement starts the next frame.
                destination = mainCam.transform.position + new Vector3(0, 0, 3f);
                return;
            }
            timer -= Time.deltaTime;
        }
    }
}
