/*
 * Keeps an Animator's "Used" bool in step with a contextual tutorial flag stored in GameData. The
 * flag is read on Start and on each later enable. A submit or a pointer click sets both the flag
 * and the bool to true, so the hint stays in its used state afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChangeAnimatorAfterUsage : MonoBehaviour , ISubmitHandler, IPointerClickHandler {


    private Animator anim;
    public AnimatorStateInfo formerState;
    public TutorialUI.ContextualTutorialStep tutorialStep;
    // Use this for initialization
    void Start () {
        anim = this.GetComponent<Animator>();
        anim.SetBool("Used", GameData.FindInstance().contextualTutorialsStatus[(int)tutorialStep]);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnEnable()
    {
        // On first activation OnEnable runs before Start, when anim is still null; this check
        // skips it then, and Start applies the value instead.
        if (anim)
        {
            anim.SetBool("Used", GameData.FindInstance().contextualTutorialsStatus[(int)tutorialStep]);
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        anim.SetBool("Used", true);
        GameData.FindInstance().contextualTutorialsStatus[(int)tutorialStep] = true;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        anim.SetBool("Used", true);
        GameData.FindInstance().contextualTutorialsStatus[(int)tutorialStep] = true;
    }
}
