/*
 * Records a delayed trail of positions. Every `step` seconds, the target's position (or this
 * object's own) is added to a list capped at `historyCount`, dropping the oldest entry.
 * `GetPosition` then returns where the tracked object was roughly a given time ago.
 */
using UnityEngine;
using System.Collections.Generic;

public class PositionHistory : MonoBehaviour {

    public int historyCount = 50;
    public float step = 0.1f;
    List<Vector3> positionHistory;
    float positionHistoryTimer;

    public Transform target;
    float updateTimer;

	// Use this for initialization
	void Start () {
        positionHistory = new List<Vector3>(historyCount);
        // The first entry is this object's own position, even when a target is set.
        positionHistory.Add(transform.position);
	}
	
	// Update is called once per frame
	void Update () {
        updateTimer -= Time.deltaTime;
        if (updateTimer < 0) {
            // One step is added per frame, so a frame longer than `step` records only one sample.
            // The timer stays negative and samples again on the following frames until it catches
            // up.
            updateTimer += step;

            positionHistory.Add(target? target.position : transform.position);

            if (positionHistory.Count > historyCount) {
                positionHistory.RemoveAt(0);
            }
        }
	}

    public Vector3 GetPosition(float time) {
        // Time becomes a count of steps back from the newest sample: with `step` 0.1, a time of
        // 0.35 gives index 3, the fourth-newest entry. Asking beyond the stored history returns
        // the oldest entry; with the defaults the history covers about 5 s.
        int index = (int)(time / step);
        if (positionHistory.Count <= index) {
            return positionHistory[0];
        }
        else {
            return positionHistory[positionHistory.Count - index - 1];
        }
    }
}
