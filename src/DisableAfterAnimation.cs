/*
 * Ends an item-use cutscene played by this object's Animator. Near the end it unpauses the game
 * once and starts a camera zoom. When the clip finishes, it restores the in-game UI and hides
 * itself.
 */
using UnityEngine;

public class DisableAfterAnimation : MonoBehaviour
{
    private Animator itemUseCutSceneAnimator;

    // Use this for initialization
    private void Start()
    {
        itemUseCutSceneAnimator = GetComponent<Animator>();

    }

    // Update is called once per frame
    private void Update()
    {
        // The 80% check waits for layer 0 to be out of transition, and the timeScale test keeps
        // the unpause and zoom from repeating once play resumes.
        if (!itemUseCutSceneAnimator.IsInTransition(0))
        {
            if (itemUseCutSceneAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f)
            {
                if(Time.timeScale == 0)
                {
                    GameMaster.gm.UnPause();
                    // The current field of view becomes the zoom target and the camera is widened
                    // 10 beyond it, e.g. 60 becomes 70 with newFov 60.
                    GameMaster.mainCamera.newFov = GameMaster.mainCamera.GetComponent<Camera>().fieldOfView;
                    GameMaster.mainCamera.GetComponent<Camera>().fieldOfView += 10;
                    GameMaster.mainCamera.isZooming = true;
                }
            }
        }
        // Unlike the 80% step, this is not gated on transitions.
        if (itemUseCutSceneAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            GameplayTools.InGameUI(true, true, true);
            gameObject.SetActive(false);
        }
    }
}
