/*
 * Saves and restores an object's state through one Status struct. GetStatus fills the ID and
 * destroyed flag, then lets every IPersistentStatus component on the object add its fields.
 * ApplyStatus either removes a destroyed object or hands the struct back to those components.
 */
using UnityEngine;

//The idea is that this component contains all info needed to store the status of an object in game, no matter what this object is
public class PersistentObject : MonoBehaviour {

    public struct Status
    {
        public int SceneUniqueObjectID;
        public bool isDestroyed;

        public int chosenAppearance;
        public bool enemyInside;
        public int chosenEnabled;
        public float chosenDifficulty;
        public int chosenSequence;
        public int chosenDirection;
    }

    public int SceneUniqueObjectID;

    [HideInInspector]
    public bool isDestroyed;


    public void ApplyStatus(Status status)
    {
        if (status.isDestroyed)
        {
            // A destroyed object also removes the object its DamageableObjectBase marks for
            // destruction, so linked pieces do not reappear.
            if (GetComponent<DamageableObjectBase>() && GetComponent<DamageableObjectBase>().objectDestroyedOnDestruction)
            {
                Destroy(GetComponent<DamageableObjectBase>().objectDestroyedOnDestruction);
            }
            Destroy(gameObject);
        }
        else
        {
            IPersistentStatus[] persistentScripts = gameObject.GetComponents<IPersistentStatus>();
            foreach (var script in persistentScripts)
            {
                script.ApplyStatus(status);
            }
        }
    }

    public Status GetStatus()
    {
        Status status = new Status()
        {
            SceneUniqueObjectID = this.SceneUniqueObjectID,
            isDestroyed = this.isDestroyed
        };

        IPersistentStatus[] persistentScripts = gameObject.GetComponents<IPersistentStatus>();
        foreach (var script in persistentScripts)
        {
            // Status is a struct, so it is passed by ref. Without ref, each component would write
            // into a copy and its fields would be lost.
            script.GetStatus(ref status);
        }
        return status;
    }

    public interface IPersistentStatus
    {
        void ApplyStatus(Status status);
        void GetStatus(ref Status status);
    }
}
