/*
 * Removes this warning sign at start unless the current level's borders are exactly (1, -1) and
 * the world sub index is 2.
 */
using UnityEngine;

public class BossMainWarningSign : MonoBehaviour {

	void Start ()
    {
        if(World.FindInstance().currentLevel.getBorders() != new Vector2(1, -1) || World.FindInstance().worldSubIndex != 2)
            Destroy(gameObject);
    }
}
