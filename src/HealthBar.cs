using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A health bar: the player's in the in-game UI, the shared boss bar, or the bar that follows an
/// enemy. Each health change shows the bar; a hiding bar fades out once healthBarTimer, the time
/// since that change, passes visibleTime.
/// </summary>
public class HealthBar : MonoBehaviour {

    public Image fill;
    public CanvasGroup canvasGroup;
    public bool isHiding = true;
    public float visibleTime = 3f;
    [HideInInspector]
    public float healthBarTimer;

    void Awake() {
        if (!canvasGroup) {
            canvasGroup = GetComponent<CanvasGroup>();
        }
    }

    void Update() {
        healthBarTimer += Time.deltaTime;
        if (isHiding && healthBarTimer > visibleTime) {
            canvasGroup.alpha = Mathf.Max(0f, canvasGroup.alpha - Time.deltaTime);
        }
    }

    public void UpdateHealth(int health, int maxHealth) {
        fill.fillAmount = Mathf.Clamp01((float)health / maxHealth);
        canvasGroup.alpha = 1f;
        healthBarTimer = 0f;
    }
}
