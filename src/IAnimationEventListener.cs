/*
 * Contract for receiving an event identified only by its string name.
 */
using UnityEngine;

public interface IAnimationEventListener {
    void ReceiveEvent(string eventName);
}
