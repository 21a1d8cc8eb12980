using UnityEngine;

/// <summary>
/// A place where the player starts in a tutorial room. World.PlacePlayer leaves the player alone
/// in the tutorial, and SetupLevel asks every marker of the room instead: the marker nearest to
/// the entrance the player came through (as PlacePlayer measures it) takes the player.
/// </summary>
public class Tutorial : MonoBehaviour {

    public void CheckMovePlayerHere()
    {
        World world = World.FindInstance();
        // The entered entrance in the room's own space, where the markers stand.
        Vector2 entered = world.enteredEntranceWorldPosition - world.currentLevel.position;
        float distance = (transform.position.ToVector2() - entered).magnitude;
        foreach (Tutorial other in CommonTools.FindObjectsOfTypeInScene<Tutorial>(false))
        {
            if ((other.transform.position.ToVector2() - entered).magnitude < distance)
            {
                return;
            }
        }

        PlatformerCharacter2D player = GameData.FindInstance().sessionData.player;
        player.transform.position = transform.position;
        player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
    }

    /// <summary>
    /// Ends the linear tutorial and saves it, as TutorialUI.DisableTutorial records it.
    /// </summary>
    public static void SkipTutorial()
    {
        GameData.FindInstance().currentTutorialStep = TutorialUI.LinearTutorialStep.NumSteps;
        GameData.FindInstance().Store();
    }
}
