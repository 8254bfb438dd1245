/*
 * Spins its object at -45 degrees per second about z while rotate is set.
 */
using UnityEngine;

public class QuestRotate : MonoBehaviour
{
    public bool rotate = true;

    private void Update()
    {
        if (rotate)
        {
            transform.Rotate(new Vector3(0, 0, -45) * Time.deltaTime);
        }
    }
}
