/*
 * Picks open (0) or closed (1) for one entrance and stores the choice in the current level's
 * chosenVariants under this object's name. Any later Apply for the same name reuses that choice.
 * When closed, removedVerts are added to the level's removedEntranceVerts. The two object lists
 * are switched on or off to match either way. Nothing happens when removedVerts is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChooseGeometrySimple : MonoBehaviour
{

    public List<int> removedVerts;
    private int chosenVariant;
    public bool testClosed;
    public bool testOpen;

    // as soon as an entrance is attached, disable these
    public List<GameObject> DisableIfActive;

    // as soon as an entrance is not attached to the player, disable these
    public List<GameObject> DisableIfInactive;



    public void Apply()
    {
        if (removedVerts.Count > 0)
        {
            if (World.FindInstance().currentLevel.chosenVariants.ContainsKey(name))
            {
                chosenVariant = World.FindInstance().currentLevel.chosenVariants[name];

            }
            else
            {
                // With neither test flag set, chosenVariant keeps its current field value (0,
                // open, unless changed). If both flags are set, closed wins because it is checked
                // last.
                if(testOpen == true)
                {
                    chosenVariant = 0;
                } 
                if(testClosed == true)
                {
                    chosenVariant = 1;
                }
                World.FindInstance().currentLevel.chosenVariants[name] = chosenVariant;
            }

            if (chosenVariant == 1)
            {
                // Vertices are appended to the level's shared list, which collects entries from
                // every entrance.
                World.FindInstance().currentLevel.removedEntranceVerts.AddRange(removedVerts);
            }

            // Closed turns off DisableIfInactive and turns on DisableIfActive; open does the
            // reverse.
            if (chosenVariant == 1)
            {
                foreach (GameObject g in DisableIfInactive)
                {
                    g.SetActive(false);
                }
                foreach (GameObject g in DisableIfActive)
                {
                    g.SetActive(true);
                }
            }
            else
            {
                foreach (GameObject g in DisableIfActive)
                {
                    g.SetActive(false);
                }
                foreach (GameObject g in DisableIfInactive)
                {
                    g.SetActive(true);
                }
            }
        }
    }

}
