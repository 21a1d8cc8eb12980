// Stand-in for PolyNav (2D navigation asset): marks an object as an obstacle of the map.
using UnityEngine;

public class PolyNavObstacle : MonoBehaviour
{
}
