using UnityEngine;

/// <summary>
/// This picks a random integer for the animator's first parameter, from 1 to maxValue inclusive.
/// The value is persisted with the level.
/// </summary>
[RequireComponent(typeof(Animator))]
public class ChooseAnimation : MonoBehaviour , PersistentObject.IPersistentStatus {

    private Animator animator;
    private int animatorVariable;
    public int maxValue;

    void Awake () {

    }

	// Use this for initialization
	void Start () {
        animator = GetComponent<Animator>();
        // A status applied before Start keeps its choice; 0 means none was chosen yet.
        if (animatorVariable == 0)
            animatorVariable = Random.Range(1,maxValue+1);
        // This assumes the state-selecting int is parameter 0 of the controller.
        animator.SetInteger(animator.GetParameter(0).name,animatorVariable);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    // we utilize the parameterization system to set our status
    public void ApplyStatus(PersistentObject.Status status)
    {
        animatorVariable = status.chosenAppearance;
        SetAnimation(animatorVariable);
    }

    private void SetAnimation(int value)
    {
        // The animator is fetched again because ApplyStatus can run before Start has assigned it.
        animator = GetComponent<Animator>();
        animator.SetInteger(animator.GetParameter(0).name, value);
    }

    public void GetStatus(ref PersistentObject.Status status)
    {
        status.chosenAppearance = animatorVariable;
    }
}
