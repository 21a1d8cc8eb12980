/*
 * Randomises a blood splash once on Awake. It finds the child named Blood, picks one of the five
 * assigned sprites and gives it a random scale. It then mirrors the sprite half the time and sets
 * a random translucent alpha.
 */
using UnityEngine;

public class BloodSplath : MonoBehaviour
{
    public Sprite blood_01;
    public Sprite blood_02;
    public Sprite blood_03;
    public Sprite blood_04;
    public Sprite blood_05;
    Transform blood;

    void Awake()
    {
        blood = transform.FindChild("Blood");
        
        // Integer Random.Range excludes its maximum, so this yields 1 to 5, one value per sprite
        // case.
        int randBlodd = Random.Range(1, 6);
        switch (randBlodd)
        {
            case (1):
                blood.GetComponent<SpriteRenderer>().sprite = blood_01;
                break;
            case (2):
                blood.GetComponent<SpriteRenderer>().sprite = blood_02;
                break;
            case (3):
                blood.GetComponent<SpriteRenderer>().sprite = blood_03;
                break;
            case (4):
                blood.GetComponent<SpriteRenderer>().sprite = blood_04;
                break;
            case (5):
                blood.GetComponent<SpriteRenderer>().sprite = blood_05;
                break;
        }
        float z = Random.Range(2.8f, 3.5f);
        float w = Random.Range(2.8f, 3.5f);
        // Y and z share the value w while x is drawn on its own, so the splash can stretch
        // unevenly.
        blood.transform.localScale = new Vector3(z, w, w);
        // Yields 1 or 2, and only 2 mirrors x, so about half the splashes are flipped.
        int rand = Random.Range(1, 3);
        switch (rand)
        {
            case (2):
                blood.transform.localScale = new Vector3(blood.transform.localScale.x * -1, blood.transform.localScale.y, blood.transform.localScale.z);
                break;
        }
        float randColor = Random.Range(0.4f, 0.7f);
        // Reading .material gives this renderer its own material instance, so each splash keeps
        // its own alpha of 0.4 to 0.7.
        blood.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, randColor);
    }
    void Update()
    {

    }


}
