/*
 * Drives a lock icon tied to one challenge, chosen in the inspector by ChallengeType. The enum's
 * integer value indexes GameData's challenge array. Initialize runs lazily from Start or from
 * RefreshChallengeLock, whichever comes first, so a refresh before Start still has its references.
 * RefreshChallengeLock first marks the challenge unlocked if the linked skill button's parameter
 * is above zero, then colors the icon. ChallengeDescription writes the challenge into the
 * UpgradeHeroUI info panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeLockButton : MonoBehaviour
{
    public GameData.ChallengeType relatedChallengeType;
    [HideInInspector]
    public GameData.Challenge relatedChallenge;
    private UpgradeHeroUI upgradeHero;
    public Image lockImage;
    public GameObject unlockButton;
    /// <summary>
    /// Guards Initialize so the UI lookup and the challenge fetch happen only once.
    /// </summary>
    private bool isInitialized = false;

    void Start()
    {
        Initialize();
    }

    void Update()
    {

    }

    private void Initialize()
    {
        if (!isInitialized)
        {
            isInitialized = true;
            upgradeHero = UIRoot.Get.transform.GetComponentInChildren<UpgradeHeroUI>();
            relatedChallenge = GameData.FindInstance().challenges[(int)relatedChallengeType];
        }
    }

    public void RefreshChallengeLock()
    {
        Initialize();
        CheckIfUnlocked();
        // Red means unlocked and grey means locked; the green set just below for a completed
        // challenge overrides both.
        lockImage.color = relatedChallenge.isUnlocked ? new Color(1f, 0f, 0f, 1f) : new Color(0.3f, 0.3f, 0.3f, 1f);
        if (relatedChallenge.isCompleted)
        {
            lockImage.color = new Color(0f, 1f, 0f, 1f);
        }
    }

    public void ChallengeDescription()
    {
        // Shows the info panel by enabling the text's parent, then blanks all four fields before
        // writing the challenge's own text.
        upgradeHero.currentInfoText.transform.parent.gameObject.SetActive(true);
        upgradeHero.description.text = string.Empty;
        upgradeHero.skillName.text = string.Empty;
        upgradeHero.currentInfoText.text = string.Empty;
        upgradeHero.costInfoText.text = string.Empty;
        upgradeHero.description.text = upgradeHero.languageManager.GetTextValue("Challenge." + relatedChallenge.name + ".Description");
        upgradeHero.skillName.text = upgradeHero.languageManager.GetTextValue("Challenge." + relatedChallenge.name);
        // Unfinished challenges show "current / required" from the session or global stats, picked
        // the same way as in the challenge list.
        upgradeHero.currentInfoText.text =  !relatedChallenge.isCompleted ? ((relatedChallenge.isSessionBased ? GameData.FindInstance().sessionData.heroStats.statsValues[(int)relatedChallenge.relatedStat] : GameData.FindInstance().heroStats.statsValues[(int)relatedChallenge.relatedStat]).ToString() + " / " + relatedChallenge.requiredValue.ToString()) : "Already finished";
    }

    public void CheckIfUnlocked()
    {
        // unlockButton is optional; when it is null nothing changes. This only ever sets
        // isUnlocked to true and never back to false.
        if (unlockButton && GameData.FindInstance().playerParameters[(int)unlockButton.GetComponent<SkillboxButton>().buttonParameter].value > 0)
        {
            relatedChallenge.isUnlocked = true;
        }
    }
}
