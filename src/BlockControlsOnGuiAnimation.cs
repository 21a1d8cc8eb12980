using UnityEngine;

public class BlockControlsOnGuiAnimation : MonoBehaviour {
    private Animator anim;

	// Use this for initialization
	void Start () {
        anim = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
        // Buttons respond only while layer 0 sits in a state tagged Idle.
        GetComponentInChildren<CanvasGroup>().interactable = anim.GetCurrentAnimatorStateInfo(0).IsTag("Idle");
	}
}
