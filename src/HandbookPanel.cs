using UnityEngine;

/// <summary>
/// The handbook page of the desk: its animator (read by DeskPanel to close it) and the skill
/// button selected first when it opens.
/// </summary>
public class HandbookPanel : MonoBehaviour {

    public Animator anim;

    public GameObject firstSkillButton;

    // Cancel closes the handbook and hands control back to the desk.
    void Update()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            gameObject.SetActive(false);
            DeskPanel desk = UIRoot.Get.transform.GetComponentInChildren<DeskPanel>();
            desk.handbookVisibility.alpha = 1;
            desk.isOnTop = true;
        }
    }
}
