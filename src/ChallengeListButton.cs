/*
 * Shows one challenge in a list: its localized name, description and reward, plus a "current /
 * required" progress line and fill bar. The progress values come from the session stats or the
 * overall hero stats, depending on the challenge. Start finds the MainMenu under the UI root and
 * fills every field once. RefreshProgress can be called later to redraw the progress and to switch
 * the completed marker. relatedChallenge must be assigned before Start runs, because every field
 * is built from it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeListButton : MonoBehaviour
{
    public Text nameText;
    public Text descriptionText;
    public Text rewardText;
    public Text progresText;
    public Image progresBarImage;
    public Image completeMarkerImage;
    [HideInInspector]
    public GameData.Challenge relatedChallenge;


    private MainMenu mainMenu;

    void Start()
    {
        // FillTextFields reads mainMenu.languageManager, so this lookup must come first.
        mainMenu = UIRoot.Get.transform.GetComponentInChildren<MainMenu>();
        FillTextFields();
    }

    void Update()
    {

    }

    private void FillTextFields()
    {
        nameText.text = mainMenu.languageManager.GetTextValue("Challenge." + relatedChallenge.name);
        descriptionText.text = mainMenu.languageManager.GetTextValue("Challenge." + relatedChallenge.name + ".Description");
        rewardText.text = mainMenu.languageManager.GetTextValue("Challenge." + relatedChallenge.name + ".Reward");

        // A challenge finished this session shows localized "completed" text instead of numbers,
        // and the bar's parent object is hidden.
        if (!relatedChallenge.hadBeenCompletedThisSession)
        {
            // isSessionBased picks the stat source. For example, a stat of 7 with requiredValue 20
            // shows "7 / 20".
            progresText.text = ((relatedChallenge.isSessionBased ? GameData.FindInstance().sessionData.heroStats.statsValues[(int)relatedChallenge.relatedStat] : GameData.FindInstance().heroStats.statsValues[(int)relatedChallenge.relatedStat]).ToString() + " / " + relatedChallenge.requiredValue.ToString());
            // The float cast avoids integer division: 7 / 20 gives 0.35 rather than 0. Values
            // above the requirement go past 1, and Image clamps fillAmount to 0..1.
            progresBarImage.fillAmount = (relatedChallenge.isSessionBased ? (float)GameData.FindInstance().sessionData.heroStats.statsValues[(int)relatedChallenge.relatedStat] : (float)GameData.FindInstance().heroStats.statsValues[(int)relatedChallenge.relatedStat]) / relatedChallenge.requiredValue;
        }
        else
        {
            progresText.text = mainMenu.languageManager.GetTextValue("Challenge.Completed");
            // Overflow keeps the longer completed text on one line instead of wrapping it.
            progresText.horizontalOverflow = HorizontalWrapMode.Overflow;
            progresBarImage.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike FillTextFields, this always writes numbers and does not look at
    /// hadBeenCompletedThisSession. It also shows the marker whenever isCompleted is true.
    /// </summary>
    public void RefreshProgress()
    {
        progresText.text = (relatedChallenge.isSessionBased ? GameData.FindInstance().sessionData.heroStats.statsValues[(int)relatedChallenge.relatedStat].ToString() : GameData.FindInstance().heroStats.statsValues[(int)relatedChallenge.relatedStat].ToString()) + " / " + relatedChallenge.requiredValue;
        progresBarImage.fillAmount = (relatedChallenge.isSessionBased ? (float)GameData.FindInstance().sessionData.heroStats.statsValues[(int)relatedChallenge.relatedStat] : (float)GameData.FindInstance().heroStats.statsValues[(int)relatedChallenge.relatedStat]) / relatedChallenge.requiredValue;

        completeMarkerImage.gameObject.SetActive(relatedChallenge.isCompleted);
    }
}
