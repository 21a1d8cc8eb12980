/*
 * Wraps a list of colors in a serializable class for Unity serialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using SmartLocalization;



[Serializable]
public class ColorListWrapper
{
    public List<Color> list;
}
