using UnityEngine;

/// <summary>
/// An enemy or door that can hide (a sundew in the ground, a wall turret before it shows); its
/// state machine keeps isHidden up to date.
/// </summary>
public class InvisibleObject : MonoBehaviour {

    public bool isHidden;
}
