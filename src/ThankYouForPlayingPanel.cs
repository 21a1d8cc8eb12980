using UnityEngine;

/// <summary>
/// Marks the panel under the UI root that World shows at the end of a run.
/// </summary>
public class ThankYouForPlayingPanel : MonoBehaviour {
}
