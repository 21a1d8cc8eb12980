/*
 * Flips the travel direction of a fast-travel map button. Start gives the child button explicit
 * navigation to its four neighbours; with mouse input a click calls ChangeDirection, while with a
 * pad the click listeners are removed and the MenuAdditionalAction button calls it each frame it
 * is pressed. ChangeDirection mirrors the x scale and swaps Up with Down or Left with Right.
 */
using UnityEngine;
using UnityEngine.UI;

public class FastTravelButton : MonoBehaviour {

	public LevelEntrance.Direction direction;
	public bool rotable;
	public int index;
	bool wasClick;

    public Button closestNeighbourLeft;
    public Button closestNeighbourRight;
    public Button closestNeighbourUp;
    public Button closestNeighbourDown;

    public Button button;

	// Use this for initialization

	void Start () {

        Navigation navigation = new Navigation();
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnDown = closestNeighbourDown;
        navigation.selectOnLeft = closestNeighbourLeft;
        navigation.selectOnRight = closestNeighbourRight;
        navigation.selectOnUp = closestNeighbourUp;

        GetComponentInChildren<Button>().navigation = navigation;

        if (GameOptions.FindInstance().isUsingPad)
        {
            button.onClick.RemoveAllListeners();
        }

        if (!GameOptions.FindInstance().isUsingPad)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => { ChangeDirection(); });

        }
    }

	void Update () {

        // True while the left mouse button is held, refreshed every frame.
        wasClick = UnityEngine.Input.GetMouseButton(0);

        if(GameOptions.FindInstance().isUsingPad && Input.GetButtonDown("MenuAdditionalAction"))
        {
            ChangeDirection();
        }
    }

	public void ChangeDirection()
	{
		// When the mouse was not held, as for pad presses, rotable is forced on and the flip
		// happens. A mouse click on a non-rotable button only makes it rotable, so the next click
		// flips it.
		if(wasClick == false)
		{
			rotable = true;
		}
		if(rotable == true)
		{
			// Any x scale other than 1 becomes 1.
			transform.localScale = new Vector3((transform.localScale.x == 1) ? -1 : 1, 1, 1);
			switch (direction)
			{
				case LevelEntrance.Direction.Down:
					direction = LevelEntrance.Direction.Up;
					break;
				case LevelEntrance.Direction.Up:
					direction = LevelEntrance.Direction.Down;
					break;
				case LevelEntrance.Direction.Right:
					direction = LevelEntrance.Direction.Left;
					break;
				case LevelEntrance.Direction.Left:
					direction = LevelEntrance.Direction.Right;
					break;
				default:
					break;
			}
		}
		else
		{
			Rotable(true);
		}
	}

	public void Rotable(bool state)
	{
		rotable = state;
	}
}
