/*
 * Plays UI sounds for a button: each frame it compares the Animator's layer-0 state with last
 * frame's saved state and spawns a select-sound prefab when it goes from Normal to Highlighted.
 * Submit and pointer-click events each spawn a click-sound prefab. Each sound is a new instance of
 * a prefab looked up by name and played at this object's transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlaySoundOnButtonAction : MonoBehaviour ,ISubmitHandler, IPointerClickHandler
{
    private SoundTrigger soundOnSelect;
    Animator anim;

    public AnimatorStateInfo formerState;
    
    // Use this for initialization
    void Start() {
        anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update() {
        // Without an Animator no select sound plays, though clicks still do.
        if (anim)
        {
            if (formerState.IsName("Normal"))
            {
                if (anim.GetCurrentAnimatorStateInfo(0).IsName("Highlighted"))
                {
                    GameObject soundGO = GameObject.Instantiate(PrefabReference.GetInstance().GetPrefab("TriggerUISelect"), transform.position, Quaternion.identity);
                    if (soundGO)
                    {
                        soundGO.GetComponent<SoundTrigger>().Play(transform, false);
                    }
                }
            }

            // Saved after the check, so the select sound fires only on the transition frame, not
            // while Highlighted lasts.
            formerState = anim.GetCurrentAnimatorStateInfo(0);
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        GameObject soundGO = GameObject.Instantiate(PrefabReference.GetInstance().GetPrefab("TriggerUIClick"), transform.position, Quaternion.identity);
        if (soundGO)
        {
            soundGO.GetComponent<SoundTrigger>().Play(transform, false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GameObject soundGO = GameObject.Instantiate(PrefabReference.GetInstance().GetPrefab("TriggerUIClick"), transform.position, Quaternion.identity);
        if (soundGO)
        {
            soundGO.GetComponent<SoundTrigger>().Play(transform, false);
        }
    }
}
