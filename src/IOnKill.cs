/*
 * Parameterless kill callback that passes no details of the kill.
 */
using UnityEngine;

public interface IOnKill {
    void OnKill();
}
