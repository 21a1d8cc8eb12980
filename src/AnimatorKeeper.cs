using UnityEngine;

/// <summary>
/// Holds an animator still while its level is stored away (Level.StoreSceneState): Disable turns
/// the animator off, and when the level's objects are enabled again the animator gets back the
/// enabled state it had.
/// </summary>
public class AnimatorKeeper : MonoBehaviour {

    private Animator animator;
    private bool wasEnabled;
    private bool isDisabled;

    public void Disable() {
        animator = GetComponent<Animator>();
        wasEnabled = animator.enabled;
        animator.enabled = false;
        isDisabled = true;
    }

    void OnEnable() {
        if (isDisabled) {
            animator.enabled = wasEnabled;
            isDisabled = false;
        }
    }
}
