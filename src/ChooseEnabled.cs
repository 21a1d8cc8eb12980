/*
 * Randomly keeps or disables its GameObject through the persistent status system. The choice is
 * rolled only when the stored status holds -1. It is written back through GetStatus, so a restored
 * status gives the same outcome.
 */
using UnityEngine;

[RequireComponent(typeof(PersistentObject))]
public class ChooseEnabled : MonoBehaviour, PersistentObject.IPersistentStatus
{
    public int enabledOdds = 1;
    public int disabledOdds = 1;
    private int chosenEnabled = -1;	
    /// <summary>
    /// Disabled is 0 and Enabled is 1; these integers are what the status stores.
    /// </summary>
    enum ChosenType { Disabled, Enabled }

    // interface implementation
    public void ApplyStatus(PersistentObject.Status status)
    {
        chosenEnabled = status.chosenEnabled;
        if(chosenEnabled == -1)
        {
            // With enabledOdds 1 and disabledOdds 3, the roll is 0 to 3 and only 0 enables, so the
            // chance is 1 in 4.
            int rolledOdds = Random.Range(0, enabledOdds + disabledOdds);
            chosenEnabled = rolledOdds < enabledOdds ? (int)ChosenType.Enabled : (int)ChosenType.Disabled;            
        }
        gameObject.SetActive(chosenEnabled == (int)ChosenType.Enabled);
    }

    public void GetStatus(ref PersistentObject.Status status)
    {
        status.chosenEnabled = chosenEnabled;
    }
}
