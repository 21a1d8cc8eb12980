/*
 * On its first Update, places a blocker prefab in each enabled level entrance of the scene. The
 * prefab is picked by the DoorBlocker_ name plus the entrance direction, and each blocker is
 * registered with this object's BossStateMachine package when there is one. Each blocker is
 * centred by stepping inward and measuring the passage with sideways raycasts until the width
 * changes. Destroying the component hides the world map's Tutorial object.
 */
using UnityEngine;

public class RoomClosing : MonoBehaviour
{
    public GameObject blockadeGameObject;

    private bool hasBlockedEntrance;

    private void Update()
    {
        if (hasBlockedEntrance)
        {
            return;
        }
        // The flag is set before the work, so the blockers are placed exactly once.
        hasBlockedEntrance = true;
        LevelEntrance[] array = CommonTools.FindObjectsOfTypeInScene<LevelEntrance>(false);
        foreach (LevelEntrance levelEntrance in array)
        {
            if (levelEntrance.isDisabled)
            {
                continue;
            }
            string name = "DoorBlocker_" + levelEntrance.direction;
            BlockadeWall component = Object.Instantiate(PrefabReference.GetInstance().GetPrefab(name), levelEntrance.transform.position, Quaternion.identity).GetComponent<BlockadeWall>();
            if ((bool)(Object)GetComponent<BossStateMachine>())
            {
                GetComponent<BossStateMachine>().package.blockadeWalls.Add(component);
            }
            // vector points from the entrance back into the room, and the start point is rounded
            // to whole units.
            Vector2 vector = LevelEntrance.DirectionToVector(LevelEntrance.OppositeDirection(levelEntrance.direction));
            Vector2 vector2 = new Vector2(Mathf.Round(levelEntrance.transform.position.x), Mathf.Round(levelEntrance.transform.position.y));
            // num and num2 are the current side distances, num4 and num5 the previous ones. A
            // value of −1 means no hit yet.
            float num = -1f;
            float num2 = -1f;
            float num4;
            float num5;
            int num3 = 0;
            // Each step moves 0.1 inward and casts 110-unit rays on mask 1 to both sides. The loop
            // stops when either side distance changes by 0.01 or more, or after just over 200
            // steps.
            do
            {
                num4 = num;
                num5 = num2;
                vector2 += vector * 0.1f;
                RaycastHit2D raycastHit2D = Physics2D.Raycast(vector2, CommonTools.Rotate(vector, Mathf.PI / 2f), 110f, 1);
                if ((bool)(Object)raycastHit2D.transform)
                {
                    num = raycastHit2D.distance;
                }
                RaycastHit2D raycastHit2D2 = Physics2D.Raycast(vector2, CommonTools.Rotate(vector, -Mathf.PI / 2f), 110f, 1);
                if ((bool)(Object)raycastHit2D2.transform)
                {
                    num2 = raycastHit2D2.distance;
                }
                // On the first pass there is no previous distance, so the current one is used and
                // the loop continues.
                if (num4 == -1f)
                {
                    num4 = num;
                }
                if (num5 == -1f)
                {
                    num5 = num2;
                }
                if (num3++ > 200)
                {
                    Debug.LogError("Unable to place DoorBlocker");
                    break;
                }
            }
            while (Mathf.Abs(num - num4) < 0.01f && Mathf.Abs(num2 - num5) < 0.01f);
            // Backs off to the last step with unchanged widths, then shifts sideways by half the
            // difference to centre the blocker. Example: distances 3 and 1 give a shift of 1
            // toward the side that was 3 away.
            component.transform.position = vector2 - vector * 0.1f + CommonTools.Rotate(vector, Mathf.PI / 2f) * (num4 - num5) / 2f;
            // The collider is enabled only after the blocker is positioned.
            component.GetComponentInChildren<Collider2D>().enabled = true;
        }
    }

    private void OnDestroy()
    {
        // Runs only while both the World and its world map still exist.
        if ((bool)(Object)World.FindInstance() && (bool)(Object)World.FindInstance().worldMap)
        {
            CommonTools.FindInHierarchy(World.FindInstance().worldMap.transform.parent, "Tutorial").gameObject.SetActive(false);
        }
    }
}
