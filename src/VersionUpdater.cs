/*
 * Shows "V. " followed by the android:versionName attribute of the second top-level node of the
 * assigned manifest text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

[RequireComponent(typeof(Text))]
public class VersionUpdater : MonoBehaviour
{
	public TextAsset androidManifestXML;

	private XmlDocument xmlData;

	// Use this for initialization
	void Start ()
	{
		xmlData = new XmlDocument();
		xmlData.LoadXml(androidManifestXML.text);

        // Item(1) is the second top-level node, which is the element after the XML declaration
        // when the manifest has one.
        GetComponent<Text>().text = "V. " + xmlData.ChildNodes.Item(1).Attributes["android:versionName"].Value;
	}
}
