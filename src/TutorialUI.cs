/*
 * Drives a tutorial popup whose text, title and looping video are swapped through an animator.
 * Callers queue content with FillInTextBoxAnim, and Update waits for the animator's "Hidden" state
 * before filling the panels from localization keys and setting "Visible" again. When the world is
 * not in tutorial mode, Update also runs a linear step sequence. If the stored step is Map and no
 * step is showing, it opens the window; pressing ShowMap while it shows removes blockades, reports
 * analytics, advances the step and saves it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;
using System;

public class TutorialUI : MonoBehaviour {
    /// <summary>
    /// Entries count up from 0, and NumSteps comes last, so it equals the number of real steps
    /// (12).
    /// </summary>
    public enum ContextualTutorialStep
    {
        Package = 0,
        Shop,
        HandbookTab1,
        HandbookTab2,
        HandbookTab3,
        HandbookTab4,
        HandbookTab5,
        HandbookTab6,
        HandbookTab7,
        FastTravel,
        OpenHandbook,
        ComicPlayGame,
        NumSteps
    }

    /// <summary>
    /// Kept in GameData.currentTutorialStep and advanced by one in DeactivateStep; NumSteps lies
    /// past every step that Update checks.
    /// </summary>
    public enum LinearTutorialStep
    {
        Initial,
        Map,
        NumSteps
    }

    public Text tutorialText;
    private Text tutorialTextPart1;
    private Text tutorialTextPart2;
    private Text title;
    private LanguageManager languageManager;
    private Transform textPanel01;
    private Transform textPanel02;

    [HideInInspector]
    public GameObject canvas;
    private Animator thisAnimator;
    /// <summary>
    /// Non-null means content is waiting for the "Hidden" state; Update clears it after filling the
    /// text.
    /// </summary>
    private string queuedLanguageKey = null;
    private string queuedLanguageKey2 = null;
    private string queuedTitleKey = null;
    private MovieTexture queuedVideoClip = null;
    private Texture2D queuedVideoStaticImage = null;
    [HideInInspector]
    public string previousTextSet;
    /// <summary>
    /// Reset to zero by ActivateStep and grows by frame time only while no step is showing.
    /// </summary>
    private float timeSinceTutorialWasActive = 0.0f;
    public float counter = 0;
    private bool isShowingTutorial = false;
    private MovieController movieController;

    public Animator doneAnimator;
 
    /// <summary>
    /// Caches UI parts by name. The first child is the canvas and starts hidden, and so does
    /// "TutorialInfo". Both panels hold a child named "Text_01", so the single text and the
    /// two-part text come from different panels.
    /// </summary>
    void Awake()
    {
        canvas = transform.GetChild(0).gameObject;
        canvas.SetActive(false);
        movieController = GetComponentInChildren<MovieController>(true);
        CommonTools.FindInHierarchy(transform, "TutorialInfo").gameObject.SetActive(false);
        textPanel01 = CommonTools.FindInHierarchy(transform, "TextPanel_01");
        textPanel02 = CommonTools.FindInHierarchy(transform, "TextPanel_02");
        title = CommonTools.FindInHierarchy(transform, "Title").GetComponent<Text>();
        tutorialText = CommonTools.FindInHierarchy(textPanel01, "Text_01").GetComponent<Text>();
        tutorialTextPart1 = CommonTools.FindInHierarchy(textPanel02, "Text_01").GetComponent<Text>();
        tutorialTextPart2 = CommonTools.FindInHierarchy(textPanel02, "Text_02").GetComponent<Text>();
        thisAnimator = GetComponentInChildren<Animator>(true);
    }
    
    void Start () {       
    }

    // Update is called once per frame
    void Update () {
        // Content is applied only in the "Hidden" state, so text and video change while the window
        // is off screen; "Visible" then brings it back.
        if (thisAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden") && queuedLanguageKey != null)
        {
            FillInTextBox();
            thisAnimator.SetBool("Visible", true);
            queuedLanguageKey = null;
            queuedLanguageKey2 = null;
        }
            
        // The linear steps run only when the world is not in its tutorial mode.
        if (!World.FindInstance().isTutorial) {
            if (isShowingTutorial) {
                // The Map step ends only while the window is up and the ShowMap button is held.
                if (GameData.FindInstance().currentTutorialStep == LinearTutorialStep.Map
                    && Input.GetButton("ShowMap"))
                {
                    foreach (BlockadeWall b in CommonTools.FindObjectsOfTypeInScene<BlockadeWall>(false))
                    {
                        b.DestroyBlockade();
                    }

                    // After the walls are destroyed, the path forgets its ignored vertices and
                    // rebuilds its colliders so its collision matches the cleared blockades.
                    Ferr2D_Path path = GameObject.Find("F2d_Blockades").GetComponent<Ferr2D_Path>();
                    path.ignoredCollisionVerts.Clear();
                    path.UpdateColliders();

                    DeactivateStep();

                }
                
            } else {        
                timeSinceTutorialWasActive += Time.deltaTime;
            
                // The timer only grows from zero, so this holds from the first frame with a
                // positive delta after the window closes.
                if (timeSinceTutorialWasActive > 0) {         
                    if (GameData.FindInstance().currentTutorialStep == LinearTutorialStep.Map)
                    {
                        // Adds a RoomClosing component to the object named "Comic_Text" each time
                        // the Map step opens.
                        GameObject.Find("Comic_Text").AddComponent<RoomClosing>();
                        ActivateStep();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides the window, then sends a "TutorialStep" event whose names and values pair up by list
    /// position. After that it advances and stores the step. The step is read before the increment,
    /// so the event names the step just finished.
    /// </summary>
    private void DeactivateStep()
    {
        HideWindow();
        isShowingTutorial = false;
        List<string> args = new List<string>();
        List<object> values = new List<object>();
        args.Add("Tutorial step");
        values.Add(GameData.FindInstance().currentTutorialStep);
        args.Add("Total time");
        values.Add((int) GameData.FindInstance().totalGameTime);
        args.Add("Session time");
        values.Add((int) GameData.FindInstance().sessionData.sessionTime);
        args.Add("Total deaths");
        values.Add(GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.PlayerDeaths]);
        args.Add("Levels visited");
        values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.LevelsVisited]);
        args.Add("Ink collected");
        values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.InkCollected]);
        args.Add("Ink dropped");
        values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.CurrentInk]);
        args.Add("Damage dealt");
        values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.DamageDealt]);
        args.Add("DPS");
        // Session damage divided by session seconds, giving damage per second; for example, 300
        // damage over 60 s gives 5.
        values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.DamageDealt] / GameData.FindInstance().sessionData.sessionTime);
        GameMaster.gm.ReportEvent("TutorialStep", args, values);
        GameData.FindInstance().currentTutorialStep++;
        GameData.FindInstance().Store();
    }
    private void ActivateStep()
    {
        ShowWindow();
        isShowingTutorial = true;
        timeSinceTutorialWasActive = 0.0f;
    }

    public void ShowWindow()
    {
        canvas.SetActive(true);
    }

    public void HideWindow()
    {
        thisAnimator.SetBool("Visible", false);
        doneAnimator.SetBool("Visible", false);
    }

    /// <summary>
    /// Only records the request, and the content appears once Update sees "Hidden". The done
    /// indicator is always hidden. If the animator's Visible flag is set, its "Update" trigger is
    /// set too.
    /// </summary>
    public void FillInTextBoxAnim(string languageKey, string languageKey2, string titleKey, MovieTexture videoClip, Texture2D videoStaticImage)
    {
        queuedLanguageKey = languageKey;
        queuedLanguageKey2 = languageKey2;
        queuedTitleKey = titleKey;
        queuedVideoClip = videoClip;
        queuedVideoStaticImage = videoStaticImage;
        doneAnimator.SetBool("Visible", false);
        if (thisAnimator.GetBool("Visible")) {
            thisAnimator.SetTrigger("Update");
        }
    }

    private void FillInTextBox()
    {
        // If the keys aren't in the dictionary, we probably have a trailing .Pad on our keys.
        if (!LanguageManager.Instance.HasKey(queuedLanguageKey))
        {
            queuedLanguageKey = queuedLanguageKey.Replace(".Pad", string.Empty);
        }
        // The second key gets the same ".Pad" fallback as the first.
        if (!LanguageManager.Instance.HasKey(queuedLanguageKey2))
        {
            queuedLanguageKey2 = queuedLanguageKey2.Replace(".Pad", string.Empty);
        }
        // A null or empty second key selects the single-text panel; otherwise both texts go to the
        // second panel's two fields.
        if (String.IsNullOrEmpty(queuedLanguageKey2))
        {
            tutorialText.text = LanguageManager.Instance.GetTextValue(queuedLanguageKey);
            textPanel01.gameObject.SetActive(true);
            textPanel02.gameObject.SetActive(false);
        }
        else
        {
            tutorialTextPart1.text = LanguageManager.Instance.GetTextValue(queuedLanguageKey);
            tutorialTextPart2.text = LanguageManager.Instance.GetTextValue(queuedLanguageKey2);
            textPanel01.gameObject.SetActive(false);
            textPanel02.gameObject.SetActive(true);
        }
        title.text = LanguageManager.Instance.GetTextValue(queuedTitleKey);
        (movieController.GetComponent<RawImage>().texture as MovieTexture).Stop();
        // The clip already on the raw image is stopped; the queued clip then takes its place,
        // loops and plays.
        movieController.GetComponent<RawImage>().texture = queuedVideoClip;
        (movieController.GetComponent<RawImage>().texture as MovieTexture).loop = true;
        queuedVideoClip.Play();
    }

    /// <summary>
    /// Storing NumSteps means Update never matches the Map step again on later frames.
    /// </summary>
    public void DisableTutorial()
    {
        HideWindow();
        GameData.FindInstance().currentTutorialStep = LinearTutorialStep.NumSteps;
        GameData.FindInstance().Store();
    }
}
