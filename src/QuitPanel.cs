using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// A quit confirmation panel. On enable it sets the Back and Select side buttons and localizes its
/// texts, with the question chosen by which panel came before. Yes quits the application from the
/// main menu; from anywhere else it reports and saves the session, cleans the game and reloads the
/// "MainMenu" scene. No, Cancel and Back all return through `mainMenu.Back`.
/// </summary>
public class QuitPanel : MonoBehaviour
{
    public MainMenu mainMenu;
    public Button yesButton;
    public Text titleText;
    public Text questionText;
    public Text yesText;
    public Text noText;

    /// <summary>
    /// `Start` runs only on the first activation, so these two buttons are activated once.
    /// </summary>
    void Start()
    {
        mainMenu.buttons.ActiveButton(mainMenu.buttons.LeftButtons[0]);
        mainMenu.buttons.ActiveButton(mainMenu.buttons.RightButtons[0]);
    }

    void Update()
    {
        if (Input.GetButtonDown("Cancel"))
            mainMenu.Back(gameObject);
    }

    void OnEnable()
    {
        mainMenu.buttons.DeactivateButton(mainMenu.buttons.LeftButtons[1]);
        mainMenu.buttons.DeactivateButton(mainMenu.buttons.RightButtons[1]);
        mainMenu.buttons.SetSideButton(mainMenu.buttons.LeftButtons[0], "Back", 1);
        mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0], "Select", 0);
        // Select is shown but its Button component is disabled, leaving the panel's own Yes and No
        // buttons to take the choice.
        mainMenu.buttons.DisableButtonComponent(mainMenu.buttons.RightButtons[0]);

        mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(delegate { mainMenu.Back(gameObject);});

        titleText.text = mainMenu.languageManager.GetTextValue("MainMenu.Quit");
        questionText.text = mainMenu.languageManager.GetTextValue(mainMenu.formerPanel == MainMenu.Panel.Main ? "MainMenu.Quit.Text" : "MainMenu.Quit.ToMenu");
        yesText.text = mainMenu.languageManager.GetTextValue("MainMenu.Quit.Yes");
        noText.text = mainMenu.languageManager.GetTextValue("MainMenu.Quit.No");
        HighlightFirstButton();
    }

    public void HighlightFirstButton() {
        // The Yes button is selected in the event system, so controller input starts on it.
        MyControllerManager.Get.GetComponent<UnityEngine.EventSystems.EventSystem>().SetSelectedGameObject(yesButton.gameObject);
        yesButton.GetComponent<Animator>().SetTrigger("Highlighted");
    }


    public void YesButton()
    {
        if (mainMenu.formerPanel == MainMenu.Panel.Main)
        {
            Application.Quit();
        }
        else {
            GameMaster.gm.ReportSession("PlayerQuit");
            // The game data is stored before `CleanGame` and the scene load, so the session is
            // saved first.
            GameData.FindInstance().Store();
            GameplayTools.CleanGame();
            mainMenu.GoToMainMenu();
            GameMaster.gm.UnPause();
            gameObject.SetActive(false);
            SceneManager.LoadScene("MainMenu");
        }
    }

    public void NoButton()
    {
        mainMenu.Back(gameObject);
    }
}
