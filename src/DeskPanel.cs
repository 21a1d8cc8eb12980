/*
 * Runs the main-menu desk, which has a Comics page and a Handbook page. Update polls input to
 * switch pages, swap the selected comic, open the handbook or leave. Leaving goes through the
 * Hidden page: with goingToStartGame it opens the play-game panel with the selected comic,
 * otherwise it plays the hide animation and returns to the main menu once the animator reaches
 * Desk_Hidden. isOnTop gates all input and is cleared whenever a child panel or the exit takes
 * over; JumpToTop restores it together with the side buttons and texts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeskPanel : MonoBehaviour
{
  public MainMenu mainMenu;
  public Animator anim;
  public ActivePage activePage;
  public List<Comic> comicsList;
  /// <summary>
  /// Index of the selected comic. It persists across enables, so reopening the desk keeps the last
  /// choice.
  /// </summary>
  private int iComic;

  public bool goingToStartGame;

  private GameObject playGame;
  private HandbookPanel handbookPanel;

  public CanvasGroup handbookVisibility;

  private GameObject puppet;
  public bool isPuppetActual;

  public GameObject[] arrows;

  public Text tipTitle;
  public Text tipText;
  public int numberOfTips;

  public Text handbookCoverText1;
  public Text handbookCoverText2;

  public Text handbookCoverSubtitleUpper;
  public Text handbookCoverSubtitleLower;

  [System.Serializable]
  public class Comic
  {
    public GameObject comicGraphicGameObject;
    public bool isUnlocked;
    public GameObject lockGraphicGameObject;

    private void UnlockComic()
    {
      isUnlocked = true;
      lockGraphicGameObject.SetActive(false);
    }
  }

  public enum ActivePage { Handbook, Comics, Hidden }

  [HideInInspector]
  // don't let player go to next panel when in smaller panels (eg. handbook)
  public bool isOnTop = true;

  private void Start()
  {
    playGame = UIRoot.Get.transform.GetComponentInChildren<PlayGamePanel>(true).gameObject;

    mainMenu.DisplayScore();
  }

  private void Update()
  {
    // go back to main menu with cancel
    if (Input.GetButtonDown("Cancel") && isOnTop)
    {
      BackButton();
    }

    // FSM to check which page is active to perform relevant actions
    switch (activePage)
    {
      case ActivePage.Comics:
        if (Input.GetButtonDown("MenuAdditionalAction") && isOnTop)
        {
          SwapComic();
        }

        anim.SetBool("Comics", true);
        anim.SetBool("Handbook", false);
        arrows[0].SetActive(true);
        arrows[1].SetActive(false);

        // goingToStartGame lets StartGameButton go through the same unlock check. A locked comic
        // leaves the flag set and nothing happens.
        if ((Input.GetButtonDown("Submit") || goingToStartGame))
        {
          if (comicsList[iComic].isUnlocked)
          {
            SetActivePage(ActivePage.Hidden);
            goingToStartGame = true;
          }
        }

        break;

      case ActivePage.Handbook:
        anim.SetBool("Comics", false);
        anim.SetBool("Handbook", true);
        if (isOnTop)
        {
          arrows[1].SetActive(true);
          arrows[0].SetActive(false);
        }

        if (Input.GetButtonDown("Submit") && !handbookPanel.gameObject.activeInHierarchy)
        {
          OpenHandbook();
        }

        // Closing the handbook needs isOnTop back, which OpenHandbook clears. Once the handbook
        // animator reaches a closing or hidden state, the panel is turned off and the desk cover
        // and arrows return.
        if (handbookPanel.gameObject.activeInHierarchy && isOnTop)
        {
          if (handbookPanel.anim.GetCurrentAnimatorStateInfo(0).IsName("Handbook_CloseMid") ||
              handbookPanel.anim.GetCurrentAnimatorStateInfo(0).IsName("Handbook_Hidden"))
          {
            handbookPanel.gameObject.SetActive(false);
            handbookVisibility.alpha = 1;
            arrows[1].SetActive(true);
            arrows[0].SetActive(false);
          }
        }

        break;

      case ActivePage.Hidden:
        anim.SetBool("Comics", false);
        anim.SetBool("Handbook", false);
        arrows[1].SetActive(false);
        arrows[0].SetActive(false);

        if (goingToStartGame)
        {
          if (playGame == null)
          {
            playGame = UIRoot.Get.transform.GetComponentInChildren<PlayGamePanel>(true).gameObject;
          }

          // The active-panel check limits setting the comic number and activating the panel to one
          // pass, while the Hidden page keeps running every frame.
          if (!playGame.activeInHierarchy)
          {
            playGame.GetComponent<PlayGamePanel>().comicNumber = iComic;
            playGame.SetActive(true);
            Destroy(puppet);
          }
        }
        else
        {
            // Fired every frame on this page until the Desk_Hidden check below returns to the main
            // menu.
            anim.SetTrigger("Hide");
        }
        // Blocks all input, so pages can no longer change once leaving has started.
        isOnTop = false;

        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Desk_Hidden"))
        {
          mainMenu.Back(gameObject);
          Destroy(puppet);
        }

        break;
    }

    // A raw axis to the left moves from Comics to Handbook and to the right moves back; holding it
    // just repeats the same switch.
    if (Input.GetAxisRaw("HorizontalMenu") < 0 && activePage == ActivePage.Comics && isOnTop)
    {
      SetActivePage(ActivePage.Handbook);
    }

    if (Input.GetAxisRaw("HorizontalMenu") > 0 && activePage == ActivePage.Handbook && isOnTop)
    {
      SetActivePage(ActivePage.Comics);
    }

    if (isOnTop)
    {
      mainMenu.DisplayScore();

      if (activePage == ActivePage.Comics)
      {
        // Side buttons are rebuilt every frame while on top, so the Swap button follows the active
        // page.
        mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[1], "Swap", 3, "R");
        // SetSideButton clears the button's listeners first, so this keeps a single registration.
        mainMenu.buttons.RightButtons[1].GetComponent<Button>().onClick.AddListener(SwapComic);
      }
      else
      {
        mainMenu.buttons.DeactivateButton(mainMenu.buttons.RightButtons[1]);
      }
    }
    // update puppet visuals
    if (!isPuppetActual && isOnTop)
    {
      // Clearing isPuppetActual, as OnEnable does, destroys the old hero puppet and builds a new
      // one on the next frame the desk is on top.
      Destroy(puppet);
      puppet = GameData.FindInstance().sessionData.player.CreatePuppet();

      GameData.FindInstance().sessionData.player.
        StartCoroutine(GameData.FindInstance().sessionData.player.MotionlessPuppet(puppet, false));
      isPuppetActual = true;
    }
  }

  public void OpenHandbook()
  {
    // Opens only from the Handbook page. Hiding the desk cover and arrows and clearing isOnTop
    // hands input over to the handbook panel.
    if (activePage == ActivePage.Handbook)
    {
      arrows[1].SetActive(false);
      arrows[0].SetActive(false);
      handbookPanel.gameObject.SetActive(true);
      isOnTop = false;
      handbookVisibility.alpha = 0;
    }
  }

  private void SwapComic()
  {
    if (isOnTop)
    {
      // Wraps around: with three comics the index goes from 2 back to 0. Afterwards only the
      // chosen comic's graphic stays visible.
      iComic += 1;
      if (iComic >= comicsList.Count)
      {
        iComic = 0;
      }

      foreach (var c in comicsList)
      {
        c.comicGraphicGameObject.SetActive(false);
      }
      comicsList[iComic].comicGraphicGameObject.SetActive(true);
    }
  }

  private void BackButton()
  {
    // Closes the handbook if it is open, then leaves through the Hidden page, which returns to the
    // main menu unless goingToStartGame is set.
    if (handbookPanel.gameObject.activeInHierarchy)
    {
      handbookPanel.gameObject.SetActive(false);
    }

    SetActivePage(ActivePage.Hidden);
  }

  public void OnEnable()
  {
    // Fetched here because Update and BackButton read handbookPanel, and OnEnable runs before the
    // first Update.
    handbookPanel = UIRoot.Get.transform.GetComponentInChildren<HandbookPanel>(true);

    // reset internals
    JumpToTop();
    anim.SetBool("Handbook", false);
    anim.SetBool("Comics", false);
    SetActivePage(ActivePage.Comics);
    goingToStartGame = false;
    foreach (var c in comicsList)
    {
      c.comicGraphicGameObject.SetActive(false);
    }
    // Needs a non-empty comicsList.
    comicsList[iComic].comicGraphicGameObject.SetActive(true);
    isPuppetActual = false;
  }

  // will place player on top of panel
  public void JumpToTop()
  {
    // Restores input focus and rebuilds the side buttons, the arrow labels, a random tip and the
    // handbook cover texts.
    isOnTop = true;

    mainMenu.DisplayScore();
    mainMenu.buttons.DeactivateAllButtons();
    mainMenu.SetFormerPanel(MainMenu.Panel.Main);

    arrows[0].GetComponentInChildren<Text>(true).text = mainMenu.languageManager.
      GetTextValue("MainMenu.Desk.UpgradeHero");
    arrows[1].GetComponentInChildren<Text>(true).text = mainMenu.languageManager.
      GetTextValue("MainMenu.Desk.PlayGame");

    mainMenu.buttons.SetSideButton(mainMenu.buttons.LeftButtons[0], "Back", 1);
    mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(BackButton);
    mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0], "Select", 0);
    mainMenu.buttons.DisableButtonComponent(mainMenu.buttons.RightButtons[0]);
    mainMenu.buttons.SetSideButton(mainMenu.buttons.LeftButtons[1], "Navigate", 4);
    mainMenu.buttons.DisableButtonComponent(mainMenu.buttons.LeftButtons[1]);

    // randomize tip text
    var ic = Random.Range(1, numberOfTips + 1);
    // Integer Range excludes its upper bound, so the tip number runs from 1 to numberOfTips; with
    // 5 tips the key is one of Tip1 to Tip5.
    tipTitle.text = mainMenu.languageManager.GetTextValue("MainMenu.Desk.TipTitle") + " #" + ic;
    tipText.text = mainMenu.languageManager.GetTextValue("MainMenu.Desk.Tip" + ic);

    // randomize cover message
    handbookCoverText1.text = mainMenu.languageManager.GetTextValue("MainMenu.Desk.HandbookCover1");
    string cover2 = mainMenu.languageManager.GetTextValue("MainMenu.Desk.HandbookCover2");
    // "#n" becomes that stored stat value plus one, or 1 when there is no GameData instance.
    cover2 = cover2.Replace("#n", ((GameData.FindInstance() != null) ? GameData.FindInstance().heroStats.statsValues[40] + 1 : 1).ToString());
    handbookCoverText2.text = cover2;

    handbookCoverSubtitleUpper.text = mainMenu.languageManager.GetTextValue("MainMenu.Desk.HandbookCover.SubTitle1");
    handbookCoverSubtitleLower.text = mainMenu.languageManager.GetTextValue("MainMenu.Desk.HandbookCover.SubTitle2");
  }

  public void SetActivePage(int page)
  {
    // Integer overload for UI events: 0 is Handbook, 1 is Comics and 2 is Hidden.
    SetActivePage((ActivePage) page);
  }

  public void SetActivePage(ActivePage page)
  {
    // set active button and selectable colour accordingly
    activePage = page;
    // Only the button of the active page is interactable.
    transform.FindInHierarchy("Comics").GetComponent<Button>().interactable = activePage == ActivePage.Comics;
    transform.FindInHierarchy("HandBook").GetComponent<Button>().interactable = activePage == ActivePage.Handbook;
  }

  public void GoToHandbook()
  {
    SetActivePage(ActivePage.Handbook);
    UIRoot.Get.transform.GetComponentInChildren<HandbookPanel>(true).gameObject.SetActive(true);
    // Unlike OpenHandbook, this leaves the cover and arrows unchanged and highlights the
    // handbook's first skill button.
    GameplayTools.HighlightFirstButton(handbookPanel.firstSkillButton);
    isOnTop = false;
  }

  public void StartGameButton()
  {
    // Only sets the flag; Update starts the game only if the selected comic is unlocked.
    if (activePage == ActivePage.Comics)
    {
      goingToStartGame = true;
    }
  }
}
