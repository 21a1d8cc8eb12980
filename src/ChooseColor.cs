/*
 * Colors a SpriteRenderer or, when isImage is set, a UI Image. The color can come from an index
 * into colors, from a direct Color, or from a named color that ColorManager resolves for the
 * current world sub index. Start applies the named color only when isWorldColorable is set.
 * Subclasses override the string overload to color other components.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Color))]
public class ChooseColor : MonoBehaviour
{

    public List<Color> colors; // if more than one color - the color will be picked randomly.
    public bool isImage;


    [Header("World Colorable")]
    public bool isWorldColorable;

    public string colorName;

    /// <summary>
    /// -1 means no index has been applied; only the int overload updates it.
    /// </summary>
    public int chosenColor = -1;


    public void SetColor(int index)
    {
        chosenColor = index;
        if (isImage)
        {
            // index must be within colors, or the list access throws.
            GetComponent<UnityEngine.UI.Image>().color = colors[index];
        }
        else
        {
            GetComponent<SpriteRenderer>().color = colors[index];
        }
    }


    public void SetColor(Color color)
    {
        if (isImage)
        {
            GetComponent<UnityEngine.UI.Image>().color = color;
        }
        else
        {
            GetComponent<SpriteRenderer>().color = color;
        }

    }

    /// <summary>
    /// Virtual so that subclasses can send the resolved color elsewhere; Start calls through this
    /// overload, so any override is used automatically.
    /// </summary>
    public virtual void SetColor(string color)
    {
        if(isImage)
        {
            GetComponent<UnityEngine.UI.Image>().color = ColorManager.cm.GetValidColor(color, World.FindInstance().worldSubIndex);
        }
        else
        {
            GetComponent<SpriteRenderer>().color = ColorManager.cm.GetValidColor(color, World.FindInstance().worldSubIndex);
        }
    }

    // Use this for initialization
    protected void Start () {       
        if (isWorldColorable)
        {
            SetColor(colorName);            
        }
	}
}
