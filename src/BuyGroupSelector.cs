/*
 * Shows a fan of five quantity buttons (1, 10, 25, 100, 1000) beside either the captain or the
 * crew buy button, and applies the chosen quantity to the CrewManager. Awake finds every button
 * and label by fixed child positions in the prefab hierarchy. Start registers the object for
 * resets and wires all click listeners. Clicking a base button stores the mode and tweens the fan
 * open at that base. Picking a quantity sends it to both buy counts, updates both labels and parks
 * the fan off-screen.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
/// <summary>
/// Esta clase está fuertemente acoplada a la estructura de los prefab: "base_captain y base_crew"
/// de su objeto padre y a la estructura del prefab "GRUPO BOTONES"
/// el Script debe estar en "BUY_GROUP_SELECTOR" del prefab "GRUPO BOTONES"
/// </summary>
public class BuyGroupSelector : MonoBehaviour, IReseteable
{
    public enum MODE
    {
        CAPTAIN,
        CREW
    }

    /// <summary>
    /// These are resolved only by hierarchy position in Awake, so reordering siblings in the parent
    /// prefab silently picks a different object or throws.
    /// </summary>
    Button base_captain;
    Button base_crew;
    Button button_1;
    Button button_10;
    Button button_25;
    Button button_100;
    Button button_1000;
    Text captainNumberText;
    Text crewNumberText;
    MODE mode;


    CrewManager cm;

    void Awake()
    {
        // The captain button is at parent child 2 → 0 → 1 and the crew button at parent child 0 →
        // 0 → 2; GetChild throws if any index is out of range.
        base_captain = this.transform.parent.GetChild(2).GetChild(0).GetChild(1).GetComponent<Button>();
        base_crew = this.transform.parent.GetChild(0).GetChild(0).GetChild(2).GetComponent<Button>();
        // The five quantity buttons must be the first five children in ascending order, because
        // the click handlers assume index 0 means 1 and index 4 means 1000.
        button_1 = transform.GetChild(0).GetComponent<Button>();
        button_10 = transform.GetChild(1).GetComponent<Button>();
        button_25 = transform.GetChild(2).GetComponent<Button>();
        button_100 = transform.GetChild(3).GetComponent<Button>();
        button_1000 = transform.GetChild(4).GetComponent<Button>();
        // Each base button needs a child named "numberText" with a Text; otherwise Find returns
        // null and GetComponent throws.
        captainNumberText = base_captain.transform.Find("numberText").GetComponent<Text>();
        crewNumberText = base_crew.transform.Find("numberText").GetComponent<Text>();
    }

    // Use this for initialization
    void Start()
    {
        // Adds this object to DataManager's reset list, so Reset runs whenever that list is reset.
        DataManager.ReseteableObjects.Add(this);
        // cm is assigned only here, so the click handlers and Reset depend on Start having run.
        cm = GlobalReferences.crewManager;
        SetClickEvents();
    }

    public void SetMode(MODE newMode)
    {
        mode = newMode;
    }

    public void AnimateFlags()
    {
        // Collapsing first places the fan at the current base and restarts the tweens from zero,
        // instead of from wherever an earlier animation stopped.
        ResetFlagAnimations();

        // The higher sorting order draws the open fan above nearby UI; both reset methods lower it
        // back to 1.
        button_1.transform.parent.GetComponent<Canvas>().sortingOrder = 10;

        // Appended tweens run one after another, 0.05 s each, so the fan takes 0.25 s to open; the
        // buttons end up 70 units apart, from 0 to 280.
        Sequence s = DOTween.Sequence();
        s.Append(button_1.transform.DOLocalMoveY(0, 0.05f))
            .Append(button_10.transform.DOLocalMoveY(70, 0.05f))
            .Append(button_25.transform.DOLocalMoveY(140, 0.05f))
            .Append(button_100.transform.DOLocalMoveY(210, 0.05f))
            .Append(button_1000.transform.DOLocalMoveY(280, 0.05f));
    }

    private void ResetFlagAnimations()
    {
        button_1.transform.parent.GetComponent<Canvas>().sortingOrder = 1;

        // The container moves in world space onto the base button, so the local Y targets in
        // AnimateFlags are measured from that base.
        if (mode == MODE.CAPTAIN)
            button_1.transform.parent.transform.position = base_captain.transform.position;
        else
            button_1.transform.parent.transform.position = base_crew.transform.position;

        button_1.gameObject.transform.localPosition = Vector3.zero;
        button_10.gameObject.transform.localPosition = Vector3.zero;
        button_25.gameObject.transform.localPosition = Vector3.zero;
        button_100.gameObject.transform.localPosition = Vector3.zero;
        button_1000.gameObject.transform.localPosition = Vector3.zero;
    }

    public void ResetFlagPositions()
    {
        button_1.transform.parent.GetComponent<Canvas>().sortingOrder = 1;

        // Moving the container to world Y -2000 hides the fan without deactivating it;
        // AnimateFlags brings it back by moving it onto a base button.
        button_1.transform.parent.transform.position = new Vector3(0, -2000, 0);

        button_1.gameObject.transform.localPosition = Vector3.zero;
        button_10.gameObject.transform.localPosition = Vector3.zero;
        button_25.gameObject.transform.localPosition = Vector3.zero;
        button_100.gameObject.transform.localPosition = Vector3.zero;
        button_1000.gameObject.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Listeners are added rather than replaced, so they fire once per registration; the only call
    /// is from Start.
    /// </summary>
    private void SetClickEvents()
    {
        base_captain.onClick.AddListener(() =>
        {
            OnButtonClicked(MODE.CAPTAIN);
        });

        base_crew.onClick.AddListener(() =>
        {
            OnButtonClicked(MODE.CREW);
        });

        button_1.onClick.AddListener(() =>
        {
            OnCountSelected(1, "x 1");
        });

        button_10.onClick.AddListener(() =>
        {
            OnCountSelected(10, "x 10");
        });

        button_25.onClick.AddListener(() =>
        {
            OnCountSelected(25, "x 25");
        });

        button_100.onClick.AddListener(() =>
        {
            OnCountSelected(100, "x 100");
        });

        button_1000.onClick.AddListener(() =>
        {
            OnCountSelected(1000, "x 1000");
        });
    }

    /// <summary>
    /// The parameter shadows the field; SetMode writes the field before ResetFlagAnimations reads
    /// it to pick the base.
    /// </summary>
    private void OnButtonClicked(MODE mode)
    {
        SetMode(mode);
        AnimateFlags();
    }

    private void OnCountSelected(int count, string text)
    {
        //Passed to crewManager
        ResetFlagPositions();
        cm.SetBuyCount(count);
        cm.SetBuyCountCaptain(count);
        captainNumberText.text = text;
        crewNumberText.text = text;
    }

    #region Interface Methods
    /// <summary>
    /// Restores the starting state: fan hidden, both counts 1, both labels "x 1".
    /// </summary>
    public void Reset()
    {
        ResetFlagPositions();
        cm.SetBuyCount(1);
        cm.SetBuyCountCaptain(1);
        captainNumberText.text = "x 1";
        crewNumberText.text = "x 1";
    }
    #endregion
}
