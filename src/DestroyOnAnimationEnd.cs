/*
 * Destroys this object once targetAnimator finishes playing. By default it waits for the current
 * layer-0 state; with currentAnimation off, it waits only for the state named
 * lastAnimationStateName.
 */
using UnityEngine;

public class DestroyOnAnimationEnd : MonoBehaviour
{
  public Animator targetAnimator;
  public string lastAnimationStateName;
  public bool currentAnimation = true;

  private void Start()
  {

  }

  private void Update()
  {
    if (currentAnimation)
    {
      // normalizedTime reaches 1 at the end of the first loop of the state.
      if (1f <= targetAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime)
      {
        Destroy (gameObject);
      }
    }

    if (!currentAnimation)
    {
      if (targetAnimator.GetCurrentAnimatorStateInfo(0).IsName(lastAnimationStateName))
      {
        if (1f <= targetAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime)
        {
          Destroy (gameObject);
        }
      }
    }
  }
}
