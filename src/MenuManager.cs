/*
 * Drives the in-game menu: it opens and closes a menu panel, pauses the game while the panel is
 * open, and shows one of four tabs (control, level, report, info) at a time. Awake caches the
 * DataManager on the root, the input component and the first enabled, active Player above the data
 * manager's player, then shows the info tab and pauses if the panel starts active. Update copies
 * DataManager.LevelLoaded once and lets the M key toggle the menu, while a coroutine started in
 * Start ends the lesson after DataManager.Instance.LessonDuration seconds. Every open or close
 * goes through SetOpen, which keeps the panel, input, player, audio and time scale in step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{

    //The UI GameObject that is the parent of the buttons and other elements (including the mouse sensitivity)
    [System.NonSerialized] public bool LevelLoaded;
    [SerializeField] private GameObject _menu;

    //Button for toggling the UI (this button must always be available)
    [SerializeField] private Button _menuToggle;

    //The message that is displayed on the screen
    [SerializeField] private Text _messageText;

    /// <summary>
    /// Found by name in Awake and hidden there when the menu panel starts active.
    /// </summary>
    [System.NonSerialized] public GameObject mVoorMenu;

    [System.NonSerialized] public bool firstClick;

    /// <summary>
    /// These tab and button references are looked up again by name in every Activate...Tab call, so
    /// they hold whatever was found by the last such call.
    /// </summary>
    private GameObject controlTab;
    private GameObject reportTab;
    private GameObject levelTab;
    private GameObject infoTab;
    private GameObject controlButton;
    private GameObject reportButton;
    private GameObject levelButton;
    private GameObject infoButton;
    private DataManager dataManager;

    //The component that contains the boolean of whether the mouse is free or not
    private KeyboardMouseInput keyboardMouseInput;

    private Player player;
    private GameObject inactivePanel;

    /// <summary>
    /// Set in Awake with no check for an existing instance, so the last MenuManager to wake is the
    /// one other code reaches.
    /// </summary>
    public static MenuManager Instance { get; private set; }

    //Whether the menu is open or not
    public bool Paused { get; private set; }

    //Called when the game is started
    private void Awake()
    {
        Instance = this;
        // Each FindChild here needs a direct child with exactly this name, since .gameObject is
        // read straight from the result.
        inactivePanel = transform.FindChild("InactivePanel").gameObject;
        mVoorMenu = transform.FindChild("MVoorMenu").gameObject;

        // DataManager must sit on the root of this hierarchy and its player field must already be
        // set, because the line below dereferences both.
        dataManager = transform.root.GetComponent<DataManager>();
        keyboardMouseInput = dataManager.player.transform.GetComponentInParent<KeyboardMouseInput>();

        //Add toggle to the toggle button's onClick event listeners
        if (_menuToggle != null)
        {
            // The button goes through Toggle, which still checks LevelLoaded, so it does nothing
            // until the level has loaded.
            _menuToggle.onClick.AddListener(Toggle);
        }

        //Find the local player and store it
        Player[] players = dataManager.player.transform.GetComponentsInParent<Player>(false);
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].enabled && players[i].gameObject.activeInHierarchy)
            {
                player = players[i];
                break;
            }
        }
        // The info tab is the default view; if the panel is already active in the scene the game
        // starts paused, and since LevelLoaded is false here it cannot be closed until the level
        // reports it has loaded.
        ActivateInfoTab();
        LevelLoaded = false;
        if (_menu.activeSelf)
        {
            mVoorMenu.SetActive(false);
            SetOpen(true);
        }
    }

    void Start()
    {
        // WaitForSeconds runs on scaled time, so with Time.timeScale at 0 while the menu is open
        // the lesson timer stands still; for example a 600-second lesson with 60 seconds spent in
        // the menu ends about 660 real seconds after start.
        StartCoroutine(LevelTimer());
    }

    private void Update()
    {
        if (!firstClick)
            firstClick = true;
        
        // The local LevelLoaded is copied from DataManager once, when the level has loaded. After
        // that, anything that clears it (LevelEnd, EndOfOefenTerrein) is never undone here.
        if (DataManager.LevelLoaded && once && !LevelLoaded)
        {
            LevelLoaded = true;
            once = false;
        }

        // The M key toggles the menu and then switches to the control tab, whether the menu was
        // opening or closing.
        if (Input.GetKeyDown(KeyCode.M) && LevelLoaded && firstClick)
        {
            if (once)
                once = false;
            Toggle();
            ActivateControlTab();
        }
    }
    bool once = true;

    /// <summary>
    /// Opens the report without setting DataManager.LevelFinished, unlike LevelEnd; clearing
    /// LevelLoaded keeps the menu from being closed afterwards.
    /// </summary>
    public void EndOfOefenTerrein()
    {
        LevelLoaded = false;
        SetOpen(true);
        ActivateReportTab();
    }

    /// <summary>
    /// Leaves LevelLoaded as it is, so the player can close this menu again with the toggle button
    /// or M.
    /// </summary>
    public void NextLevelOefenTerrein()
    {
        SetOpen(true);
        ActivateLevelTab();
    }

    public IEnumerator LevelTimer()
    {
        yield return new WaitForSeconds(DataManager.Instance.LessonDuration);
        SetMessage("De tijd is om! Je hebt deze module afgerond. Je kunt terug naar de portal.");
        LevelEnd();
    }

    public void LevelEnd()
    {
        // Clearing LevelLoaded locks the menu open, and LevelFinished is set before
        // ActivateReportTab runs EvaluateResults.
        LevelLoaded = false;
        DataManager.LevelFinished = true;
        SetOpen(true);
        ActivateReportTab();
    }

    /// <summary>
    /// Shows the control tab and makes its button non-interactable, so the current tab's button
    /// cannot be pressed while every other tab's button stays usable; the other three Activate
    /// methods follow the same pattern for their own tab.
    /// </summary>
    public void ActivateControlTab()
    {
        if (_menu != null)
        {
            controlTab = _menu.transform.FindChild("ControlTab").gameObject;
            reportTab = _menu.transform.FindChild("ReportTab").gameObject;
            levelTab = _menu.transform.FindChild("LevelTab").gameObject;
            infoTab = _menu.transform.FindChild("InfoTab").gameObject;

            controlButton = _menu.transform.FindChild("ControlButton").gameObject;
            levelButton = _menu.transform.FindChild("LevelButton").gameObject;
            reportButton = _menu.transform.FindChild("ReportButton").gameObject;
            infoButton = _menu.transform.FindChild("InfoButton").gameObject;

            if (controlTab != null)
            {
                controlTab.SetActive(true);
                controlButton.GetComponent<Button>().interactable = false;
            }

            if (levelTab != null)
            {
                levelTab.SetActive(false);
                levelButton.GetComponent<Button>().interactable = true;
            }

            if (reportTab != null)
            {
                reportTab.SetActive(false);
                reportButton.GetComponent<Button>().interactable = true;
            }

            if (infoTab != null)
            {
                infoTab.SetActive(false);
                infoButton.GetComponent<Button>().interactable = true;
            }
        }
    }

    public void ActivateLevelTab()
    {
        if (_menu != null)
        {
            controlTab = _menu.transform.FindChild("ControlTab").gameObject;
            reportTab = _menu.transform.FindChild("ReportTab").gameObject;
            levelTab = _menu.transform.FindChild("LevelTab").gameObject;
            infoTab = _menu.transform.FindChild("InfoTab").gameObject;

            controlButton = _menu.transform.FindChild("ControlButton").gameObject;
            levelButton = _menu.transform.FindChild("LevelButton").gameObject;
            reportButton = _menu.transform.FindChild("ReportButton").gameObject;
            infoButton = _menu.transform.FindChild("InfoButton").gameObject;

            if (controlTab != null)
            {
                controlTab.SetActive(false);
                controlButton.GetComponent<Button>().interactable = true;
            }

            if (levelTab != null)
            {
                levelTab.SetActive(true);
                // The floor-plan image is only swapped in when the bus instance exists and reports
                // the OefenTerrein scene.
                if (PlayerBusScript.BusInstance != null && PlayerBusScript.BusInstance.OefenTerreinScene)
                {
                    SetPlattegrondImage(levelTab.GetComponentInChildren<RawImage>());
                }
                levelButton.GetComponent<Button>().interactable = false;
            }

            if (reportTab != null)
            {
                reportTab.SetActive(false);
                reportButton.GetComponent<Button>().interactable = true;
            }

            if (infoTab != null)
            {
                infoTab.SetActive(false);
                infoButton.GetComponent<Button>().interactable = true;
            }
        }
    }

    public void ActivateReportTab()
    {
        if (_menu != null)
        {
            controlTab = _menu.transform.FindChild("ControlTab").gameObject;
            reportTab = _menu.transform.FindChild("ReportTab").gameObject;
            levelTab = _menu.transform.FindChild("LevelTab").gameObject;
            infoTab = _menu.transform.FindChild("InfoTab").gameObject;

            controlButton = _menu.transform.FindChild("ControlButton").gameObject;
            levelButton = _menu.transform.FindChild("LevelButton").gameObject;
            reportButton = _menu.transform.FindChild("ReportButton").gameObject;
            infoButton = _menu.transform.FindChild("InfoButton").gameObject;
            
            if (controlTab != null)
            {
                controlTab.SetActive(false);
                controlButton.GetComponent<Button>().interactable = true;
            }

            if (levelTab != null)
            {
                levelTab.SetActive(false);
                levelButton.GetComponent<Button>().interactable = true;
            }

            if (reportTab != null)
            {
                // Results are evaluated again every time the report tab is shown, before it
                // becomes visible.
                DataManager.Instance.EvaluateResults();
                reportTab.SetActive(true);
                reportButton.GetComponent<Button>().interactable = false;
            }

            if (infoTab != null)
            {
                infoTab.SetActive(false);
                infoButton.GetComponent<Button>().interactable = true;
            }
        }
    }

    public void ActivateInfoTab()
    {
        if (_menu != null)
        {
            controlTab = _menu.transform.FindChild("ControlTab").gameObject;
            reportTab = _menu.transform.FindChild("ReportTab").gameObject;
            levelTab = _menu.transform.FindChild("LevelTab").gameObject;
            infoTab = _menu.transform.FindChild("InfoTab").gameObject;

            controlButton = _menu.transform.FindChild("ControlButton").gameObject;
            levelButton = _menu.transform.FindChild("LevelButton").gameObject;
            reportButton = _menu.transform.FindChild("ReportButton").gameObject;
            infoButton = _menu.transform.FindChild("InfoButton").gameObject;

            if (controlTab != null)
            {
                controlTab.SetActive(false);
                controlButton.GetComponent<Button>().interactable = true;
            }

            if (levelTab != null)
            {
                levelTab.SetActive(false);
                levelButton.GetComponent<Button>().interactable = true;
            }

            if (reportTab != null)
            {
                reportTab.SetActive(false);
                reportButton.GetComponent<Button>().interactable = true;
            }

            if (infoTab != null)
            {
                infoTab.SetActive(true);
                infoButton.GetComponent<Button>().interactable = false;
            }
        }
    }

    /// <summary>
    /// The scene is reloaded by name, as a lesson that is not finished yet. The global pause state
    /// (time scale, audio) is released first, since the reload does not reset it.
    /// </summary>
    public void ResetScene()
    {
        DataManager.LevelFinished = false;
        SetOpen(false);
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
    //Making the UI visible or not
    public void SetVisible(bool visible)
    {
        // Only activates or hides the panel; unlike SetOpen it leaves time scale, audio, input,
        // player and Paused untouched.
        _menu.SetActive(visible);
    }

    //Toggle the UI open or closed
    public void Toggle()
    {

        //Only toggle when that's allowed
        if (!LevelLoaded)
            return;

        // Paused, not the panel's active state, decides the direction, so a SetVisible call in
        // between does not change what Toggle does next.
        SetOpen(!Paused);
    }

    //Set the message to be displayed in the UI
    public void SetMessage(string message)
    {
        if (_messageText != null)
        {
            _messageText.text = message;
        }
    }

    private void SetPlattegrondImage(RawImage image)
    {
        Texture texture = null;
        // Scenario indexes 0 to 5 map to textures Scenario2 to Scenario7, that is index plus two;
        // any other index, or a texture that Resources.Load cannot find, leaves the image's
        // current texture in place.
        switch (PylonManager.Instance.ScenarioIndex)
        {
            case 0:
                texture = Resources.Load<Texture>("Plattegrond/Scenario2");
                break;
            case 1:
                texture = Resources.Load<Texture>("Plattegrond/Scenario3");
                break;
            case 2:
                texture = Resources.Load<Texture>("Plattegrond/Scenario4");
                break;
            case 3:
                texture = Resources.Load<Texture>("Plattegrond/Scenario5");
                break;
            case 4:
                texture = Resources.Load<Texture>("Plattegrond/Scenario6");
                break;
            case 5:
                texture = Resources.Load<Texture>("Plattegrond/Scenario7");
                break;
        }
        if (texture != null)
            image.texture = texture;
    }

    //Open or close the UI
    private void SetOpen(bool open)
    {

        // Every pause goes through here: opening freezes time, pauses audio and tells input and
        // player to stop, and closing sets all of them back.
        _menu.SetActive(open);

        //Let the keyboardMouse know whether it should control the mouse
        if (keyboardMouseInput != null)
            keyboardMouseInput.paused = open;

        //Let the player know whether it can play or not
        if (player != null)
        {
            player.Paused = open;
        }

        //Remember if the game is paused or not
        Paused = open;

        //Stop audio and make sure it cannot be heard while in a menu (some other games do still play during a pause menu)
        AudioListener.pause = open;

        //Actually pause the game
        Time.timeScale = (open) ? 0f : 1f;
    }
}
