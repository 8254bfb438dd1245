/*
 * Destroys the assigned object once a countdown of timer seconds runs out.
 */
using UnityEngine;

public class DestroyerScript : MonoBehaviour
{
    public float timer = 5f;

    public GameObject obj;
    void Update()
    {
        if (timer < 0)
        {
            // Unity's bool conversion skips an object that is unassigned or already destroyed.
            if (obj)
            {
                Destroy(obj);
            }
        }
        else
        {
            timer -= Time.deltaTime;
        }
    }
}
