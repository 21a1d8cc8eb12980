/*
 * Relays animation event names to the IAnimationEventListener on the listener object.
 */
using UnityEngine;

public class AnimationEventForwarder : MonoBehaviour
{
    public GameObject listener;

    public void SendEvent(string eventName)
    {
        listener.GetComponent<IAnimationEventListener>().ReceiveEvent(eventName);
    }
}
