// The start: the physics' part for the prize wheel. The clacker's trigger touches the prize segment that is under it
// (prize_i sits at i*72 degrees clockwise from the top of the wheel, where the clacker points).
using System;
using UnityEngine;

namespace Host
{
    public class ClackerContact : MonoBehaviour
    {
        public Transform wheel;
        int touching = -1;

        void Update()
        {
            int under = ((int)Math.Round(wheel.eulerAngles.z / 72f) % 5 + 5) % 5;
            if (under == touching) return;
            touching = under;
            StandIn.Engine.Trigger(gameObject, wheel.Find("Prizes/prize_" + under).gameObject);
        }
    }
}
