/*
 * Runs a bottom bar of five tab buttons that open and close sliding panels. ClickButton is the
 * single entry point: it tweens the chosen panel up, snaps every other panel down, swaps the
 * button sprites so only the chosen tab is highlighted, and moves the damage layer aside while any
 * tab is open. The string active_tab is the only record of which tab is open, so pressing the open
 * tab again closes everything. Start must run before any click, since it fills the button array
 * and finds the other scene objects. SetMenuTouchable can gate clicks, and Reset hides the three
 * "new" markers when DataManager resets its registered objects.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Menu : MonoBehaviour, IReseteable
{

    /// <summary>
    /// Sizes the button array and both sprite arrays, and bounds every loop. The scene therefore
    /// needs children ButtonCanvas/button0 to button4, and each sprite array needs at least this
    /// many entries set in the inspector.
    /// </summary>
    private const int TABS_NUMBER =  5;


    public GameObject deckCanvas;
    public GameObject crewCanvas;
    public GameObject artifactsCanvas;
    public GameObject eventCanvas;
    /// <summary>
    /// Found by tag in Start. It sits at local x -1000 while a tab is open and goes back to x 0
    /// when all tabs are closed.
    /// </summary>
    private GameObject damageLayer;
    private BuyGroupSelector bgs;

	/// <summary>
	/// Holds "none" or "one" to "five" for buttons 0 to 4. A click on the button whose name is
	/// stored here closes the menu instead of reopening it.
	/// </summary>
	private string active_tab = "none";
	/// <summary>
	/// Local Y where every closed panel rests. An open panel is tweened to Y 972 instead.
	/// </summary>
	private int posY = -120;

    /// <summary>
    /// When false, ClickButton ignores every call. SetMenuTouchable keeps it in step with each
    /// button's interactable flag.
    /// </summary>
    private bool menuTouchable = true;

	private Button[] buttons = new Button[TABS_NUMBER];

    [Header("NEW Menu Buttons")]
	public GameObject newCaptainButton;
    public GameObject newCrewButton;
    public GameObject newArtifactsButton;

    [Header("NEW Menu Buttons")]
    public Sprite[] normalImages = new Sprite[TABS_NUMBER];
    public Sprite[] highlightImages = new Sprite[TABS_NUMBER];


    void Start()
    {
        // These Find paths are fixed, and GetComponent on a missing child would throw here. Any
        // click before Start has run would hit null fields.
        bgs = this.gameObject.transform.Find("Layers/Flags_BuyGroup").GetComponent<BuyGroupSelector>();

		for(int i=0;i<TABS_NUMBER;i++){
			buttons[i] = transform.Find("ButtonCanvas/button"+i).GetComponent<Button>();
			buttons[i].gameObject.GetComponent<Image>().sprite = normalImages[i];
		}
        newArtifactsButton.SetActive(false);
        damageLayer = GameObject.FindGameObjectWithTag("damageLayer").gameObject;
        // Registers with DataManager so that Reset below runs whenever the game resets its
        // registered objects.
        DataManager.ReseteableObjects.Add(this);
    }

    /// <summary>
    /// Buttons 0 to 4 open their tab unless it is already open, and 99 or the open tab's own number
    /// closes all of them. For example, with active_tab "one", a click on 1 opens tab two, but a
    /// click on 0 falls through to the last branch and closes. Any other number, such as 7, matches
    /// no branch, yet the flag reset, the tween kills and the hiding of the artifacts canvas above
    /// still happen.
    /// </summary>
    public void ClickButton(int numButton)
    {
        if(menuTouchable)
        {

            // This runs on every accepted click, before the chosen branch.
            bgs.ResetFlagPositions();
            // A panel still sliding up from an earlier click stops here, so a snap below stays put.
            deckCanvas.transform.DOKill();
            crewCanvas.transform.DOKill();
            artifactsCanvas.transform.DOKill();
            eventCanvas.transform.DOKill();
            // The artifacts canvas is hidden on every click and only the tab 2 branch shows it
            // again. Opening any other tab, or closing, leaves it inactive.
            artifactsCanvas.SetActive(false);

			if(numButton == 0 && active_tab != "one"){

                if (newCaptainButton.activeSelf)
                {
                    newCaptainButton.SetActive(false);
                }

				active_tab = "one";

				// DOTween slides the chosen panel to Y 972 over 0.2 seconds with an OutQuad ease.
				// The other panels are placed directly at posY on this same call.
				deckCanvas.transform.DOLocalMoveY(972, 0.2F).SetEase (Ease.OutQuad);
				crewCanvas.transform.localPosition = new Vector3(crewCanvas.transform.localPosition.x, posY,crewCanvas.transform.localPosition.z);
                artifactsCanvas.transform.localPosition = new Vector3(artifactsCanvas.transform.localPosition.x, posY, artifactsCanvas.transform.localPosition.z);
                eventCanvas.transform.localPosition = new Vector3(eventCanvas.transform.localPosition.x, posY, eventCanvas.transform.localPosition.z);
                // Only X changes. Y and Z are copied from the layer's current position, as with
                // every panel snap.
                damageLayer.transform.localPosition = new Vector3(-1000, damageLayer.transform.localPosition.y, damageLayer.transform.localPosition.z);

				// Exactly one button gets its highlight sprite and the other four are reset to
				// normal, so a highlight never stays on a tab that was switched away from.
				buttons[0].gameObject.GetComponent<Image>().sprite = highlightImages[0];
				buttons[1].gameObject.GetComponent<Image>().sprite = normalImages[1];
				buttons[2].gameObject.GetComponent<Image>().sprite = normalImages[2];
				buttons[3].gameObject.GetComponent<Image>().sprite = normalImages[3];
				buttons[4].gameObject.GetComponent<Image>().sprite = normalImages[4];

			}else if(numButton == 1 && active_tab != "two"){

                if (newCrewButton.activeSelf)
                {
                    newCrewButton.SetActive(false);
                }

                active_tab = "two";

				crewCanvas.transform.DOLocalMoveY(972, 0.2F).SetEase (Ease.OutQuad);
                deckCanvas.transform.localPosition = new Vector3(deckCanvas.transform.localPosition.x, posY, deckCanvas.transform.localPosition.z);
                artifactsCanvas.transform.localPosition = new Vector3(artifactsCanvas.transform.localPosition.x, posY, artifactsCanvas.transform.localPosition.z);
                eventCanvas.transform.localPosition = new Vector3(eventCanvas.transform.localPosition.x, posY, eventCanvas.transform.localPosition.z);
                damageLayer.transform.localPosition = new Vector3(-1000, damageLayer.transform.localPosition.y, damageLayer.transform.localPosition.z);

                buttons[0].gameObject.GetComponent<Image>().sprite = normalImages[0];
                buttons[1].gameObject.GetComponent<Image>().sprite = highlightImages[1];
                buttons[2].gameObject.GetComponent<Image>().sprite = normalImages[2];
                buttons[3].gameObject.GetComponent<Image>().sprite = normalImages[3];
                buttons[4].gameObject.GetComponent<Image>().sprite = normalImages[4];

            }else if(numButton == 2 && active_tab != "three"){

                if (newArtifactsButton.activeSelf)
                {
                    newArtifactsButton.SetActive(false);
                }

                artifactsCanvas.SetActive(true);


                active_tab = "three";

				artifactsCanvas.transform.DOLocalMoveY(972, 0.2F).SetEase (Ease.OutQuad);
                crewCanvas.transform.localPosition = new Vector3(crewCanvas.transform.localPosition.x, posY, crewCanvas.transform.localPosition.z);
                deckCanvas.transform.localPosition = new Vector3(deckCanvas.transform.localPosition.x, posY, deckCanvas.transform.localPosition.z);
                eventCanvas.transform.localPosition = new Vector3(eventCanvas.transform.localPosition.x, posY, eventCanvas.transform.localPosition.z);
                damageLayer.transform.localPosition = new Vector3(-1000, damageLayer.transform.localPosition.y, damageLayer.transform.localPosition.z);

                buttons[0].gameObject.GetComponent<Image>().sprite = normalImages[0];
				buttons[1].gameObject.GetComponent<Image>().sprite = normalImages[1];
				buttons[2].gameObject.GetComponent<Image>().sprite = highlightImages[2];
				buttons[3].gameObject.GetComponent<Image>().sprite = normalImages[3];
				buttons[4].gameObject.GetComponent<Image>().sprite = normalImages[4];
            }
            else if (numButton == 3 && active_tab != "four")
            {
                active_tab = "four";

                eventCanvas.transform.DOLocalMoveY(972, 0.2F).SetEase(Ease.OutQuad);
                crewCanvas.transform.localPosition = new Vector3(crewCanvas.transform.localPosition.x, posY, crewCanvas.transform.localPosition.z);
                artifactsCanvas.transform.localPosition = new Vector3(artifactsCanvas.transform.localPosition.x, posY, artifactsCanvas.transform.localPosition.z);
                deckCanvas.transform.localPosition = new Vector3(deckCanvas.transform.localPosition.x, posY, deckCanvas.transform.localPosition.z);
                damageLayer.transform.localPosition = new Vector3(-1000, damageLayer.transform.localPosition.y, damageLayer.transform.localPosition.z);

                buttons[0].gameObject.GetComponent<Image>().sprite = normalImages[0];
                buttons[1].gameObject.GetComponent<Image>().sprite = normalImages[1];
                buttons[2].gameObject.GetComponent<Image>().sprite = normalImages[2];
                buttons[3].gameObject.GetComponent<Image>().sprite = highlightImages[3];
                buttons[4].gameObject.GetComponent<Image>().sprite = normalImages[4];
            }
            else if(numButton == 4 && active_tab != "five")
            {
                // Tab 4 has no panel of its own. Opening it only lowers every panel, moves the
                // damage layer aside and highlights button 4.
                active_tab = "five";

                crewCanvas.transform.localPosition = new Vector3(crewCanvas.transform.localPosition.x, posY, crewCanvas.transform.localPosition.z);
                artifactsCanvas.transform.localPosition = new Vector3(artifactsCanvas.transform.localPosition.x, posY, artifactsCanvas.transform.localPosition.z);
                deckCanvas.transform.localPosition = new Vector3(deckCanvas.transform.localPosition.x, posY, deckCanvas.transform.localPosition.z);
                eventCanvas.transform.localPosition = new Vector3(eventCanvas.transform.localPosition.x, posY, eventCanvas.transform.localPosition.z);
                damageLayer.transform.localPosition = new Vector3(-1000, damageLayer.transform.localPosition.y, damageLayer.transform.localPosition.z);

                buttons[0].gameObject.GetComponent<Image>().sprite = normalImages[0];
                buttons[1].gameObject.GetComponent<Image>().sprite = normalImages[1];
                buttons[2].gameObject.GetComponent<Image>().sprite = normalImages[2];
                buttons[3].gameObject.GetComponent<Image>().sprite = normalImages[3];
                buttons[4].gameObject.GetComponent<Image>().sprite = highlightImages[4];
            }
            else if(numButton == 99 || (numButton ==0 && active_tab == "one") || (numButton == 1 && active_tab == "two") || (numButton == 2 && active_tab =="three") || (numButton == 3 && active_tab == "four") || (numButton == 4 && active_tab == "five")){

				// This is the close branch, shared by code 99 and a repeated click on the open
				// tab. Every panel drops to posY, the damage layer returns to x 0 and no button
				// stays highlighted.
				active_tab = "none";
                deckCanvas.transform.localPosition = new Vector3(deckCanvas.transform.localPosition.x, posY, deckCanvas.transform.localPosition.z);
                crewCanvas.transform.localPosition = new Vector3(crewCanvas.transform.localPosition.x, posY, crewCanvas.transform.localPosition.z);
                artifactsCanvas.transform.localPosition = new Vector3(artifactsCanvas.transform.localPosition.x, posY, artifactsCanvas.transform.localPosition.z);
                eventCanvas.transform.localPosition = new Vector3(eventCanvas.transform.localPosition.x, posY, eventCanvas.transform.localPosition.z);
                damageLayer.transform.localPosition = new Vector3(0, damageLayer.transform.localPosition.y, damageLayer.transform.localPosition.z);

                buttons[0].gameObject.GetComponent<Image>().sprite = normalImages[0];
				buttons[1].gameObject.GetComponent<Image>().sprite = normalImages[1];
				buttons[2].gameObject.GetComponent<Image>().sprite = normalImages[2];
				buttons[3].gameObject.GetComponent<Image>().sprite = normalImages[3];
				buttons[4].gameObject.GetComponent<Image>().sprite = normalImages[4];
			}
		}
    }

	/// <summary>
	/// Blocks clicks in two ways: through the menuTouchable check in ClickButton and by making all
	/// five buttons non-interactable. Calling it before Start would fail on the empty button array.
	/// </summary>
	public void SetMenuTouchable(bool flag){

		menuTouchable = flag;

        if (flag)
        {
            for (int i = 0; i < TABS_NUMBER; i++)
            {
                buttons[i].interactable = true;
            }
        }
        else
        {
            for(int i = 0; i < TABS_NUMBER; i++)
            {
                buttons[i].interactable = false;
            }
        }
	}

	/// <summary>
	/// Closes every tab without going through ClickButton. It ignores menuTouchable, leaves the
	/// button sprites and the artifacts canvas's active state as they were, and does not reset the
	/// flag positions. It also kills running tweens so that no panel keeps sliding up after the
	/// snap.
	/// </summary>
	public void CloseMenu(){

		active_tab = "none";

        deckCanvas.transform.DOKill();
        crewCanvas.transform.DOKill();
        artifactsCanvas.transform.DOKill();
        eventCanvas.transform.DOKill();
        deckCanvas.transform.localPosition = new Vector3(deckCanvas.transform.localPosition.x, posY, deckCanvas.transform.localPosition.z);
        crewCanvas.transform.localPosition = new Vector3(crewCanvas.transform.localPosition.x, posY, crewCanvas.transform.localPosition.z);
        artifactsCanvas.transform.localPosition = new Vector3(artifactsCanvas.transform.localPosition.x, posY, artifactsCanvas.transform.localPosition.z);
        eventCanvas.transform.localPosition = new Vector3(eventCanvas.transform.localPosition.x, posY, eventCanvas.transform.localPosition.z);
        damageLayer.transform.localPosition = new Vector3(0, damageLayer.transform.localPosition.y, damageLayer.transform.localPosition.z);
	}

    /// <summary>
    /// Hides all three "new" markers regardless of which tab is open.
    /// </summary>
    public void Reset()
    {
        newCaptainButton.SetActive(false);
        newCrewButton.SetActive(false);
        newArtifactsButton.SetActive(false);
    }
}
