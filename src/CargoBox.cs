/*
 * Registers itself in DataManager's shared reset list when it starts. A click plays the pick-up
 * sound, takes the box out of that list, destroys it, adds one box to the Warehouse and raises the
 * pick-up event and the tutorial event. Reset destroys the box without adding anything.
 */
using UnityEngine;
using System.Collections.Generic;

public class CargoBox : MonoBehaviour, IReseteable
{

    public delegate void CarBoxGetEvent();
    public static event CarBoxGetEvent OnCargoBoxPickedUp;

    public delegate void TutorialFirstBoxDrop2 (TutorialManager.TUTORIAL_TYPES index);
    public static event TutorialFirstBoxDrop2 tutorialFirstBoxDrop2;

    void Start()
    {
        DataManager.ReseteableObjects.Add(this);
    }

    void OnMouseDown ()
    {
		AudioManager.instance.PlaySFX (AudioManager.SFX.PickUp);

        // Taking the box out first means the shared reset list no longer holds a box that is about
        // to be destroyed.
        DataManager.ReseteableObjects.Remove(this);

        // Unity destroys the object at the end of the frame, so the calls below still run.
        Destroy(gameObject);

        Warehouse.AddBox();

        if (OnCargoBoxPickedUp != null)
        {
            OnCargoBoxPickedUp();
        }

        if (tutorialFirstBoxDrop2 != null)
        {
            tutorialFirstBoxDrop2(TutorialManager.TUTORIAL_TYPES.TUT_WAREHOUSE1BOX2);
        }

    }

    public void Reset()
    {
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

}
