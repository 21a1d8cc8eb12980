using UnityEngine;
using UnityEngine.EventSystems;

// Clase que modela el input de los botones de derecha izquierda en los menus.
public class LeftRightButtonInput : MonoBehaviour {
    public UnityEngine.Events.UnityEvent onPressLeft;
    public UnityEngine.Events.UnityEvent onPressRight;

    private float previousAxisInput;

    private EventSystem eventSystem;

   

	// Use this for initialization
	void Start () {
        eventSystem = MyControllerManager.Get.GetComponent<EventSystem>();	
	}
	
	// Update is called once per frame
	void Update () {

        // Only the button that currently has selection reacts.
        if (eventSystem.currentSelectedGameObject == this.gameObject)
        {
            // Fires only on the frame the axis leaves 0, so holding the stick triggers once rather
            // than every frame.
            if (Input.GetAxisRaw("HorizontalMenu") < 0 && previousAxisInput == 0)
            {
                onPressLeft.Invoke();
                
            }
            if (Input.GetAxisRaw("HorizontalMenu") > 0 && previousAxisInput == 0)
            {
                onPressRight.Invoke();
            }
        }
            // This is updated even when the button is not selected, so an axis already held when
            // selection arrives does not fire.
            previousAxisInput = Input.GetAxisRaw("HorizontalMenu");
        

	}
}
