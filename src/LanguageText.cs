using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Coloca este codigo en los elementos de la escena a los que quieres dar texto multi idioma.
/// EN LA VARIABE SCREEN PON EL NOMBRE DEL MENU AL QUE PERTENECE EL ELEMENTO SIN EXTENSIÓN!!!!
/// Y en ID pon el identificador numerico correspondiente al nodo XML.
/// No recomendable usar varios elementos del mismo SCREEN fuera de este script.
/// </summary>
public class LanguageText : MonoBehaviour {

	public string SCREEN;

    public int ID;

    public string extraCharacters = string.Empty;
	
	/// <summary>
	/// Runs in Awake, so LM must have run its Awake first or the text lookup has no list to read.
	/// </summary>
	void Awake () {

		if ( SCREEN == string.Empty )
        {
			Debug.LogWarning ( "!!!!!Falta indicar el nombre de la SCREEN en: " + gameObject.name + "!!!!!!" );
		}

        // extraCharacters is appended even when the lookup returned empty text.
        GetComponent<Text>().text = LM.GetText ( SCREEN, ID, this.gameObject ) + extraCharacters;

    }

}
