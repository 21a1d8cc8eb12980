using UnityEngine;

/// <summary>
/// The handbook page of the desk: its animator (read by DeskPanel to close it) and the skill
/// button selected first when it opens.
/// </summary>
public class HandbookPanel : MonoBehaviour {

    public Animator anim;

    public GameObject firstSkillButton;
}
