/*
 * Spins the object and counts timer down, then moves it toward a point 3 units along z from
 * mainCam and destroys it on arrival.
 */
using UnityEngine;

public class QuestController : MonoBehaviour
{

    public float timer;

    public Camera mainCam;

    float speed = 5;

    /// <summary>
    /// Vector3.zero marks that no target has been chosen yet.
    /// </summary>
    private Vector3 destination = Vector3.zero;

    public bool rotate = true;

    private void Update()
    {
        if (rotate)
        {
            transform.Rotate(new Vector3(0, 0, -45) * Time.deltaTime);
        }
        
        if (destination != Vector3.zero)
        {
            // Lerp covers speed * deltaTime of the remaining distance, for example 5 * 0.02 = 10%
            // per frame.
            transform.position = Vector3.Lerp(transform.position, destination, speed * Time.deltaTime);

            // Snaps the last 0.1 units so the equality test can succeed.
            if (Vector3.Distance(destination, transform.position) < 0.1f)
            {
                transform.position = destination;
            }

            if (transform.position.Equals(destination))
            {
                enabled = false;
                Destroy(gameObject);
            }
        } else
        {
            if (timer <= 0 && mainCam != null)
            {
                // Taken once from the camera's position at that moment and not updated afterward.
                destination = mainCam.transform.position + new Vector3(0, 0, 3.0f);

            } else
            {
                timer -= Time.deltaTime;
            }
        }
    }
}
