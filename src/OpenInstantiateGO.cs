/*
 * Each click on the required Button instantiates the prefab at the world origin. goInstance holds
 * only the latest copy, and earlier copies stay in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OpenInstantiateGO : MonoBehaviour {

	public GameObject PrefabToInstantiate;
	private GameObject goInstance;

	// Use this for initialization
	void Start () 
	{
		GetComponent<Button> ().onClick.AddListener ( () => 
			{
				OnClickButton ();
			}
		);
	}

	private void OnClickButton () 
	{
		goInstance = Instantiate ( PrefabToInstantiate, new Vector3( 0, 0, 0 ), Quaternion.identity );
	}
}
