/*
 * Runs the main-menu options screen. Each setting row has previous/next handlers that step a
 * private index through a list with wrap-around, write the chosen value to the GameOptions or
 * GameData singletons or to the screen, and refresh the row's label. Start seeds the controls from
 * stored options, collects languages and resolutions, and on console platforms hides the first
 * content fragment and the share-info row, moves the rest up, and makes sound volume the first
 * button. SetDefaultTexts re-reads every localized label and runs again after a language change,
 * so the whole panel switches together. Both reset actions go through confirmPanel, and Cancel
 * goes back unless that panel is showing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using UnityEngine.EventSystems;

public class OptionsPanel : MonoBehaviour
{
    /// <summary>
    /// Supplies languageManager, the shared side buttons, Back and HideScore.
    /// </summary>
    public MainMenu mainMenu;
    /// <summary>
    /// Assigned from mainMenu.buttons in OnEnable; the rest of the class reads mainMenu.buttons
    /// directly.
    /// </summary>
    public UIButtons buttons;
    /// <summary>
    /// Its active state decides whether Update reacts to Cancel, and both reset rows reuse its yes
    /// button.
    /// </summary>
    public ConfirmPanel confirmPanel;
    /// <summary>
    /// Start reads indices 0 to 3 on console platforms, so at least four entries are needed there.
    /// </summary>
    public GameObject[] contentFragments;

    //Texts
    public Text titleText;
    public Text videoText;
    public Text audioText;
    public Text gameplayText;
    public Text resolutionButtonText;
    public Text fullscreenButtonText;
    public Text soundVolumeButtonText;
    public Text musicVolumeButtonText;
    public Text languageButtonText;
    public Text damageNumberButtonText;
    public Text crosshairTypeButtonText;
    public Text crosshairSizeButtonText;
    public Text crosshairColorButtonText;
    public Text shareInformationButtonText;
    public Text resetProgressButtonText;
    public Text resetTutorialButtonText;

    //Resolution
    private int iResolution = 0;
    /// <summary>
    /// Copy of Screen.resolutions made in Start; ChangeResolution indexes into it, so it must run
    /// after Start.
    /// </summary>
    private List<Resolution> resolutionsList;
    public Text actualResolution;

    //Graphic quality
    enum QualityLevel {  Low, High, NumLevels };
    /// <summary>
    /// Stored in GameOptions.visualQuality as an int, and its enum name builds a localization key,
    /// for example "OptionsPanel.QualityLevel.High". NumLevels counts the levels and is not a level
    /// itself.
    /// </summary>
    QualityLevel qualityLevel;
    public Text qualityValueText;
    public Text graphicQualityText;

    //Sound
    public List<Slider> voulmeSliders;
    public AudioClip testAudioClip;
    /// <summary>
    /// Set by the plus, minus and click handlers so the next ChangeVolume or ChangeMusicVolume call
    /// applies even when the slider is not the selected object; cleared once applied.
    /// </summary>
    public bool sliderChanged;

    //Language
    public List<SmartCultureInfo> supportedLanguages;
    /// <summary>
    /// Index into supportedLanguages used by ChangeLanguage.
    /// </summary>
    private int iLanguages = 0;
    public Text languageText;

    //Damage number
    public Toggle hitNumberToggle;

    //Crosshair
    private int iCrosshairType = 0;
    /// <summary>
    /// The label shows the index plus one with a leading "0", so index 2 reads "03".
    /// </summary>
    public List<Sprite> possibleCrosshairs;
    public Image crosshairImage;
    public Text crosshairText;

    //Crosshair size and Color
    private int iCrosshairSize;
    public Text crosshairSizeText;
    private int iCrosshairColor = 0;
    public List<Color> possibleCrosshairColors;
    public Image chosenColor;

    //Share Info Flag
    public Text shareInfoFieldValueText;
    /// <summary>
    /// Moves only through 1 to 3 once changed, and is cast to GameData.StatsSharingFlag.
    /// </summary>
    private int iShareInfoValue = 0;

    /// <summary>
    /// Tracked here, starting true, and passed to every Screen.SetResolution call in this class.
    /// </summary>
    private bool fullscreen = true;
    private bool hitNumberState = true;
    /// <summary>
    /// When true, SetDefaultTexts turns the music row into a placeholder.
    /// </summary>
    public bool disableMusicButton = true;

    /// <summary>
    /// Button that HighlightFirstButton selects; both OnEnable and Start choose it by platform.
    /// </summary>
    private GameObject firstButtonGameObject;

    // Start is called before the first frame update
    void Start()
    {
        // Hidden first so Update's Cancel check can act.
        confirmPanel.gameObject.SetActive(false);

        // Appends to the serialized list, so the list must exist before Start runs.
        foreach (var language in mainMenu.languageManager.GetSupportedLanguages())
        {
            Debug.Log(language);
            supportedLanguages.Add(language);
        }

        mainMenu.buttons.ActiveButton(mainMenu.buttons.LeftButtons[0]);
        mainMenu.buttons.ActiveButton(mainMenu.buttons.RightButtons[0]);
        mainMenu.buttons.SetSideButton(mainMenu.buttons.LeftButtons[0], "Back", 1);
        // SetSideButton removes the button's listeners first, so this replaces OnEnable's, and
        // one click calls Back once.
        mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(() => mainMenu.Back(this.gameObject));
        mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0], "Select", 0);
        // The Select button stays visible but its component is disabled.
        mainMenu.buttons.DisableButtonComponent(mainMenu.buttons.RightButtons[0]);


        // The label starts as the display's current resolution, while iResolution stays 0. So the
        // first Plus step shows entry 1 of the list and the first Minus step shows the last entry.
        resolutionsList = GetSystemResolution();
        actualResolution.text = Screen.currentResolution.width + "x" + Screen.currentResolution.height;

        // hitNumberState mirrors the stored value so that ToogleDamageNumbers flips from it.
        hitNumberState = GameOptions.FindInstance().GetHitNumberToogle();
        hitNumberToggle.isOn = hitNumberState;
        chosenColor.color = GameOptions.FindInstance().GetCrosshairColor();
        crosshairImage.color = GameOptions.FindInstance().GetCrosshairColor();

        //Select first button
        HighlightFirstButton();

        //quality
        qualityLevel = (QualityLevel)GameOptions.FindInstance().visualQuality;

        //Share Information
        shareInfoFieldValueText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.ShareInformation." + GameData.FindInstance().statsSharingFlag);


        // Must come after qualityLevel is read, because SetDefaultTexts builds the quality label
        // key from it.
        SetDefaultTexts();

        // Gives the confirm panel a reference back to this panel.
        confirmPanel.optionsPanel = this;

        // HighlightFirstButton above already used the value set in OnEnable, which Unity runs
        // before Start; this line re-derives the same choice.
        firstButtonGameObject = resolutionButtonText.transform.parent.gameObject;
        if (Application.isConsolePlatform)
        {
            contentFragments[0].SetActive(false);
            // With fragment 0 hidden, the later fragments shift up (85 units for fragment 1, 40
            // for fragments 2 and 3) to close the gap.
            contentFragments[1].transform.position += new Vector3(0, 85f, 0);
            contentFragments[2].transform.position += new Vector3(0, 40f, 0);
            contentFragments[3].transform.position += new Vector3(0, 40f, 0);

            // The share-info row is hidden and both reset buttons move up 55 units into its place.
            shareInfoFieldValueText.transform.parent.gameObject.SetActive(false);
            resetProgressButtonText.transform.parent.position += new Vector3(0, 55f, 0);
            resetTutorialButtonText.transform.parent.position += new Vector3(0, 55f, 0);
            firstButtonGameObject = soundVolumeButtonText.transform.parent.gameObject;
        }
    }

    /// <summary>
    /// Re-reads every label from languageManager using "OptionsPanel" keys, and also resets both
    /// sliders from the stored volumes. Start, OnEnable and ChangeLanguage all call it, so it must
    /// give the same result on repeated calls.
    /// </summary>
    private void SetDefaultTexts()
    {
        //Main texts
        titleText.text = mainMenu.languageManager.GetTextValue("OptionsPanel");
        videoText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.Video");
        audioText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.Audio");
        gameplayText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.Gameplay");

        //Buttons
        //resolution
        resolutionButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.Resolution");
        //Crosshair texts
        crosshairText.text = "0" + GameOptions.FindInstance().GetCrosshairTypeAsNumber();
        // The size label key is "OptionsPanel." plus whatever GameOptions.GetCrosshairSize
        // returns.
        crosshairSizeText.text = mainMenu.languageManager.GetTextValue("OptionsPanel." + GameOptions.FindInstance().GetCrosshairSize());

        //fullScreen
        fullscreenButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.Fullscreen");

        //sound
        soundVolumeButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.SoundVolume");
        musicVolumeButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.MusicVolume");
        // Sliders use ten times the stored volume, so 0.7 shows as 7; ChangeVolume divides by ten
        // to go back.
        voulmeSliders[0].value = GameOptions.FindInstance().userSoundModifier * 10;
        voulmeSliders[1].value = GameMaster.gm.musicManager.userMusicVolume * 10;

        if (disableMusicButton)
        {
            // Only the Button component is disabled, so the row can't be clicked. The slider is
            // hidden, and the "TempText" child found by name under the row is shown instead.
            musicVolumeButtonText.GetComponentInParent<Button>().enabled = false;
            voulmeSliders[1].gameObject.SetActive(false);
            CommonTools.FindInHierarchy(musicVolumeButtonText.transform.parent, "TempText").gameObject.SetActive(true);
        }
        //language
        languageButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.Language");
        // Key for the current language's display name in the active language.
        languageText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.Language.CurrentLanguageName");
        //Damage number        
        damageNumberButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.DamageNumber");
        //Crosshair
        crosshairTypeButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.CrosshairType");
        crosshairSizeButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.CrosshairSize");
        crosshairColorButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.CrosshairColor");
        crosshairColorButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.CrosshairColor");
        //Quality
        graphicQualityText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.GraphicQuality");
        // The enum name picks the key, for example Low gives "OptionsPanel.QualityLevel.Low".
        qualityValueText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.QualityLevel." + qualityLevel.ToString());

        //Share Information
        shareInformationButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.ShareInformation");
        // The flag's enum name selects the localized value text.
        shareInfoFieldValueText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.ShareInformation." + GameData.FindInstance().statsSharingFlag);

        //Reset
        resetProgressButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.ResetPlayer");
        resetTutorialButtonText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.RestartTutorial");
    }

    /// <summary>
    /// Runs every time the panel is shown, including once before the first Start, so side-button
    /// setup and labels are refreshed on each visit.
    /// </summary>
    private void OnEnable()
    {
        // Same platform choice as Start, since console builds hide the resolution row's fragment.
        firstButtonGameObject = Application.isConsolePlatform ? soundVolumeButtonText.transform.parent.gameObject : resolutionButtonText.transform.parent.gameObject;
        buttons = mainMenu.buttons;
        confirmPanel.gameObject.SetActive(false);

        // The second side button on each side is turned off while options are shown.
        mainMenu.buttons.DeactivateButton(mainMenu.buttons.LeftButtons[1]);
        mainMenu.buttons.DeactivateButton(mainMenu.buttons.RightButtons[1]);
        mainMenu.buttons.ActiveButton(mainMenu.buttons.RightButtons[0]);
        mainMenu.buttons.SetSideButton(mainMenu.buttons.LeftButtons[0], "Back", 1);
        mainMenu.buttons.DisableButtonComponent(mainMenu.buttons.RightButtons[0]);
        mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(() => mainMenu.Back(this.gameObject));
        mainMenu.HideScore();

        // Reloads labels and slider values from the stored options on each visit.
        SetDefaultTexts();
    }

    void Update()
    {
        // Ignored while the confirm panel is open, so Cancel there doesn't leave the options
        // screen.
        if (Input.GetButtonDown("Cancel") && !confirmPanel.gameObject.activeSelf)
        {
            mainMenu.Back(this.gameObject);
        }
    }

    public void HighlightFirstButton()
    {
        // Select sets the EventSystem selection, and the "Highlighted" trigger forces the visual
        // state; the button must have an Animator.
        firstButtonGameObject.GetComponent<Button>().Select();
        firstButtonGameObject.GetComponent<Animator>().SetTrigger("Highlighted");
    }

    //reolution
    List<Resolution> GetSystemResolution()
    {
        // Copies the platform's resolution list in the order Screen.resolutions gives it.
        List<Resolution> retorno = new List<Resolution>();

        var res = Screen.resolutions;
        foreach (var item in res)
        {
            retorno.Add(item);
        }

        return retorno;
    }

    /// <summary>
    /// Pointer-click entry: it does nothing while GameOptions.isUsingPad is set, so pad input only
    /// steps through PlusResolutionButton.
    /// </summary>
    public void PlusResolutionOnClick()
    {
        if (!GameOptions.FindInstance().isUsingPad)
        {
            ChangeResolution(false);
        }
    }

    public void PlusResolutionButton()
    {
        ChangeResolution(false);
    }

    public void MinusResolutionButton()
    {
        ChangeResolution(true);
    }

    /// <summary>
    /// Steps with wrap-around: with 5 entries, index 4 plus 1 becomes 0, and 0 minus 1 becomes 4.
    /// The new size is applied at once using the tracked fullscreen flag.
    /// </summary>
    public void ChangeResolution(bool goPrevious)
    {
        iResolution += goPrevious ? -1 : 1;
        if (iResolution >= resolutionsList.Count)
        {
            iResolution = 0;
        }

        if (iResolution < 0)
        {
            iResolution = resolutionsList.Count - 1;
        }

        actualResolution.text = resolutionsList[iResolution].width.ToString() + "x" + resolutionsList[iResolution].height.ToString();
        Screen.SetResolution(resolutionsList[iResolution].width, resolutionsList[iResolution].height, fullscreen);
    }

    //Graphic quality
    public void ChangeQualityLevel(bool goPrevious)
    {
        // Enum arithmetic: High (1) plus 1 reaches NumLevels and wraps to Low, and Low minus 1 is
        // below zero and wraps to High. Only GameOptions.visualQuality is written here.
        qualityLevel += goPrevious ? -1 : 1;
        if (qualityLevel == QualityLevel.NumLevels)
        {
            qualityLevel = 0;
        }

        if (qualityLevel < 0)
        {
            qualityLevel = (QualityLevel)((int)QualityLevel.NumLevels - 1);
        }

        Debug.Log(qualityLevel);

        GameOptions.FindInstance().visualQuality = (int)qualityLevel;
        qualityValueText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.QualityLevel." + qualityLevel.ToString());
    }

    //Fulscreen
    public void ChangeToggleStateWithButton(Toggle toggle)
    {
        // Flipping or forcing isOn lets the toggle's own listeners react to the change.
        toggle.isOn = !toggle.isOn;
    }

    public void FalseToggle(Toggle toggle)
    {
        toggle.isOn = false;
    }

    public void TrueToggle(Toggle toggle)
    {
        toggle.isOn = true;
    }


    /// <summary>
    /// Turning fullscreen on keeps the current window size (Screen.width/height); turning it off
    /// uses the display's current resolution.
    /// </summary>
    public void ToggleFullScreen()
    {
        fullscreen = !fullscreen;

        if (fullscreen)
        {
            Screen.SetResolution(Screen.width, Screen.height, fullscreen);
        }
        else
        {
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, fullscreen);
        }

    }

    //Sound Volume
    public void PlusSliderValue(Slider slider)
    {
        // The Slider clamps the value to its range; the flag lets the value-change handler apply
        // it and play the preview.
        slider.value += 1;
        sliderChanged = true;
    }

    public void MinusSliderValue(Slider slider)
    {
        slider.value -= 1;
        sliderChanged = true;
    }

    /// <summary>
    /// Flags the change and applies the sound slider's value right away.
    /// </summary>
    public void SliderClick()
    {
        sliderChanged = true;
        ChangeVolume(voulmeSliders[0]);
    }

    public void SliderMusicClick()
    {
        sliderChanged = true;
        ChangeMusicVolume(voulmeSliders[1]);
    }

    /// <summary>
    /// Acts only if a handler flagged a change or the slider is selected. So value changes made
    /// while it isn't selected, such as by SetDefaultTexts, don't save or play the preview. It
    /// always reads voulmeSliders[0], not the argument's value.
    /// </summary>
    public void ChangeVolume(Slider slider)
    {
        if (sliderChanged || EventSystem.current.currentSelectedGameObject == slider.gameObject)
        {
            sliderChanged = false;
            GameOptions.FindInstance().userSoundModifier = voulmeSliders[0].value / 10;
            Debug.Log(GameOptions.FindInstance().userSoundModifier + "   " + (voulmeSliders[0].value / 10));
            // Plays testAudioClip at the new volume as a preview; this object needs an
            // AudioSource.
            GetComponent<AudioSource>().volume = GameOptions.FindInstance().userSoundModifier;
            GetComponent<AudioSource>().clip = testAudioClip;
            GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Same gate as ChangeVolume for voulmeSliders[1], writing to the music manager with no
    /// preview.
    /// </summary>
    public void ChangeMusicVolume(Slider slider)
    {
        if (sliderChanged || EventSystem.current.currentSelectedGameObject == slider.gameObject)
        {
            sliderChanged = false;
            GameMaster.gm.musicManager.userMusicVolume = voulmeSliders[1].value / 10;
            Debug.Log(GameMaster.gm.musicManager.userMusicVolume + "   " + (voulmeSliders[1].value / 10));
        }
    }
    //Language
    public void PreviousLanguage()
    {
        ChangeLanguage(true);
    }

    public void NextLanguage()
    {
        ChangeLanguage(false);
    }

    /// <summary>
    /// Wraps like the other selectors, switches language by languageCode, sets the label from the
    /// englishName key, then re-localizes every label through SetDefaultTexts.
    /// </summary>
    public void ChangeLanguage(bool goPrevious)
    {
        iLanguages += goPrevious ? -1 : 1;
        if (iLanguages >= supportedLanguages.Count)
        {
            iLanguages = 0;
        }

        if (iLanguages < 0)
        {
            iLanguages = supportedLanguages.Count - 1;
        }

        mainMenu.languageManager.ChangeLanguage(supportedLanguages[iLanguages].languageCode);
        languageText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.Language." + supportedLanguages[iLanguages].englishName);

        SetDefaultTexts();
    }

    //Hit numbers
    public void ToogleDamageNumbers()
    {
        // Relies on hitNumberState matching the stored value, which Start sets.
        hitNumberState = !hitNumberState;
        GameOptions.FindInstance().toogleHitNumber = hitNumberState;
    }

    public void NextCrosshair()
    {
        ChangeCrosshairType(false);
    }
    public void PreviousCrosshair()
    {
        ChangeCrosshairType(true);
    }

    public void ChangeCrosshairType(bool goPrevious)
    {
        // Wraps through possibleCrosshairs and updates the preview sprite and number.
        // SetCrosshairType is also called after size and color changes to apply the stored
        // choices.
        iCrosshairType += goPrevious ? -1 : 1;
        if (iCrosshairType >= possibleCrosshairs.Count)
        {
            iCrosshairType = 0;
        }

        if (iCrosshairType < 0)
        {
            iCrosshairType = possibleCrosshairs.Count - 1;
        }

        crosshairImage.overrideSprite = possibleCrosshairs[iCrosshairType];
        crosshairText.text = "0" + (iCrosshairType + 1);
        GameOptions.FindInstance().crosshairType = iCrosshairType;
        GameOptions.FindInstance().SetCrosshairType();
    }

    //crosshair Size
    public void ChangeCrosshairSize(bool goPrevious)
    {
        // The preview is drawn at twice the stored size, so a size of 0.5 gives a scale of
        // (1,1,1).
        iCrosshairSize += goPrevious ? -1 : 1;
        if (iCrosshairSize >= GameOptions.FindInstance().sizeOfCrosshair.Length)
        {
            iCrosshairSize = 0;
        }

        if (iCrosshairSize < 0)
        {
            iCrosshairSize = GameOptions.FindInstance().sizeOfCrosshair.Length - 1;
        }

        crosshairImage.transform.localScale = 2 * new Vector3(GameOptions.FindInstance().sizeOfCrosshair[iCrosshairSize],
            GameOptions.FindInstance().sizeOfCrosshair[iCrosshairSize],
            GameOptions.FindInstance().sizeOfCrosshair[iCrosshairSize]);
        GameOptions.FindInstance().choosenCrosshairSize = iCrosshairSize;
        GameOptions.FindInstance().SetCrosshairType();
        crosshairSizeText.text = mainMenu.languageManager.GetTextValue("OptionsPanel." + GameOptions.FindInstance().GetCrosshairSize());
    }

    public void NextCrosshairSize()
    {
        ChangeCrosshairSize(false);
    }

    public void PreviousCrosshairSize()
    {
        ChangeCrosshairSize(true);
    }


    //crosshair color
    public void ChangeCrosshairColor(bool goPrevious)
    {
        // Wraps through possibleCrosshairColors and paints both the swatch and the preview before
        // storing the color.
        iCrosshairColor += goPrevious ? -1 : 1;
        if (iCrosshairColor >= possibleCrosshairColors.Count)
        {
            iCrosshairColor = 0;
        }

        if (iCrosshairColor < 0)
        {
            iCrosshairColor = possibleCrosshairColors.Count - 1;
        }

        chosenColor.color = possibleCrosshairColors[iCrosshairColor];
        crosshairImage.color = possibleCrosshairColors[iCrosshairColor];
        GameOptions.FindInstance().chosenCrosshairColor = possibleCrosshairColors[iCrosshairColor];
        GameOptions.FindInstance().SetCrosshairType();
    }

    public void NextCrosshairColor()
    {
        ChangeCrosshairColor(false);
    }

    public void PreviousCrosshairColor()
    {
        ChangeCrosshairColor(true);
    }

    //Share Info Flag

    public void ChangeShareInfoFlag(bool goPrevious)
    {
        // Keeps the value in 1 to 3: 3 plus 1 becomes 1, and 1 minus 1 becomes 3. From the initial
        // 0, Next gives 1 and Previous gives 3.
        iShareInfoValue += goPrevious ? -1 : 1;
        if (iShareInfoValue >= 4)
        {
            iShareInfoValue = 1;
        }

        if (iShareInfoValue <= 0)
        {
            iShareInfoValue = 3;
        }

        GameData.FindInstance().statsSharingFlag = (GameData.StatsSharingFlag)(iShareInfoValue);
        shareInfoFieldValueText.text = mainMenu.languageManager.GetTextValue("OptionsPanel.ShareInformation." + GameData.FindInstance().statsSharingFlag);
    }

    public void NextShareInfoFlag()
    {
        ChangeShareInfoFlag(false);
    }

    public void PreviousShareInfoFlag()
    {
        ChangeShareInfoFlag(true);
    }

    //Reset
    public void ResetPlayer()
    {
        // Only sets GameData.resetValues and closes the dialog; this class does not clear data
        // itself.
        GameData.FindInstance().resetValues = true;
        confirmPanel.gameObject.SetActive(false);
    }

    public void OnButtonClickResetPlayer()
    {
        // Both reset rows share the yes button, so its listeners are cleared first and it runs
        // only the action chosen last.
        confirmPanel.gameObject.SetActive(true);
        confirmPanel.yesButton.onClick.RemoveAllListeners();
        confirmPanel.yesButton.onClick.AddListener(ResetPlayer);
    }

    public void ResetTutorial()
    {
        // Sets the stored tutorial step back to Initial and closes the dialog.
        GameData.FindInstance().currentTutorialStep = TutorialUI.LinearTutorialStep.Initial;
        confirmPanel.gameObject.SetActive(false);
    }

    public void OnbuttonClickResetTutorial()
    {
        // Same listener swap as the player reset, with ResetTutorial as the confirmed action.
        confirmPanel.gameObject.SetActive(true);
        confirmPanel.yesButton.onClick.RemoveAllListeners();
        confirmPanel.yesButton.onClick.AddListener(ResetTutorial);
    }
}
