/*
 * Moves the object once onto the nearest surface by raycasting back along offsetFromGround, trying
 * four 90° rotations when anyWall is set, then disables itself.
 */
using UnityEngine;

/// <summary>
/// When instatiated this object moves to align inself on the ground or walls.
/// </summary>
public class AlignWithGround : MonoBehaviour
{
	public Vector2 offsetFromGround;
	public bool randomlyFlip;
	public bool anyWall;
	public float additionalOffset;
	public float maxRaycastDistance = 10f;

	public void Update ()
	{
		if (offsetFromGround != Vector2.zero)
		{
			int layerMask = (1 | (1 << LayerMask.NameToLayer ("CollisionOneWay")));
			float minDistance = Mathf.Infinity;
			Vector3 originalPos = transform.position;
			for (int x = 0; x < (anyWall? 4 : 1); x++) {
				Quaternion rotation = Quaternion.AngleAxis (x * 90, Vector3.forward);
				Vector2 finalOffset = rotation * offsetFromGround;
				// With offset (0,1), the ray starts two units above and points down; a hit three
				// units below places the object one unit above that point, plus additionalOffset.
				RaycastHit2D hit = Physics2D.Raycast (CommonTools.ToVector2 (originalPos) + finalOffset.normalized * 2f, -finalOffset.normalized, maxRaycastDistance, layerMask);
				if (hit.transform) {
					float distance = (hit.point - CommonTools.ToVector2 (originalPos)).magnitude;
					if (distance < minDistance) {
						minDistance = distance;
						transform.position = hit.point + finalOffset + finalOffset.normalized * additionalOffset;
						transform.rotation = rotation;
					}
				}
			}

			this.enabled = false;
		}
	}
}
