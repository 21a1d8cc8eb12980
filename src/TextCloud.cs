using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The comic speech cloud spawned by GameplayTools.DisplayComicCloud. It shows its text in the
/// Text below it; with autoDestroy set it removes itself once displayTime seconds have passed.
/// </summary>
public class TextCloud : MonoBehaviour {

    public bool autoDestroy;

    public float displayTime = 3f;

    private float timeShown;

    public void DisplayText(string text)
    {
        GetComponentInChildren<Text>(true).text = text;
        timeShown = 0f;
    }

    void Update()
    {
        timeShown += Time.deltaTime;
        if (autoDestroy && timeShown >= displayTime)
        {
            Destroy(gameObject);
        }
    }
}
