/*
 * Builds an artifact from its XML and adds its effects to the static totals in TreasuresManager.
 * The constructor stores the document and then calls LoadData, which parses fields and three
 * parallel effect lists. It then calls LoadEffect, which adds each effect quantity to its matching
 * total. TAP_DAMAGE raises OnDPTArtifactUpdated and DPS refreshes crew stats. SaveData stores the
 * XML in PlayerPrefs under a key built from TRS_ID and the id.
 */
using UnityEngine;
using System.Xml; 
using System.Collections.Generic; 

using Global;
using System;

public class TreasureItem : IData
{
	public delegate void OnDPTArtifactUpdate();
	public static event OnDPTArtifactUpdate OnDPTArtifactUpdated;

	private XmlDocument xmlInfo;

	public int id;
	public string name;
	public string expressionSymbol;
	public string treasureType;
	public string color;

	public int numEffects;
	public List<TreasuresManager.EFFECTS> effectType = new List<TreasuresManager.EFFECTS>();
	public List<float> effectQuantity = new List<float>();
	public List<string> effectDescription = new List<string>();

	public Sprite frameImage;
	public Sprite treasureImage;

	private static Dictionary<string, int> hl;

	public TreasureItem(int id, XmlDocument xml)
	{
		this.id = id;
		xmlInfo     = xml;

		this.LoadData();
		this.LoadEffect();
	}
		
	public void LoadData()
	{
		// Only the children of each top-level node are read, so fields must sit directly under the
		// root element. Unknown element names are ignored.
		XmlNodeList	topNodes = xmlInfo.ChildNodes;
		for (int i = 0, l = topNodes.Count; i < l; i++)
		{
			XmlNodeList childNodes = topNodes[i].ChildNodes;

			for (int j = 0, lenn = childNodes.Count; j < lenn; j++)
			{
				switch (childNodes[j].Name)
				{
					case "name":
						name = childNodes[j].InnerText;
						break;
					case "type":
						treasureType = childNodes[j].InnerText;
						break;
					case "color":
						color = childNodes[j].InnerText;
						break;
					
					case "id":
						// An id element overrides the constructor argument. int.Parse throws if
						// the text is not a whole number.
						id = int.Parse(childNodes[j].InnerText);
						break;
					
					case "effects":

						XmlNodeList effects = childNodes[j].ChildNodes;

						// Index e lines up type, quantity and description across the three lists.
						// The lists are only appended to, so a second LoadData call duplicates
						// every effect.
						numEffects = effects.Count;

						for(int e = 0; e < numEffects; e++)
						{
							// Enum.Parse throws on an unknown effect name. A missing attribute
							// makes .Value throw a NullReferenceException.
							effectType.Add((TreasuresManager.EFFECTS)Enum.Parse(typeof(TreasuresManager.EFFECTS), effects[e].Attributes["type"].Value));
							// The invariant culture makes "0.5" parse the same way on every device
							// locale.
							effectQuantity.Add(float.Parse(effects[e].Attributes["quantity"].Value, System.Globalization.CultureInfo.InvariantCulture));
							effectDescription.Add(effects[e].Attributes["description"].Value);
						}



						break;

					case "expression":
						expressionSymbol = childNodes[j].InnerText;
						break;

					case "frameimage":
						frameImage = GlobalVariables.GetImageByString(childNodes[j].InnerText);
						break;

					case "treasureimage":
						treasureImage = GlobalVariables.GetImageByString(childNodes[j].InnerText);
						break;
				}
			}
		}
	}

	public void LoadEffect()
	{
		// Quantities are added rather than assigned. For example, two artifacts that each give
		// GOLD_QUANTITY 0.1 raise GoldQuantityEffect by 0.2, and calling LoadEffect again would
		// add them once more.
		for (int e = 0; e < effectType.Count; e++)
		{
			switch (effectType[e])
			{
				case TreasuresManager.EFFECTS.BOSS_LIFE:
					TreasuresManager.BossLifeEffect += effectQuantity[e];
					break;

				case TreasuresManager.EFFECTS.CRITIC_PROBABILITY:
					TreasuresManager.CriticProbabilityEffect += effectQuantity[e];
					break;

				case TreasuresManager.EFFECTS.GOLD_QUANTITY:
					TreasuresManager.GoldQuantityEffect += effectQuantity[e];
					break;

				case TreasuresManager.EFFECTS.TAP_DAMAGE:
					TreasuresManager.TapDamageEffect += effectQuantity[e];
					if(OnDPTArtifactUpdated != null)
						OnDPTArtifactUpdated.Invoke();
					break;

				case TreasuresManager.EFFECTS.DPS:
					TreasuresManager.DPSEffect += effectQuantity[e];
					GameController.UpdateCrewMemberStats();
					break;

				case TreasuresManager.EFFECTS.CARGO_BOX_PROBABILITY:
					TreasuresManager.BoxProbabilityEffect += effectQuantity[e];
					break;
				default:
					break;
			}
		}
	}

	public void SaveData()
	{
		// Nothing is written when the document has no content. Otherwise the key is TRS_ID with
		// the id appended, for example "5" for id 5.
		if (xmlInfo.InnerXml != string.Empty)
			PlayerPrefs.SetString(GlobalConstants.TRS_ID + id.ToString(), xmlInfo.InnerXml);
	}
}
