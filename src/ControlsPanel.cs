using UnityEngine;

/// <summary>
/// Marks the controls panel under the UI root that MainMenu shows for Panel.Controls.
/// </summary>
public class ControlsPanel : MonoBehaviour {
}
