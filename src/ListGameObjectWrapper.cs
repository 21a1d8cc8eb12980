/*
 * Serializable class that holds one list of game objects as a single value.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ListGameObjectWrapper
{
    public List<GameObject> list;
}
