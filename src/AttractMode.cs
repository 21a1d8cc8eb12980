/*
 * Shows a localized prompt while enabled, then on any key press returns to the main menu and
 * deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class AttractMode : MonoBehaviour
{
	private Vector3 lastMousePosition;
	public Text pressKeyText;

	public AttractMode()
    {
		
	}

	void Start ()
	{
		
	}

    private void OnEnable()
    {
        pressKeyText.text = LanguageManager.Instance.GetTextValue("AttractMode.PressAnyKey");
    }

    void Update ()
	{
		if (Input.anyKey) 
		{
			UIRoot.Get.transform.GetComponentInChildren<MainMenu>().GoToMainMenu();
			// Deactivating stops further Update calls, so the menu switch fires only once per
			// activation.
			base.gameObject.SetActive(false);
		}
	}
}
