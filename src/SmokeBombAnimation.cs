/*
 * Start copies the inspector object into the static SmokeGO, so that any code can call PlaySmoke.
 * PlaySmoke moves that single object to the given position and plays "Idle" once on track 0 of its
 * SkeletonAnimation. It needs Start to have run first.
 */
using UnityEngine;

public class SmokeBombAnimation : MonoBehaviour
{
	public GameObject publicSmokeGO;
    static GameObject smokeGO;
    public static GameObject SmokeGO
    {
        get
        {
            return smokeGO;
        }

        set
        {
            smokeGO = value;
        }
    }

    // Use this for initialization
    void Start ()
    {
        SmokeGO = publicSmokeGO;
	}

    public static void PlaySmoke (Vector3 _position)
    {
        SmokeGO.transform.position = _position;

        SmokeGO.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "Idle", false);
    }
}
