/*
 * Holds a designer-set list of candidate damage sources with odds. GenerateOddsList filters it
 * into two parallel lists, where one index in replacementDamageSources and oddsList describes one
 * candidate.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReplacementInfo : MonoBehaviour {
    public List<PossibleReplacement> possibleReplacementList = new List<PossibleReplacement>();
    [HideInInspector] public List<DamageSource> replacementDamageSources = new List<DamageSource>();
    [HideInInspector] public List<int> oddsList = new List<int>();

    void Awake () {
        
    }

    /// <summary>
    /// Appends without clearing, so each call adds the kept candidates again. A candidate is kept
    /// when marked possible and its replacement has either no DamageableObjectEnemy or a tier no
    /// higher than the world's sub-index.
    /// </summary>
    public void GenerateOddsList () {
        foreach (PossibleReplacement possibleReplacement in possibleReplacementList) {
            if (possibleReplacement.possible) {
                DamageableObjectEnemy damageableObject = Level.GetReplacementForIndex (possibleReplacement.source).GetComponent<DamageableObjectEnemy> ();
                if(damageableObject == null || (int)damageableObject.tier <= World.FindInstance().worldSubIndex) {
                    replacementDamageSources.Add (possibleReplacement.source);
                    oddsList.Add (possibleReplacement.replacementOdds);
                }
            }
        }
    }

    // Update is called once per frame
    void Update () {

    }

    [System.Serializable]
    public class PossibleReplacement {
        public DamageSource source;
        public int replacementOdds;
        public bool possible = true;
    }
}
