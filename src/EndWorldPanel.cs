/*
 * Shows the end-of-world comic panel and steps through its pages. OnEnable pauses the game on this
 * panel and hides the other in-game UI. It also fills localized story texts for the finished comic
 * and the next one, picks appearances, and creates a motionless player puppet. Update advances
 * through Ending, ComicCover, NextComic and Hidden on Submit; the later pages wait until their
 * animator state is past 90%. Hidden either starts the next world or returns to the main menu, and
 * once the Hidden animation plays it saves, unpauses, restores the UI, and removes the panel and
 * puppet.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndWorldPanel : MonoBehaviour
{
    public enum ActivePage
    {
        Ending,
        ComicCover,
        NextComic,
        Hidden
    }

    public Animator animator;
    public UIButtons buttons;
    public List<Text> endingStoryTexts;
    public List<Text> newComicStoryTexts;
    public Text endingDialogText;
    public Text endingStoryTextB;

    /// <summary>
    /// Static, so it is set from outside before the panel is shown; 0 hides the boss image.
    /// </summary>
    [HideInInspector]
    public static int bossNumber;

    public ChooseAppearance bossAppearance;
    public ChooseAppearance theEndAppearance;
    public ChooseAppearance enemyPanelAppearance;

    public bool isGoingToNextWorld;

    [HideInInspector]
    public int comicNumber;
    [HideInInspector]
    public ActivePage activePage;

    private LanguageManager languageManager;
    private GameObject puppet;

    private bool isGoingToMainMenu;

    void OnEnable()
    {
        languageManager = LanguageManager.Instance;
        GameMaster.gm.Pause(gameObject);
        GameMaster.gm.inGameUi.bossVictoryGui.SetActive(false);
        GameMaster.gm.inGameUi.legendsGui.SetActive(false);
        GameplayTools.InGameUI(false, false, false);
        animator.SetTrigger("Show");
        buttons.DeactivateAllButtons();
        buttons.SetSideButton(buttons.RightButtons[0], "Continue", 0);
        buttons.DisableButtonComponent(buttons.RightButtons[0]);

        activePage = ActivePage.Ending;
        comicNumber = World.FindInstance().worldIndex;
        // Keys follow the world index, e.g. world 0 gives Ending.Comic0.StoryText0,
        // Ending.Comic0.StoryText1 and so on.
        for (int i = 0; i < endingStoryTexts.Count; i++)
        {
            endingStoryTexts[i].text = languageManager.GetTextValue("Ending.Comic" + comicNumber
                                                                        + ".StoryText" + i);
        }

        for (int i = 0; i < newComicStoryTexts.Count; i++)
        {
            // The next comic uses the following index, e.g. PlayGamePanel.Comic1.StoryText0 after
            // world 0.
            newComicStoryTexts[i].text = languageManager.GetTextValue("PlayGamePanel.Comic" + (comicNumber + 1)
                                                                          + ".StoryText" + i);
        }
        // The integer range excludes its top, so comic 0 picks 3, 4 or 5 and comic 1 picks 6, 7 or
        // 8.
        enemyPanelAppearance.SetAppearance(Random.Range(3 * (comicNumber + 1),
                                                              3 + 3 * (comicNumber + 1)));

        comicNumber = World.FindInstance().worldIndex;
        // Kept so it can be mirrored between pages and destroyed when the panel closes.
        puppet = GameData.FindInstance().sessionData.player.CreatePuppet();
        GameData.FindInstance().sessionData.player.StartCoroutine(
            GameData.FindInstance().sessionData.player.MotionlessPuppet(puppet, false));

        bossAppearance.GetComponent<Image>().enabled = bossNumber != 0;

        bossAppearance.SetAppearance(bossNumber);
    }

    void Update()
    {
        switch (activePage)
        {
            case ActivePage.Ending:
                if (Input.GetButtonDown("Submit"))
                {
                    activePage = ActivePage.ComicCover;

                    animator.SetTrigger("Next_01");
                }
                break;
            case ActivePage.ComicCover:

                if (Input.GetButtonDown("Submit"))
                {
                    // Submit is ignored until the NextComic animation is over 90% played, so quick
                    // presses cannot skip pages.
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("NextComic"))
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9f)
                        {
                            activePage = ActivePage.NextComic;
                            animator.SetTrigger("Next_02");
                            // Mirrors the puppet on x when the next comic is shown.
                            puppet.transform.localScale = new Vector3(
                                -1f * puppet.transform.localScale.x, puppet.transform.localScale.y,
                                puppet.transform.localScale.z);
                        }
                    }
                }
                break;
            case ActivePage.NextComic:
                if (Input.GetButtonDown("Submit"))
                {
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("NextComic02"))
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9f)
                        {
                            activePage = ActivePage.Hidden;
                            animator.SetTrigger("Hide");

                            // Only world 0 continues to another world; every other world ends at
                            // the main menu.
                            if (World.FindInstance().worldIndex == 0)
                            {
                                isGoingToNextWorld = true;
                            }
                            else
                            {
                                isGoingToMainMenu = true;
                            }
                        }
                    }
                }
                break;
            case ActivePage.Hidden:
                if (isGoingToNextWorld)
                {
                    // Flags are cleared before acting so each transition runs once, while this
                    // case keeps running each frame.
                    isGoingToNextWorld = false;
                    World.FindInstance().worldIndex++;
                    World.FindInstance().worldSubIndex = 0;
                    World.additiveElementsLoaded = false;
                    World.FindInstance().GoToNextWorld();
                    buttons.DeactivateAllButtons();
                }
                if (isGoingToMainMenu)
                {
                    isGoingToMainMenu = false;
                    GameplayTools.CleanGame();
                    GameData.FindInstance().sessionData.player.ResetPlayer();
                    SceneManager.LoadScene("MainMenu");
                    // Passing true finds the MainMenu even while it is inactive, so it can be
                    // switched on.
                    MainMenu mainMenu = UIRoot.Get.transform.GetComponentInChildren<MainMenu>(true);
                    mainMenu.gameObject.SetActive(true);
                    mainMenu.GoToMainMenu();
                }
                // Teardown waits for the Hidden animator state, and the game is stored before
                // unpausing.
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
                {
                    GameData.FindInstance().Store();
                    GameMaster.gm.UnPause();
                    GameplayTools.InGameUI(true, true, true);
                    gameObject.SetActive(false);
                    Destroy(puppet);
                }
                break;
        }
    }
}
