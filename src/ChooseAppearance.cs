using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This picks a sprite for the level, either uniformly or weighted by odds, and persists the index.
/// A value of -1 means not chosen yet.
/// </summary>
public class ChooseAppearance : MonoBehaviour, PersistentObject.IPersistentStatus
{

    public List<Sprite> sprites; // if more than one sprite - the appearance will be picked randomly.
    public List<int> odds; // if filled, the odds of each element get drawn will consider the value contained in this list for its corresponding sprite index.
    public bool isImage;
    public int chosenAppearance = -1;

    /// interface implementation
    public void ApplyStatus(PersistentObject.Status status)
    {
        chosenAppearance = status.chosenAppearance;
        if(chosenAppearance == -1)
        {
            if (odds.Count > 0)
            {
                // This is a weighted roll. With odds {1,3}, total is 4, and a roll of 0 selects
                // index 0 while 1 to 3 select index 1.
                int total = 0;
                for (int i = 0; i < odds.Count; i++)
                {
                    total += odds[i];
                }


                // The roll lands in [0,total). If every weight is zero, no index is chosen and -1
                // is passed on to SetAppearance.
                int rolledOdds = Random.Range(0, total);

                total = 0;
                for (int i = 0; i < odds.Count; i++)
                {
                    total += odds[i];

                    if (rolledOdds < total)
                    {
                        chosenAppearance = i;
                        break;
                    }
                }
            }
            else
            {
                // Without odds, every sprite is equally likely.
                chosenAppearance = Random.Range(0, sprites.Count);
            }
        }

        SetAppearance(chosenAppearance);
    }

    public void SetAppearance(int index)
    {
        chosenAppearance = index;
        if(!isImage)
        {
            GetComponent<SpriteRenderer>().sprite = sprites[index];
        }
        else
        {
            GetComponent<UnityEngine.UI.Image>().sprite = sprites[index];
        }
    }


    public void GetStatus(ref PersistentObject.Status status)
    {
        status.chosenAppearance = chosenAppearance;
    }
}
