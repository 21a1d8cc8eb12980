/*
 * In every LateUpdate, folds the rotation angle back into -90..90 degrees and negates the X scale
 * for each fold, so the object is not shown upside down.
 */
using UnityEngine;

public class RotateUpwards : MonoBehaviour {
    void LateUpdate () {
        float angle;
        Vector3 axis;
        transform.rotation.ToAngleAxis(out angle, out axis);

        // Each fold turns the angle by 180 and mirrors X, e.g. 120 becomes -60 with a negated X
        // scale.
        if(angle < -90) {
            angle += 180;
            transform.localScale = new Vector3(transform.localScale.x*-1, transform.localScale.y, transform.localScale.z);
        }
        if(angle > 90) {
            angle -= 180;
            transform.localScale = new Vector3(transform.localScale.x*-1, transform.localScale.y, transform.localScale.z);
        }

        transform.rotation = Quaternion.AngleAxis(angle, axis);
    }
}
