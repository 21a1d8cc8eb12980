using UnityEngine;

/// <summary>
/// Tier of a variant part that holds no enemy; ChooseVariant reads the highest tier below a
/// variant to weigh it.
/// </summary>
public class TierInfo : MonoBehaviour {

    public int tier;
}
