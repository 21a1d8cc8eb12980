/*
 * Chooses one of several geometry variants for this object, keyed by name in the current level's
 * chosenVariants, so the choice holds for that level. The chosen variant's vertex list goes into
 * removedEntranceVerts. Only the matching entry in variants is left active. testVariant forces a
 * variant when it is not -1.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Unity does not serialize nested lists, so each variant's vertex list is wrapped in its own
/// serializable class.
/// </summary>
[System.Serializable]
public class ListWrapper
{
    public List<int> list;
}
public class ChooseGeometryVariant : MonoBehaviour
{

    // Choose a random variant and remove Start or End node if it's not
    public List<ListWrapper> variantsVertices;
    int chosenVariant;
    public List<GameObject> variants;
    public int testVariant = -1;

    public void Apply()
    {
        if (variantsVertices.Count > 0)
        {
            if (World.FindInstance().currentLevel.chosenVariants.ContainsKey(name))
            {
                chosenVariant = World.FindInstance().currentLevel.chosenVariants[name];

            }
            else
            {
                if (testVariant == -1)
                {
                    // The integer Random.Range excludes its upper bound; with 3 variant lists the
                    // pick is 0, 1 or 2.
                    chosenVariant = Random.Range(0, variantsVertices.Count);
                }
                else
                {
                    chosenVariant = testVariant;
                }
                World.FindInstance().currentLevel.chosenVariants[name] = chosenVariant;
            }

            // Only the chosen variant's vertices are added.
            for (int i = 0; i < variantsVertices.Count; i++)
            {
                if (i == chosenVariant)
                {
                    World.FindInstance().currentLevel.removedEntranceVerts.AddRange(variantsVertices[chosenVariant].list);
                }
            }

            for (int i = 0; i < variants.Count; i++)
            {
                // Null entries in variants are skipped; every other entry is active only when its
                // index matches the choice.
                if (variants[i])
                {
                    variants[i].SetActive(i == chosenVariant);
                }
            }

            // The chosen index must also be valid for variants, since it is picked from the count
            // of variantsVertices.
            if (chosenVariant != -1 && variants.Count > 0 && variants[chosenVariant])
            {
                variants[chosenVariant].SetActive(true);
            }
        }
    }
}
