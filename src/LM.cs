using System.Xml;
using UnityEngine;

/// <summary>
/// Guarda los textos que se usan en cada pantalla.
/// para su uso es necesario indicar el ID que necesitamos obtener.
/// Uso del script:
/// LM.GetText ( string SCREEN, int ID );
/// Siendo SCREEN el string que contiene el nombre del XML de la pantalla correspondiente 
/// </summary>
public class LM : MonoBehaviour {

	[Header("Language XMLs")]
	public TextAsset xmlEspañol;
	public TextAsset xmlIngles;
	public TextAsset xmlAleman;

	public enum LANGUAGES {
		SPANISH,
		ENGLISH,
		GERMAN
	}

	[Header("Options")]

	public bool forceLanguage;
	public LANGUAGES language;

	private static XmlDocument xmlDoc;
	public static LANGUAGES selectedLanguage;

    private static XmlNodeList screensList;

	// Use this for initialization
	void Awake () {

		xmlDoc = new XmlDocument();

		//CHECK IF IT'S FORCED THE LANGUAGE
		if ( !forceLanguage )
        {

            //CHECK IF THE PLAYER HAS PREVIOUSLY SELECTED THE LANGUAGE
            if ( PlayerPrefs.HasKey ( Global.GlobalConstants.LANGUAGE_SELECTED ) )
            {
				// The stored int is cast straight to the enum, so reordering LANGUAGES changes
				// which XML a saved preference loads.
				switch ((LANGUAGES)PlayerPrefs.GetInt(Global.GlobalConstants.LANGUAGE_SELECTED))
                {
					case LANGUAGES.ENGLISH:
						xmlDoc.LoadXml ( xmlIngles.text );
						break;
					case LANGUAGES.SPANISH:
						xmlDoc.LoadXml ( xmlEspañol.text );
						break;
					case LANGUAGES.GERMAN:
						xmlDoc.LoadXml ( xmlAleman.text );
						break;
					// An out-of-range stored value falls back to English here but is left in
					// PlayerPrefs as is.
					default:
						xmlDoc.LoadXml ( xmlIngles.text );
						break;
				}

            }//IF NOT CHECK WITH THE SYSTEM LANGUAGE
            else
            {
                //SYSTEM LANGUAGE IS DETECTED
                switch ( Application.systemLanguage )
                {
                    case SystemLanguage.English:
                        PlayerPrefs.SetInt(Global.GlobalConstants.LANGUAGE_SELECTED, (int) LANGUAGES.ENGLISH);
                        xmlDoc.LoadXml ( xmlIngles.text );
                        break;

                    case SystemLanguage.Spanish:
                        PlayerPrefs.SetInt(Global.GlobalConstants.LANGUAGE_SELECTED, (int) LANGUAGES.SPANISH);
                        xmlDoc.LoadXml ( xmlEspañol.text );
                        break;

                    case SystemLanguage.German:
                        PlayerPrefs.SetInt(Global.GlobalConstants.LANGUAGE_SELECTED, (int)LANGUAGES.GERMAN);
                        xmlDoc.LoadXml ( xmlAleman.text );
                        break;
					
					case SystemLanguage.Unknown:
						PlayerPrefs.SetInt(Global.GlobalConstants.LANGUAGE_SELECTED, (int)LANGUAGES.ENGLISH);
						xmlDoc.LoadXml ( xmlIngles.text );
						break;
						
                    default:
                        PlayerPrefs.SetInt(Global.GlobalConstants.LANGUAGE_SELECTED, (int)LANGUAGES.ENGLISH);
                        xmlDoc.LoadXml ( xmlIngles.text );
                        break;
                }
            }
        }//IF THE LANGUAGE IS FORCED IN THE INSPECTOR
        else
        {
			// A forced language overwrites the saved choice, so it persists after forceLanguage is
			// turned off.
			switch (language) {
			case LANGUAGES.ENGLISH:
				PlayerPrefs.SetInt(Global.GlobalConstants.LANGUAGE_SELECTED, (int)LANGUAGES.ENGLISH);
				xmlDoc.LoadXml ( xmlIngles.text );
				break;
				
			case LANGUAGES.SPANISH:
				PlayerPrefs.SetInt(Global.GlobalConstants.LANGUAGE_SELECTED, (int)LANGUAGES.SPANISH);
				xmlDoc.LoadXml ( xmlEspañol.text );
				break;
				
			case LANGUAGES.GERMAN:
				PlayerPrefs.SetInt(Global.GlobalConstants.LANGUAGE_SELECTED, (int)LANGUAGES.GERMAN);
				xmlDoc.LoadXml ( xmlAleman.text );
				break;
				
			default:
				PlayerPrefs.SetInt(Global.GlobalConstants.LANGUAGE_SELECTED, (int)LANGUAGES.ENGLISH);
				xmlDoc.LoadXml ( xmlIngles.text );
				break;
			}
        }

        // The key is always set by this point except when an earlier saved value was read, so
        // selectedLanguage mirrors whatever PlayerPrefs holds.
        if (PlayerPrefs.HasKey(Global.GlobalConstants.LANGUAGE_SELECTED))
        {
            selectedLanguage = (LANGUAGES)PlayerPrefs.GetInt(Global.GlobalConstants.LANGUAGE_SELECTED);
        }

        // Lookups only see "pantalla" elements cached here; GetText called before any LM Awake has
        // no list to read.
        screensList = xmlDoc.GetElementsByTagName ( "pantalla" );
    }

    public static XmlDocument XMLDoc
	{
		get 
		{
			return xmlDoc;
		}
	}

	/// <summary>
	/// Returns an empty string when the screen or id is not found, and logs a warning. Every
	/// "pantalla" node and each child element must carry an "id" attribute; comments and text are skipped.
	/// </summary>
	public static string GetText ( string screen, int id, GameObject go = null )
	{
		string text = string.Empty;

        for (int i = 0; i < screensList.Count; i++)
        {
            XmlNode node = screensList[i];

            if (node.Attributes["id"].Value == screen)
            {
                XmlNodeList nodes = node.ChildNodes;

                for (int j = 0; j < nodes.Count; j++)
                {
                    // Ids are compared as text, so "07" in the XML never matches id 7.
                    if (nodes[j].Attributes != null && nodes[j].Attributes["id"].Value == id.ToString())
                    {
                        text = nodes[j].InnerText;
                        break;
                    }
                }

                // Only the first screen with a matching id is searched; duplicates later in the
                // file are ignored.
                break;
            }
        }

		if ( string.IsNullOrEmpty ( text ) )
        {
			if ( go != null )
            {
				// The parent's name goes into the warning; an object at the root has none.
				Debug.LogWarning ( "[LM] Texto no encontrado: " + screen + ": " + id + " - " + go.name + " (" + (go.transform.parent != null ? go.transform.parent.name : "") + ")" );
			}
            else
            {
				Debug.LogWarning ( "[LM] Texto no encontrado: " + screen + ": " + id );
			}
		}

		return text;
	}

}
