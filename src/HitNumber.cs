/*
 * Shows a floating hit number made of three stacked UI Text children that share one string and
 * scale. It drifts sideways, fades during its last 0.4 seconds and destroys its own GameObject
 * when lifeTime runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class HitNumber : MonoBehaviour {
    public Color color;
    public string txt;
    public float size;
    public float lifeTime;
    // Sideways drift in units per second, picked at random so numbers of close hits part.
    public float randSpeed;
    private Text text;
    private Text text2;
    private Text text3;

    private float actualTime = 0;

	// Use this for initialization
	void Awake () {
        text = transform.FindChild("Canvas").FindChild("Text").GetComponent<Text>();
        text2 = transform.FindChild("Canvas").FindChild("Text2").GetComponent<Text>();
        text3 = transform.FindChild("Canvas").FindChild("Text3").GetComponent<Text>();
        UpdateTxt();
        // lifeTime is read only here, so changing it after Awake does not lengthen the countdown.
        actualTime = lifeTime;
        randSpeed = Random.Range(-1f, 1f);
	}
	
	// Update is called once per frame
	void Update () {
        actualTime -= Time.deltaTime;
        transform.position += new Vector3(randSpeed * Time.deltaTime, 0f, 0f);

        // Alpha drops by deltaTime each frame, so over the final 0.4 s each text loses about 0.4
        // alpha in total.
        if(actualTime < 0.4f) {
            text.color = new Vector4(text.color.r, text.color.g, text.color.b, text.color.a - Time.deltaTime);
            text2.color = new Vector4(text2.color.r, text2.color.g, text2.color.b, text2.color.a - Time.deltaTime);
            text3.color = new Vector4(text3.color.r, text3.color.g, text3.color.b, text3.color.a - Time.deltaTime);
        }

        if(actualTime <= 0) {
            Destroy(gameObject);
        }
	}

    /// <summary>
    /// Only the first Text takes the color, while all three get the text and the same uniform scale
    /// on their parent RectTransform. Awake runs this with the field values it finds, so code that
    /// sets txt, color or size after spawning must call it again.
    /// </summary>
    public void UpdateTxt() { 
        text.text = txt;
		text.color = color;
		text.GetComponentInParent<RectTransform> ().localScale = new Vector3 (size, size, size);
        text2.text = txt;
		text2.GetComponentInParent<RectTransform> ().localScale = new Vector3 (size, size, size);
        text3.text = txt;
		text3.GetComponentInParent<RectTransform> ().localScale = new Vector3 (size, size, size);
    }
}
