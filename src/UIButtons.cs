/*
 * Sets up menu side buttons. Each setup call enables and shows a button and clears its click
 * listeners. It sets the label from the localized "MainMenu.SideButton." key, replacing "[#V]"
 * with a value in parentheses. It then picks an icon by index from the pad or keyboard sprites,
 * after checking which controller is in use. Other methods hide buttons singly or by list, and
 * show or hide an "AdditionalInfo" child that holds a charges count.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;

public class UIButtons : MonoBehaviour {

    public List<GameObject> LeftButtons;
    public List<GameObject> RightButtons;
    private List<string> possibleSideButtonText;
    public List<Sprite> possibleImages;
    public List<Sprite> keyboardPossibleImages;
    private LanguageManager languageManager;

    // Use this for initialization
    void Awake () {
        languageManager = LanguageManager.Instance;
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// The shorter overloads pass an empty key and a displayed value of 0.
    /// </summary>
    public void SetSideButton(GameObject button, string text, int imageIndex)
    {
        SetSideButton(button, text, imageIndex, string.Empty);
    }
    public void SetSideButton(GameObject button, string text, int imageIndex, string key)
    {
        SetSideButton(button, text, imageIndex, key, 0);
    }
    
    public void SetSideButton(GameObject button, string text, int imageIndex, string key, int displayedValue)
    {
        button.GetComponent<Button>().enabled = true;
        // Every listener is removed here, so click handlers must be attached after this call.
        button.GetComponent<Button>().onClick.RemoveAllListeners();
        languageManager = LanguageManager.Instance;
        button.SetActive(true);
        // For example, text "Back" looks up "MainMenu.SideButton.Back", and a value of 3 turns
        // "[#V]" into "(3)".
        button.transform.GetComponentInChildrenOnly<Text>().text = languageManager.GetTextValue("MainMenu.SideButton." + text);
        button.transform.GetComponentInChildrenOnly<Text>().text = button.transform.GetComponentInChildrenOnly<Text>().text.Replace("[#V]", "(" + displayedValue.ToString() + ")");
        GameOptions.FindInstance().CheckUsedController();
        Image buttonImage = button.transform.GetComponentInChildrenOnly<Image>();
        // imageIndex must be valid for both sprite lists, since the controller in use decides
        // which one is indexed.
        buttonImage.sprite = GameOptions.FindInstance().isUsingPad ? possibleImages[imageIndex] : keyboardPossibleImages[imageIndex];
        buttonImage.SetNativeSize();
        // The key label under the icon is shown only with keyboard; with a pad it is cleared.
        buttonImage.GetComponentInChildren<Text>().text = GameOptions.FindInstance().isUsingPad ? string.Empty : key;
    }

    public void DisableButtonComponent(GameObject button)
    {
        button.GetComponent<Button>().enabled = false;
    }

    public void ActiveButton(GameObject button)
    {
        button.SetActive(true);
    }

    public void DeactivateButton(GameObject button)
    {
        // Hiding the extra text first means a reused button starts without a stale charges line.
        DeactivateAdditionalText(button);
        button.SetActive(false);
    }

    public void DeactivateAllButtons()
    {
        foreach (GameObject currentButton in LeftButtons)
        {
            DeactivateButton(currentButton);
        }
        foreach (GameObject currentButton in RightButtons)
        {
            DeactivateButton(currentButton);
        }
    }

    public void ActivateAdditionalTextWithCharges(GameObject button, int displayedValue)
    {
        Transform additionalInfo = button.transform.FindInHierarchy("AdditionalInfo");
        additionalInfo.gameObject.SetActive(true);
        // Uses the manager cached in Awake or by the last SetSideButton call.
        additionalInfo.GetComponentInChildren<Text>().text = languageManager.GetTextValue("PlayerParameter.charges") + ": " + displayedValue.ToString();
    }

    public void DeactivateAdditionalText(GameObject button)
    {
        // Hides the child only when it exists and is active in the hierarchy.
        if (button.transform.FindInHierarchy("AdditionalInfo") && button.transform.FindInHierarchy("AdditionalInfo").gameObject.activeInHierarchy)
        {
            button.transform.FindInHierarchy("AdditionalInfo").gameObject.SetActive(false);
        }
    }
}
