// Stand-in for Ferr2D (2D terrain asset): a terrain material; no member of it is read by src.
using UnityEngine;

public class Ferr2DT_TerrainMaterial : MonoBehaviour
{
}
