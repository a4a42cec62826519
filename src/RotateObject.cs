/*
 * Spins the object about Z at 6 * speed degrees per second, that is, speed turns per minute.
 * "left" or empty spins positive; anything else, null included, spins negative.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public float speed;
    public string direction;
    void Update()
    {
        if (direction == "left" || direction == string.Empty)
        {
            gameObject.transform.Rotate(0, 0, 6 * speed * Time.deltaTime);
        }
        else
        {
            gameObject.transform.Rotate(0, 0, -6 * speed * Time.deltaTime);
        }
    }
}
