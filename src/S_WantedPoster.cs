/*
 * Drives one wanted poster in the tavern, either a small poster in the selection list or the
 * enlarged poster on the boss screen. A small poster sets itself up in Start and takes its unlock
 * level from the tavern's title data or from built-in defaults. It then decides whether it can be
 * selected and raises OnPosterDataSet, which S_TavernController counts. The big poster is
 * configured by ShowBossPoster through SetupPoster(int) and, when logged in, waits for
 * OnPlayfabDataReceived before filling in its level. Selecting a small poster hands its id and
 * position to the controller, which animates the big poster with MakePosterBig and
 * MakePosterSmall.
 */
using DG.Tweening;
using Global;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class S_WantedPoster : MonoBehaviour
{
    public delegate void PosterDataSet();
    public static event PosterDataSet OnPosterDataSet;
    /// <summary>
    /// An id of -1 makes Start skip setup, leaving the poster to be configured later through
    /// SetupPoster(int); ids 0 to 2 have built-in unlock levels.
    /// </summary>
    public int id;
    private Image posterImage;
    private Text textDeadOrAlive;
    private Text textName;
    private Text textSurname;
    private Text textReward;
    private Text textLevel;
    private GameObject cross;
    public Button selectBossButton;

    private S_TavernController tavernController;
    private int unlockableLevel;

    /// <summary>
    /// True for list posters; only these raise OnPosterDataSet and get a selectable button.
    /// </summary>
    private bool isSmallPoster;

    void Start()
    {
        // Relies on the controller having renamed its object to "Tavern".
        tavernController = GameObject.Find("Tavern").GetComponent<S_TavernController>();
        if (id != -1)
            SetupPoster();
    }

    void SetupPoster()
    {
        isSmallPoster = true;
        selectBossButton = gameObject.transform.Find("SelectBossButton").GetComponent<Button>();
        selectBossButton.onClick.AddListener(() => {SelectBoss();});
        // Fixed child layout: child 0 holds the poster image, and child 1 holds, in order, the
        // dead-or-alive, name, surname, reward and level texts.
        posterImage = gameObject.transform.GetChild(0).GetComponent<Image>();
        posterImage.sprite = S_TavernController.posterDictionary["poster_" + id];
        textDeadOrAlive = gameObject.transform.GetChild(1).GetChild(0).GetComponent<Text>();
        textName = gameObject.transform.GetChild(1).GetChild(1).GetComponent<Text>();
        textSurname = gameObject.transform.GetChild(1).GetChild(2).GetComponent<Text>();
        textReward = gameObject.transform.GetChild(1).GetChild(3).GetComponent<Text>();
        textLevel = gameObject.transform.GetChild(1).GetChild(4).GetComponent<Text>();
        cross = gameObject.transform.Find("Cross").gameObject;

        textDeadOrAlive.text = LM.GetText(GlobalConstants.T_TAVERN, 0);
        textName.text = LM.GetText(GlobalConstants.T_SHICHIBUKAI_NAMES, id);
        textSurname.text = LM.GetText(GlobalConstants.T_SHICHIBUKAI_SURNAMES, id);
        textReward.text = GlobalVariables.bossEventPointsReward.ToString();

        SetupLevel();
    }

    /// <summary>
    /// Reconfigures the big poster for the given boss each time it is opened, keeping the selection
    /// button disabled and the defeat cross hidden.
    /// </summary>
    public void SetupPoster(int _id)
    {
        isSmallPoster = false;
        tavernController = GameObject.Find("Tavern").GetComponent<S_TavernController>();
        id = _id;
        selectBossButton = gameObject.transform.Find("SelectBossButton").GetComponent<Button>();
        selectBossButton.interactable = false;
        posterImage = gameObject.transform.GetChild(0).GetComponent<Image>();
        posterImage.sprite = S_TavernController.posterDictionary["poster_"+ id];
        textDeadOrAlive = gameObject.transform.GetChild(1).GetChild(0).GetComponent<Text>();
        textName = gameObject.transform.GetChild(1).GetChild(1).GetComponent<Text>();
        textSurname = gameObject.transform.GetChild(1).GetChild(2).GetComponent<Text>();
        textReward = gameObject.transform.GetChild(1).GetChild(3).GetComponent<Text>();
        textLevel = gameObject.transform.GetChild(1).GetChild(4).GetComponent<Text>();

        textDeadOrAlive.text = LM.GetText(GlobalConstants.T_TAVERN, 0);
        textName.text = LM.GetText(GlobalConstants.T_SHICHIBUKAI_NAMES, id);
        textSurname.text = LM.GetText(GlobalConstants.T_SHICHIBUKAI_SURNAMES, id);
        textReward.text = GlobalVariables.bossEventPointsReward.ToString();
        cross = gameObject.transform.Find("Cross").gameObject;
        cross.SetActive(false);

        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            // Removing before adding keeps a single subscription, even though this method runs
            // every time a poster is opened.
            S_TavernController.OnPlayfabDataReceived -= new S_TavernController.PlayfabDataReceived(SetupLevel);
            S_TavernController.OnPlayfabDataReceived += new S_TavernController.PlayfabDataReceived(SetupLevel);
        }
        else
        {
            SetupLevel();
        }

    }

    void SelectBoss()
    {
        tavernController.BossID = id;
        tavernController.ShowBossPoster(gameObject.transform.position);
    }

    void SetupLevel()
    {
        // Removes itself first, so the handler runs at most once per subscription.
        S_TavernController.OnPlayfabDataReceived -= new S_TavernController.PlayfabDataReceived(SetupLevel);
        if (tavernController.ServerDataRetrieved)
        {
            // Reads the title data entry named "shichibukai" plus the id, for example
            // "shichibukai1" for id 1; int.Parse throws if the value is not a whole number.
            unlockableLevel = int.Parse(tavernController.ServerResults.Data["shichibukai" + id.ToString()]);
        }
        else
        {
            // These defaults apply when no title data was retrieved; an id outside 0 to 2 keeps
            // the previous unlockableLevel.
            if (id == 0)
                unlockableLevel = 25;
            else if (id == 1)
                unlockableLevel = 125;
            else if (id == 2)
                unlockableLevel = 225;
        }
        textLevel.text = LM.GetText(GlobalConstants.T_TAVERN, 4) + " " + unlockableLevel.ToString();
        if (isSmallPoster)
            SetupInteractability();
        else
            selectBossButton.interactable = false;
    }

    public void SetupInteractability()
    {
        // Starts from a locked look: the button is disabled and its image fully opaque.
        selectBossButton.interactable = false;
        Color _alpha = selectBossButton.GetComponent<Image>().color;
        _alpha.a = 1;
        selectBossButton.GetComponent<Image>().color = _alpha;
        // Any status other than 2 hides the cross; for status 2 the cross keeps whatever state the
        // scene gave it.
        if (S_TavernController.BossesStatus[id] != 2)
        {
            cross.SetActive(false);
        }

        bool selectable = false;
        // For example, at world level 130 the boss with level 125 is selectable unless it is
        // already defeated (status 2), while at level 100 it is not.
        if (LevelController.worldLevel >= unlockableLevel && S_TavernController.BossesStatus[id] != 2)
        {
            selectable = true;
        }
        if (selectable)
        {
            selectBossButton.interactable = true;
            // When selectable, the button's image is made fully transparent, so the opaque overlay
            // disappears.
            _alpha.a = 0;
            selectBossButton.GetComponent<Image>().color = _alpha;
        }
        // Raised whether or not the poster is selectable, since the controller only counts the
        // reports.
        if (OnPosterDataSet != null)
            OnPosterDataSet();
    }

    public void MakePosterBig(Vector3 _origin, Vector3 _end)
    {
        selectBossButton.interactable = false;
        // Starts at a third of full size at the small poster's world position, then grows to 1 and
        // moves to the local _end over 0.5 s.
        gameObject.transform.localScale = new Vector3(0.33f, 0.33f, 1);
        gameObject.transform.position = _origin;
        gameObject.transform.DOScale(1, 0.5f).SetEase(Ease.Linear);
        gameObject.transform.DOLocalMove(_end, 0.5f);
    }

    public void MakePosterSmall(Vector3 _origin, Vector3 _end)
    {
        // Shrinks back to 0.33 and moves to the world position _end over 0.5 s.
        gameObject.transform.DOScale(0.33f, 0.5f).SetEase(Ease.Linear);
        gameObject.transform.DOMove(_end, 0.5f);
    }

    private void OnDestroy()
    {
        // The big poster can still be subscribed when it is destroyed, and the static event would
        // otherwise call into it.
        S_TavernController.OnPlayfabDataReceived -= new S_TavernController.PlayfabDataReceived(SetupLevel);
    }
}
