/*
 * At start, moves this object's particle renderer to the named sorting layer.
 */
using UnityEngine;

public class SetParticleSortingLayer : MonoBehaviour {
    public string sortingLayerName;
    // Use this for initialization
    void Start () {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = sortingLayerName;
    }
}
