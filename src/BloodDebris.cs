/*
 * Leaves blood stains where a debris body hits surfaces. On each of the first two collisions
 * faster than 5 units per second, OnCollisionEnter2D builds a BloodStain record from the contact
 * normal. It stores that record in the current level's list and spawns its sprite through
 * InstantiateBloodStain, which can also rebuild a stain from a stored record. The body is
 * destroyed once its bounce count reaches destroyAfterNumBounces.
 */
using UnityEngine;

public class BloodDebris : MonoBehaviour {

	/// <summary>
	/// Everything needed to redraw one stain: position, an index into stainSprites, tint, rotation
	/// angle and scale.
	/// </summary>
	public struct BloodStain
	{
		public Vector3 position;
		public int textureIndex;
		public Color color;
		public float angle;
        public Vector3 scale;

	}
	public GameObject bloodStainPrefab;
	public GameObject particleOnLand;
    public Sprite[] stainSprites;

	public Color bloodStainColor;
	public Color bloodStainColor2;
	int numBounces = 0;
    public float reducedAlphaModifier = 0.75f;

    public int destroyAfterNumBounces = 10000;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnCollisionEnter2D(Collision2D col)
    {
        numBounces++;
        Vector2 v = GetComponent<Rigidbody2D>().velocity;
        // numBounces is incremented first, so only the first and second collisions can leave a
        // stain.
        if (numBounces < 3 && v.magnitude > 5)
        {
            // An upward hit on the one-way layer leaves no stain, but the bounce still counts
            // toward destruction.
            if(v.y> 0 && col.gameObject.layer == LayerMask.NameToLayer("CollisionOneWay"))
                return;
            BloodStain b = new BloodStain();
            b.angle = 0;
            Vector3 translateContactPoint = new Vector3(0, -0.1f);

            // Floor hits keep full alpha and the default 0.1 downward offset; the wall and ceiling
            // branches below use the reducedAlphaModifier field instead.
            float reducedAlphaModifier = 1;
            // A normal within squared distance 0.1 of (1,0) marks a right-facing wall: the stain
            // turns 90 degrees and shifts 0.1 along +x, before the 1 to 1.5 random stretch.
            if ((col.contacts[0].normal - new Vector2(1, 0)).sqrMagnitude <0.1f )
            {
                b.angle = 90;
                translateContactPoint = new Vector3(0.1f, 0);
                reducedAlphaModifier = this.reducedAlphaModifier;
            }
            else if ((col.contacts[0].normal - new Vector2(-1, 0)).sqrMagnitude < 0.1f)
            {
                b.angle = -90;
                translateContactPoint = new Vector3(-0.1f, 0);
                reducedAlphaModifier = this.reducedAlphaModifier;
            }
            else if ((col.contacts[0].normal - new Vector2(0, -1)).sqrMagnitude < 0.1f)
            {
                b.angle = 180;
                translateContactPoint = new Vector3(0, -0.1f);
                reducedAlphaModifier = this.reducedAlphaModifier;
            }
            translateContactPoint *= Random.Range(1f, 1.5f);
            b.position = CommonTools.ToVector3(col.contacts[0].point) + translateContactPoint;
            b.color = Color.Lerp(bloodStainColor, bloodStainColor2, Random.Range(0f, 1f));
            // Example: with the default modifier 0.75 and a random factor of 0.5, a wall stain
            // keeps 0.375 of the blended colour's alpha.
            b.color.a *= reducedAlphaModifier * Random.Range(0.35f, 0.8f);
            b.textureIndex = Random.Range(0, stainSprites.Length);
            // X is mirrored at random, each axis gets a 0.8 to 1.2 factor, and the whole vector is
            // then scaled by about 1.667.
            b.scale = new Vector3(((Random.Range(0, 2) == 0) ? 1 : -1) * Random.Range(0.8f, 1.2f), 1 * Random.Range(0.8f, 1.2f), 1f) * 1.66666f;
            World.FindInstance().currentLevel.BloodStainsStructs.Add(b);
            InstantiateBloodStain(this, b);
            if (particleOnLand)
            {

                Instantiate(particleOnLand, b.position,
                    Quaternion.AngleAxis(b.angle, Vector3.back));
            }
        }

       

        if(numBounces>=destroyAfterNumBounces)
            Destroy(gameObject);
    }

    void OnTriggerEnter2D(Collider2D col)
    {

        if (col.tag == "DoorBlocker")
        {
           
            // A count past 3 stops any further stains; the next collision destroys the body only
            // if destroyAfterNumBounces is at most 101.
            this.numBounces = 100;
        }
    }
        

	/// <summary>
	/// Static, so a stored BloodStain can be drawn from any BloodDebris that has the prefab;
	/// textureIndex must be valid for that object's stainSprites.
	/// </summary>
	public static void InstantiateBloodStain(BloodDebris bloodDebris, BloodDebris.BloodStain bloodStain)
	{
		if(bloodDebris.bloodStainPrefab)
		{
         
			GameObject go = (GameObject)Instantiate(bloodDebris.bloodStainPrefab, bloodStain.position, Quaternion.AngleAxis(bloodStain.angle, Vector3.forward));
			go.GetComponent<SpriteRenderer>().color = bloodStain.color;
            go.GetComponent<SpriteRenderer>().sprite = bloodDebris.stainSprites[bloodStain.textureIndex];
            go.transform.localScale = bloodStain.scale;

		}
	}

}
