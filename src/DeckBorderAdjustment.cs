/*
 * Copies the path of the scene's comic border onto this object's path. It then pushes the path's
 * corners 20 units outward on the sides that the level's border values select, and updates the
 * path. Trailer builds hide the border and skip the copy.
 */
using UnityEngine;

public class DeckBorderAdjustment : MonoBehaviour
{
  private void Awake()
  {

  }

  private void Start()
  {
    const string comicBorderName = "F2D_ComicBorder";

    GameObject lineToCopy = GameObject.Find(comicBorderName);

    if (GameData.FindInstance().BuildVersion.isTrailerBuild)
    {
      if (lineToCopy)
      {
        lineToCopy.SetActive(false);
      }
      return;
    }

    if (!lineToCopy)
    {
      return;
    }

    // Built first so its vertices are current before they are copied.
    lineToCopy.GetComponent<Ferr2DT_PathTerrain>().Build();

    Ferr2D_Path pathToCopy = GameObject.Find(comicBorderName).GetComponent<Ferr2D_Path>();
    transform.position = pathToCopy.transform.position;

    Ferr2D_Path myPath = GetComponent<Ferr2D_Path>();
    myPath.pathVerts.Clear();
    myPath.pathVerts.AddRange(pathToCopy.pathVerts);

    // Get borders to adjustment
    Vector2 LevelBorders = World.FindInstance().currentLevel.getBorders();

    float additionalDistance = 20f;

    // Adjust left
    if (LevelBorders.x >= 0)
    {
      // Vertex 0 moves left and up, 1 moves left and down, 2 moves down and right, and 3 moves
      // right and up, so the path needs at least four vertices. A border value of zero extends
      // both opposite sides.
      myPath.pathVerts[0] += new Vector2(-additionalDistance, 0);
      myPath.pathVerts[1] += new Vector2(-additionalDistance, 0);
    }

    // Adjust down
    if (LevelBorders.y >= 0)
    {
      myPath.pathVerts[2] += new Vector2(0, -additionalDistance);
      myPath.pathVerts[1] += new Vector2(0, -additionalDistance);
    }

    // Adjust right
    if (LevelBorders.x <= 0)
    {
      myPath.pathVerts[3] += new Vector2(additionalDistance, 0);
      myPath.pathVerts[2] += new Vector2(additionalDistance, 0);
    }

    // Adjust up
    if (LevelBorders.y <= 0)
    {
      myPath.pathVerts[0] += new Vector2(0, additionalDistance);
      myPath.pathVerts[3] += new Vector2(0, additionalDistance);
    }

    // Propagates the changed vertices to dependent components.
    myPath.UpdateDependants();
  }
}
