/*
 * When this trigger touches a collider tagged "wheelArea", the collider's name picks the prize
 * index from 0 to 4 and passes it to the wheel.
 */
using UnityEngine;

public class Clacker : MonoBehaviour {

    public Wheel wheel;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "wheelArea")
        {
            // Each name is compared separately, so an area with any other name, such as "prize_5",
            // selects nothing.
            if (other.gameObject.name == "prize_0")
            {
                wheel.SetSelectedPrize(0);
            }
            if (other.gameObject.name == "prize_1")
            {
                wheel.SetSelectedPrize(1);
            }
            if (other.gameObject.name == "prize_2")
            {
                wheel.SetSelectedPrize(2);
            }
            if (other.gameObject.name == "prize_3")
            {
                wheel.SetSelectedPrize(3);
            }
            if (other.gameObject.name == "prize_4")
            {
                wheel.SetSelectedPrize(4);
            }
        }

    }

}
