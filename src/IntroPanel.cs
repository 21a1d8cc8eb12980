/*
 * Runs the intro animation panel in the main menu: Cancel or the left button go back, and Submit
 * or the right button advance the animation. When its "End" state finishes, Update opens the desk
 * panel and turns this one off. OnDisable then records Main as the former panel and Desk as the
 * actual panel in MainMenu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class IntroPanel : MonoBehaviour
{
    public MainMenu mainMenu;
    private UIButtons buttons;

    public Animator animator;

	// Use this for initialization
	void Start () {
        animator = GetComponentInChildren<Animator>();
    }
	
	// Update is called once per frame
	void Update ()
    {
        if(Input.GetButtonDown("Cancel"))
        {
            mainMenu.Back(gameObject);
        }

        if(Input.GetButtonDown("Submit"))
        {
            Continue();
        }

        if(animator.GetCurrentAnimatorStateInfo(0).IsName("End"))
        {
            // normalizedTime of 1 or more means the End clip has played through once.
            if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
            {
                // Passing true lets the search find the desk panel while it is still inactive.
                UIRoot.Get.transform.GetComponentInChildren<DeskPanel>(true).gameObject.SetActive(true);
                gameObject.GetComponent<CanvasGroup>().interactable = false;
                gameObject.SetActive(false);
                animator.ResetTrigger("Skip");
            }
        }
    }

    void Continue()
    {
        // From "Start" the animator jumps straight to "End" with no blend; in any other state the
        // Skip trigger is left to the animator's transitions.
        if(animator.GetCurrentAnimatorStateInfo(0).IsName("Start"))
            animator.CrossFade("End", 0);
        else
            animator.SetTrigger("Skip");
    }

    void OnEnable()
    {
        // Clears a Skip left over from the last run so the intro is not skipped on open.
        animator.ResetTrigger("Skip");
        buttons = mainMenu.buttons;
        mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0], "Continue", 0);
        mainMenu.buttons.RightButtons[0].GetComponent<Button>().onClick.AddListener(() => Continue());
        mainMenu.buttons.SetSideButton(mainMenu.buttons.LeftButtons[0], "Back", 1);
        mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(() => { mainMenu.Back(gameObject); });
    }

    void OnDisable()
    {
        mainMenu.formerPanel = MainMenu.Panel.Main;
        mainMenu.actualPanel = MainMenu.Panel.Desk;
    }
}
