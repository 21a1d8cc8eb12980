using UnityEngine;

/// <summary>
/// The facing of an enemy. Facing left is drawn by mirroring this object's x scale, so children
/// such as the firearm and the head turn with it.
/// </summary>
public class FlippableObject : MonoBehaviour {

    public bool facingRight = true;

    public void SetFacingRight(bool right) {
        if (facingRight != right) {
            facingRight = right;
            Vector3 scale = transform.localScale;
            scale.x *= -1;
            transform.localScale = scale;
        }
    }

    /// <summary>
    /// Faces right when the player is to the right of this object.
    /// </summary>
    public void FlipToPlayer() {
        SetFacingRight(IsPlayerOnTheRight());
    }

    public bool isFlippedToPlayer() {
        return facingRight == IsPlayerOnTheRight();
    }

    public float GetDirectionSign() {
        return facingRight ? 1f : -1f;
    }

    bool IsPlayerOnTheRight() {
        return GameData.FindInstance().sessionData.player.transform.position.x > transform.position.x;
    }
}
