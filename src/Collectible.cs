/*
 * Ink or health pickup. It is launched with a random velocity, becomes collectable after a delay,
 * and is collected when the player's collection point is near enough, when auto-collection fires,
 * or when the player is dead and modifier 28 is set. Collection applies the effect once, spawns
 * particles that are pulled toward the player every physics step, and destroys the pickup after 2
 * s. An uncollected pickup expires after its scaled lifetime.
 */
using UnityEngine;

public class Collectible : MonoBehaviour {

	public int ink;
	[HideInInspector]
	public float scale;
	private Rigidbody2D rigidbody2D;
	private PlatformerCharacter2D player;
	private Animator animator;
	public float maxLifeTime = 2.5f;
	public float extraLifeTime = 0f;
	public float velocityYRange = 1110;
	public float velocityXRange = 1110;
	private bool isCollected = false;	
	private float timeSinceCollected = 0;
	private Vector3 positionWhenCollected;
	private float lifeTime = 0;
	private bool landPlayed = false;
	public ParticleSystem particleConsumed;
	public ParticleSystem particleDestroyed;
	public ParticleSystem particleOnConsumption;
	
	public bool isHealer;
	public int bonusHealth;
	
	private ParticleSystem ps;
	private ParticleSystem.Particle[] particlesArray;
	private Vector3[] particleTargetOffsetsArray;
	
	private GameData gameData;
	private SessionData sessionData;
	private GuiCamera guiCamera;
	private ComboSystem comboSystem;
	
	[HideInInspector]
	public float timeToEnableCollection = 0;
	[HideInInspector]
	public float timeToAutoCollection = 0;
	[HideInInspector]
	public bool autoCollection = false;
	private bool autoCollect = false;

	private bool hasBeenHealthAmountSet = false;
		
	// Use this for initialization
	void Start () {
		player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlatformerCharacter2D>();
		rigidbody2D = GetComponent<Rigidbody2D>();
		
		animator = transform.GetComponentInHierarchy<Animator>();
		
		// Healers get 4 to 6 health (the integer upper bound is exclusive), scale 1.5 and 1.5 s
		// more life. SetHealthAmmount skips this only if it is called before Start.
		if(isHealer && ! hasBeenHealthAmountSet) {
			bonusHealth = Random.Range(4, 7);
			scale = 1.5f;
			transform.localScale = new Vector3(scale, scale, scale);
			maxLifeTime += 1.5f;
		}

		
		// Horizontal speed can go either way, but vertical speed is never downward.
		rigidbody2D.velocity = new Vector2( Random.Range(-velocityXRange, velocityXRange), Random.Range(0, velocityYRange));
		maxLifeTime += Random.Range(0,0.5f);
		
		GetComponent<CircleCollider2D>().radius *= Random.Range(0.7f,1.0f);
		gameData = GameData.FindInstance();		
		comboSystem = GameMaster.gm.comboSystem;
		guiCamera = GameMaster.gm.guiCamera;
	}
	
	void FixedUpdate () {
		
		// Both delays come from the spawner. While collection is still disabled, the return below
		// also pauses the lifetime count.
		timeToEnableCollection -= Time.deltaTime;
		timeToAutoCollection -= Time.deltaTime;

		if(timeToEnableCollection > 0) return;
		
		if(autoCollection && timeToAutoCollection < 0) {
			autoCollect = true;
		}

				
		if(!isCollected) {
			
			// The landing animation plays once, when the pickup nearly stops and is not yet
			// collected.
			if( rigidbody2D.velocity.magnitude < 0.1f && !landPlayed) {
				landPlayed = true;
				animator.Play("Ink_Land");
			}
		}
		
		float distance = (player.GetCollectionPoint() - transform.position).magnitude;
		// The pickup radius is 5 × (InkPickupRange modifier + 1% per point of modifier 13 + 5% of
		// ComboShieldInkRange per held shield). For example, a modifier of 1 with 10 points and no
		// shields gives 5 × 1.1 = 5.5.
		float collectibleDistance = 5 * (
			gameData.GetPlayerParameter(GameData.PlayerParameterType.InkPickupRange).GetModifier() +0.01f*gameData.sessionData.inventory.modifiers[13] +
			0.05f*gameData.GetPlayerParameter( GameData.PlayerParameterType.ComboShieldInkRange ).value * GameData.FindInstance().sessionData.player.comboShieldCounter
		);
				
		if(distance < collectibleDistance || (player.isDead && GameData.FindInstance().sessionData.inventory.modifiers[28] > 0 ) || autoCollect) {
			isCollected = true;
			positionWhenCollected = transform.position;
			rigidbody2D.simulated = false;
		}
		
		if(isCollected) {
			// timeSinceCollected is 0 only on the first collected step, because it is increased
			// right after. This is why Consume and the spawns run once.
			if(timeSinceCollected == 0) {
				Consume();
				ps = (ParticleSystem)Instantiate(particleConsumed, transform.position, transform.rotation);
				Instantiate(particleOnConsumption, transform.position, transform.rotation);
				animator.gameObject.SetActive(false);
			}
			
			timeSinceCollected += Time.deltaTime;
				
			
			if(ps != null) {
				// The offsets are made once per pickup. Squaring the random values bunches them
				// near the target, and each axis stays within ±0.5.
				if(particlesArray == null) {
					particlesArray = new ParticleSystem.Particle[ps.maxParticles];
					particleTargetOffsetsArray = new Vector3[ps.maxParticles];
					for(int i = 0; i < particleTargetOffsetsArray.Length; i++) {
							float x = Random.Range(0,1f);
							x *= x;
							float y = Random.Range(0,1f);
							y *= y;
							particleTargetOffsetsArray[i] = new Vector3(x*Mathf.Sign(Random.Range(-1f,1f)), y*Mathf.Sign(Random.Range(-1f,1f)), 0) * 0.5f;
					}
				}
				
				ps.GetParticles(particlesArray);
				for(int i = 0; i < particlesArray.Length; i++) {
					ParticleSystem.Particle p = particlesArray[i];
					// The pull factor grows with the square of elapsed time. With a 0.02 s step it
					// is 0.44 at 0.5 s and 1.76 at 1 s, and Lerp clamps that to 1, so the
					// particles snap to the player.
					p.position = Vector3.Lerp(p.position, player.GetCollectionPoint() + particleTargetOffsetsArray[i], 
						((timeSinceCollected/0.5f)*(timeSinceCollected/0.5f))*Time.fixedDeltaTime*22.0f
						);
					Color c = p.color;
					// Alpha falls from 1 at about 1.1 units to 0 at about 0.43 units from the
					// collection point.
					c.a = Mathf.Clamp((p.position - player.GetCollectionPoint()).magnitude * 1.5f - 0.65f, 0, 1);
					
					// Particle size follows the pickup's scale and shrinks as particles approach;
					// it reaches full size at 1.6 units or more.
					p.size = transform.localScale.x * 0.66f * Mathf.Min((p.position - player.GetCollectionPoint()).magnitude/2.0f + 0.2f, 1.0f);
					
					p.color = c;
					particlesArray[i] = p;
				}
				ps.SetParticles(particlesArray, particlesArray.Length);

			}
			
			if(timeSinceCollected > 2) {
				Destroy(gameObject);
			}
		} else {			
			lifeTime += Time.deltaTime;
			// For example, a 2.5 s base plus a 0.3 s random extra, with modifier 1 and no extra
			// time, expires after 2.8 s.
			if(lifeTime > maxLifeTime*gameData.GetPlayerParameter(GameData.PlayerParameterType.InkLifeTime).GetModifier()+extraLifeTime) {
				Instantiate(particleDestroyed, transform.position, transform.rotation);
				Destroy(gameObject);
			}
		}
	}
	
	/// <summary>
	/// Healing is clamped to MaxHealth, and the stat records only the gain: 8 of 10 plus 5 gives 10
	/// and adds 2. Either effect adds 0.3 s to the combo, up to comboTime.
	/// </summary>
	private void Consume() {
		if(!isHealer) {
			player.ConsumeInk(ink);
		} else {
			player.StartCoroutine(player.ShowHealAmount(bonusHealth, true));
			int previousHealth = GameData.FindInstance().sessionData.playerData.Health;
			GameData.FindInstance().sessionData.playerData.Health += bonusHealth;
			if(GameData.FindInstance().sessionData.playerData.Health > GameData.FindInstance().sessionData.playerData.MaxHealth) {
				GameData.FindInstance().sessionData.playerData.Health = GameData.FindInstance().sessionData.playerData.MaxHealth;
			}
			GameMaster.gm.inGameUi.healthBar.UpdateHealth(GameData.FindInstance().sessionData.playerData.Health, GameData.FindInstance().sessionData.playerData.MaxHealth);
			HeroStats.IncrementStat(HeroStats.StatsNames.HealthOrbsRegen, GameData.FindInstance().sessionData.playerData.Health - previousHealth);
		}
		comboSystem.Addtime(0.3f);
	}
	
	/// <summary>
	/// Sets the ink and a uniform scale. Unlike the health setter, it does not stop Start from
	/// applying the healer defaults.
	/// </summary>
	public void SetInkAmmount(int inkValue, float scale) {
		ink = inkValue;
		this.scale = scale;
		transform.localScale = new Vector3(scale, scale, scale);
	}

	public void SetHealthAmmount(int health, float scale) {
		bonusHealth  = health;
		this.scale = scale;
		hasBeenHealthAmountSet = true;
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
