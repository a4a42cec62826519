/*
 * Manages the crew list in a scroll view: Start collects the first MAX_CREW_MEMBERS children of a
 * fixed Content object, whose Tripulation components hold each member's data. It forwards
 * group-purchase counts to every member and to the captain, fills an info panel for a chosen
 * member, and reveals members as they become affordable, together with the member after each. The
 * info panel opens and closes by moving its canvas rather than toggling it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class CrewManager : MonoBehaviour, IReseteable {

	private enum SkillType
	{
		DPS,
		GDPS,
		GTAP,
		DPSTOTAP,
		GOLD,
		CHC,
		CHD,
		EVO
	};

	//Globals
	public static int MAX_CREW_MEMBERS = 25;

	//Fields
	public GameObject canvas;
	private List<GameObject> crewMembers;
	public GameObject[] skills;
	public Sprite[] skillImages;
	public Text[] skillNames;
	public Text[] skillDescriptions;
	public Text crewName;
	public Text crewDescription;
	public Image portraitImage;
	public Text crewLevel;
	AssetLoader al;
	public Button closeInfoButton;
	public Captain captain;
	public Button buyGroupButton;
	public Button buyGroupButtonCaptain;
	public Button newCrewMemberButton;

	/// <summary>
	/// Index of the member most recently revealed by SetBuyableCrewMembersVisible.
	/// </summary>
	int lastVisibleCrew;
	/// <summary>
	/// Crew and captain group sizes are kept apart, so each row can buy in its own amount.
	/// </summary>
	int buyCount = 1;
	int buyCountCaptain = 1;

	/// <summary>
	/// Highest index for which the new-crew button was shown; -1 until the first reveal after start
	/// or Reset.
	/// </summary>
	int prevLastVisibleCrew = -1;

	void Start()
	{
		crewMembers = new List<GameObject>();

		al = GlobalReferences.assetLoader;

		newCrewMemberButton.gameObject.SetActive (false);

		// GetChild throws if Content has fewer than MAX_CREW_MEMBERS children, so the scene must
		// hold at least that many entries.
		GameObject content = GameObject.Find ("Menu/UI/Bottom/Menu/Layers/Canvas Crew/layer 0/ScrollView/Content");
		for(int i = 0; i < MAX_CREW_MEMBERS;++i)
		{
			crewMembers.Add(content.transform.GetChild(i).gameObject);
		}

		closeInfoButton.onClick.AddListener (CloseInfo);	// Add a callback to the button

		DataManager.ReseteableObjects.Add (this);
	}

	public void ShowEstimatedValues()
	{
		for(int i = 0; i < crewMembers.Count; ++i)
		{
			// Each Tripulation recomputes its own summed price and preview for the shared crew
			// count.
			crewMembers[i].GetComponent<Tripulation>().SetBuyCount(buyCount);
		}
	}

	public void ShowEstimatedValuesCaptain()
	{
		captain.SetBuyCount(buyCountCaptain);
	}

	public void SetBuyCount(int _buyCount)
	{
		buyCount = _buyCount;
		ShowEstimatedValues();
	}

	public void SetBuyCountCaptain(int _buyCountCaptain)
	{
		buyCountCaptain = _buyCountCaptain;
		ShowEstimatedValuesCaptain();
	}

	public int GetBuyCount()
	{
		return buyCount;
	}

	public Vector3 GetCrewMemberPosition(int index)
	{
		return crewMembers[index].transform.position;
	}

	public void SetUpCrewInfo(int _index)
	{	
		// Opens the panel by moving its canvas to the origin; CloseInfo moves it away again.
		canvas.transform.localPosition = new Vector3(0, 0, - 10);

		// Picture
		portraitImage.sprite = al.GetPortrait(_index);

		// SKILLS
		for (int i = 0; i < skills.Length; i++) {
			// All slots reset to an empty socket with the level requirement shown; then the first
			// skillsBought slots get real icons, so with 2 skills bought, 2 icons show and the
			// rest stay sockets.
			skills [i].GetComponent<Image>().sprite = al.GetSkillSprite(CrewSkills.SkillType.SOCKET);
			skills [i].GetComponent<Image>().color = new Color32(24, 13, 1, 255);
			skills [i].transform.Find ("t_level_requirement").gameObject.SetActive (true);
		}

		int skillsBought = crewMembers[_index].GetComponent<Tripulation>().GetSkillsBought();
		CrewSkills[] crewSkills = crewMembers[_index].GetComponent<Tripulation>().GetCrewSkills();
		for (int i = 0; i < skillsBought; ++i)
		{
			skills [i].GetComponent<Image>().sprite = al.GetSkillSprite(crewSkills[i].GetSkillType());
			skills [i].GetComponent<Image>().color = Color.white;
			skills [i].transform.Find ("t_level_requirement").gameObject.SetActive (false);
		}
		//END SKILLS
		
		crewName.text = LM.GetText(Global.GlobalConstants.T_CREWMEMBER_NAMES, _index);

		string aux_text = LM.GetText(Global.GlobalConstants.T_CREWMEMBER_DESCRIPTIONS, _index);
		// Turns literal backslash-n pairs in the localized text into real line breaks.
		aux_text =  aux_text.Replace("\\n","\n");
		crewDescription.text = aux_text;

		crewLevel.text = crewMembers[_index].GetComponent<Tripulation>().GetLevel().ToString();

		CrewSkills[] cs = crewMembers[_index].GetComponent<Tripulation>().GetCrewSkills();
		// Reads one crew skill per name slot, so the member must have at least skillNames.Length
		// skills.
		for (int i = 0; i < skillNames.Length; ++i)
		{
			if (cs[i].GetSkillType() == CrewSkills.SkillType.DPS)
			{
				skillNames[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 0);
				// Multipliers show as their gain: 1.25 becomes 25%.
				skillDescriptions[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 7) + " <color=#FFD6AEFF> " + ((cs[i].GetDps() * 100) - 100) + "%</color>";
			}
			else if (cs[i].GetSkillType() == CrewSkills.SkillType.GDPS)
			{
				skillNames[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 1);
				skillDescriptions[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 8) + " <color=#FFD6AEFF> " + ((cs[i].GetGlobalDps() * 100) - 100)  + "%</color>";
			}
				else if (cs[i].GetSkillType() == CrewSkills.SkillType.GTAP)
			{
				skillNames[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 2);
				skillDescriptions[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 9) + " <color=#FFD6AEFF> " + ((cs[i].GetGlobalTap() * 100) - 100) + "%</color>";
			}
				else if (cs[i].GetSkillType() == CrewSkills.SkillType.DPSTOTAP)
			{
				skillNames[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 3);
				// Other types use other scales: the DPS conversion times 10, gold and critical
				// damage times 100 with nothing subtracted, critical chance as it is.
				skillDescriptions[i].text = "<color=#FFD6AEFF> " + cs[i].GetDpsConverted()*10 + "%</color> " + LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 10);
			}
				else if (cs[i].GetSkillType() == CrewSkills.SkillType.GOLD)
			{
				skillNames[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 4);
				skillDescriptions[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 11) + " <color=#FFD6AEFF> " + cs[i].GetGold()*100 + "%</color>";
			}
				else if (cs[i].GetSkillType() == CrewSkills.SkillType.CHC)
			{
				skillNames[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 5);
				skillDescriptions[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 12) + " <color=#FFD6AEFF> " + cs[i].GetCriticalChance() + "%</color>";
			}
				else if (cs[i].GetSkillType() == CrewSkills.SkillType.CHD)
			{
				skillNames[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 6);
				skillDescriptions[i].text = LM.GetText(Global.GlobalConstants.T_SKILLS_TEXTS, 13) + " <color=#FFD6AEFF> " + cs[i].GetCriticalDamage()*100 + "%</color>";
			}
				else if (cs[i].GetSkillType() == CrewSkills.SkillType.EVO)
				{
					// EVO uses fixed texts with no value.
					skillNames [i].text = LM.GetText (Global.GlobalConstants.T_SKILLS_TEXTS, 15);
					skillDescriptions [i].text = LM.GetText (Global.GlobalConstants.T_SKILLS_TEXTS, 14);
				}
		}

	}

	private void CloseInfo()
	{
		canvas.transform.localPosition = new Vector3(0, 2227, -10);
	}

	public void MakeCrewMemberVisible(int _index)
	{
		if (!crewMembers[_index].activeSelf)
		{
			crewMembers[_index].gameObject.SetActive(true);
		}
	}

	public void SetBuyableCrewMembersVisible()
	{
		int len = crewMembers.Count;
		for (int i = 0; i < len; ++i)
		{
			// An affordable member is made visible and so is the member after it.
			if (crewMembers[i].GetComponent<Tripulation>().GetCurrentCostValue() <= GameController.money)
			{
				if (!crewMembers[i].activeSelf)
				{
					crewMembers[i].SetActive(true);
				}
				if (i < len-1)
				{
					if (!crewMembers[i + 1].activeSelf)
					{
						crewMembers[i + 1].SetActive(true);
						// This enables the Button component, while EnableNewCrewButton toggles its
						// GameObject.
						newCrewMemberButton.enabled = true;
						lastVisibleCrew = i+1;
						// Shows the button only for a reveal beyond the highest already announced,
						// not for index 24, and only after data has loaded. With prev -1,
						// revealing member 1 shows it and sets prev to 1; revealing 1 again later
						// does not.
						if (prevLastVisibleCrew < lastVisibleCrew) {
							if (lastVisibleCrew != 24) {
								if (DataManager.hasLoaded) {
									prevLastVisibleCrew = lastVisibleCrew;
									EnableNewCrewButton (true);
								}
							}
						}
					}
				}
				
			}
		}
		
	}

	public bool IsCrewMemberVisible(int _index)
	{
		return crewMembers[_index].activeSelf;
	}

	public int GetLastVisibleCrew()
	{
		return lastVisibleCrew;
	}

	public void EnableNewCrewButton(bool flag)
	{
		if (flag) {
			if (!newCrewMemberButton.gameObject.activeSelf) {
				newCrewMemberButton.gameObject.SetActive (true);
			}
		} else {
			if (newCrewMemberButton.gameObject.activeSelf) {
				newCrewMemberButton.gameObject.SetActive (false);
			}
		}

	}

	public void Reset()
	{
		// Lets the new-crew button show again for members revealed after a reset.
		prevLastVisibleCrew = -1;
	}

	void OnDestroy()
	{
		// Destroys every collected entry together with this manager.
		for(int i=0; i<crewMembers.Count;++i)
		{
			Destroy(crewMembers[i]);
		}
		crewMembers = null;
	}
}
