/*
 * Drives an enemy tank that patrols between two path points and stops to fire a railgun once its
 * cannon points at the player. StateMoving moves the tank, counts down the attack timer and turns
 * the cannon one step toward the player each frame. When the cannon is within 5 degrees of the
 * target and the timer has run out, it shifts to StateAttack, which waits for the railgun to
 * finish, resets the timer and shifts back. Freezing halves movement and turning speed.
 */
using UnityEngine;

public class W02TankStateMachine : StateMachineComponent, IOnChangeIsFrozen
{
	public Animator animator;
	public PathDefinition pathDefinition;
	public GameObject tankGameObject;
	public LayerMask whatToHit;
	public float speed;
	private float actualSpeed;

    public Transform cannonPivotTransform;
    public GameObject cannonGameObject;
    public int viewDistance;
    public int cannonRotationLimit;
    protected bool isLookingAtPlayer;
	public int rotationSpeed = 40;
	private int actualRotationSpeed = 40;
	public bool isMoving = true;

	private float actualtimeBetweenAttacks;
    public float timeBetweenAttacks;
	private GameObject contactDamageColider;

	private Vector3 actualShootingDirection;
	private DamageableObjectEnemy damageableObjectEnemy;
	public GameObject particleDamage;
	public ParticleSystem particleMove;
	
	public Railgun railgun;

	protected override void Start(){
		AddState (new StateMoving (this));
        AddState(new StateAttack(this));
        // The pause is scaled once by the global shooting frequency, so a factor of 0.5 turns a 4
        // second pause into 2.
        timeBetweenAttacks *= GameMaster.gm.enemiesGlobalShootingFrequency;
        actualtimeBetweenAttacks = timeBetweenAttacks;
		contactDamageColider = GetComponentInChildren<CheckPlayerTrigger>().gameObject;
		base.Start();

		// Range(0,2) yields 0 or 1, which becomes -1 or 1; both body parts get that exact x scale,
		// so the tank faces a random side.
		float randomScaling = (Random.Range(0,2) * 2 ) - 1;
		CommonTools.FindInHierarchy(tankGameObject.transform, "Part_01").transform.localScale = new Vector3(randomScaling, CommonTools.FindInHierarchy(tankGameObject.transform, "Part_01").localScale.y, CommonTools.FindInHierarchy(tankGameObject.transform, "Part_01").localScale.z);
		CommonTools.FindInHierarchy(tankGameObject.transform, "Part_02").transform.localScale = new Vector3(randomScaling, CommonTools.FindInHierarchy(tankGameObject.transform, "Part_02").localScale.y, CommonTools.FindInHierarchy(tankGameObject.transform, "Part_02").localScale.z);

		damageableObjectEnemy = GetComponentInChildren<DamageableObjectEnemy>();


        actualSpeed = speed;
		actualRotationSpeed = rotationSpeed;
	}

	public override void Update(){
		base.Update();
		// Once health falls under half of initialHealth, the damage effect is switched on; nothing
		// here switches it off.
		if (damageableObjectEnemy.Health < damageableObjectEnemy.initialHealth * .5f){
			particleDamage.SetActive(true);
		}
	}
	
	/// <summary>
	/// Returns the direction's angle plus 180 degrees, kept within 0 to 360: right (1,0) gives 180,
	/// down gives 90, up gives 270, and left gives 360, which wraps to 0. The raw direction is also
	/// kept in actualShootingDirection.
	/// </summary>
	public float CalculateTargetAngle(Vector3 direction) {
		actualShootingDirection = direction;
        //Calculando o Angulo

        direction.Normalize(); // normalize it 

        float rotateDegree = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg; // get angle in radians and convert them to degree
        rotateDegree += 180f;

        //Aidionando o offset para destorcer o angulo
        rotateDegree += (rotateDegree < 0) ? 360 : 0;
        rotateDegree -= (rotateDegree >= 360f) ? 360 : 0;

		return rotateDegree;
	}

	public void ThisFrameRotation(Vector3 direction, float rotationStep)
    {
		float rotationDegree = CalculateTargetAngle(direction);

        // Within 5 degrees counts as aimed; this flag lets StateMoving start an attack, and the
        // cannon does not turn on that frame.
        if(Mathf.Abs(cannonGameObject.transform.localRotation.eulerAngles.z - rotationDegree) < 5.0f)
            {
			isLookingAtPlayer = true;
			return;
		}else{
			isLookingAtPlayer = false;
		}

        // Each block below applies only when the target is within cannonRotationLimit of 0 or 180
        // (with a limit of 30, above 150 or below 30). It picks a direction from which side of 90
        // the cannon and target lie on, turns one step and returns.
        if (cannonGameObject.transform.localRotation.eulerAngles.z > 90f)
        {
            if (rotationDegree > 180 - cannonRotationLimit || rotationDegree < cannonRotationLimit)
            {
                if (rotationDegree < cannonGameObject.transform.localRotation.eulerAngles.z && rotationDegree > 90.0f)
                {
					// A step is rotationStep * deltaTime degrees; at 40 and 0.02 seconds that is
					// 0.8 degrees this frame.
					cannonGameObject.transform.localRotation = Quaternion.AngleAxis(cannonGameObject.transform.localRotation.eulerAngles.z - rotationStep * Time.deltaTime, Vector3.forward);
					return;
                }
            }
        }
        if (cannonGameObject.transform.localRotation.eulerAngles.z > 90f)
        {
            if (rotationDegree > 180 - cannonRotationLimit || rotationDegree < cannonRotationLimit)
            {
                if (rotationDegree > cannonGameObject.transform.localRotation.eulerAngles.z && rotationDegree > 90.0f)
                {
					cannonGameObject.transform.localRotation = Quaternion.AngleAxis(cannonGameObject.transform.localRotation.eulerAngles.z + rotationStep * Time.deltaTime, Vector3.forward);
					return;
                }
            }
        }
        if(cannonGameObject.transform.localRotation.eulerAngles.z < 90f)
        {
            if (rotationDegree > 180 - cannonRotationLimit || rotationDegree < cannonRotationLimit)
            {
                if (rotationDegree > cannonGameObject.transform.localRotation.eulerAngles.z && rotationDegree < 90.0f)
                {
					cannonGameObject.transform.localRotation = Quaternion.AngleAxis(cannonGameObject.transform.localRotation.eulerAngles.z + rotationStep * Time.deltaTime, Vector3.forward);
					return;
                }
            }
        }
        if (cannonGameObject.transform.localRotation.eulerAngles.z > 90f)
        {
            if (rotationDegree > 180 - cannonRotationLimit || rotationDegree < cannonRotationLimit)
            {
                if (rotationDegree < cannonGameObject.transform.localRotation.eulerAngles.z && rotationDegree < 90.0f)
                {
					cannonGameObject.transform.localRotation = Quaternion.AngleAxis(cannonGameObject.transform.localRotation.eulerAngles.z + rotationStep * Time.deltaTime, Vector3.forward);
					return;
                }
            }
        }
        if (cannonGameObject.transform.localRotation.eulerAngles.z < 90f)
        {
            if (rotationDegree > 180 - cannonRotationLimit || rotationDegree < cannonRotationLimit)
            {
                if (rotationDegree < cannonGameObject.transform.localRotation.eulerAngles.z && rotationDegree < 90.0f)
                {
					cannonGameObject.transform.localRotation = Quaternion.AngleAxis(cannonGameObject.transform.localRotation.eulerAngles.z - rotationStep * Time.deltaTime, Vector3.forward);
					return;
                }
            }
        }
        if (cannonGameObject.transform.localRotation.eulerAngles.z < 90f)
        {
            if (rotationDegree > 180 - cannonRotationLimit || rotationDegree < cannonRotationLimit)
            {
                if (rotationDegree > cannonGameObject.transform.localRotation.eulerAngles.z && rotationDegree > 90.0f)
                {
					cannonGameObject.transform.localRotation = Quaternion.AngleAxis(cannonGameObject.transform.localRotation.eulerAngles.z - rotationStep * Time.deltaTime, Vector3.forward);
					return;
                }
            }
        }

        //Os apontamentos que estão grudados nos limites funcionam soh como uma paredinha, indicam por onde o angulo nao pode passar nunca
        if (rotationDegree > cannonRotationLimit && rotationDegree < 90)
        {
			// Turning stops once the cannon is within 1 degree of the limit; the branch below does
			// the same against 180 minus the limit.
			if (System.Math.Abs(cannonGameObject.transform.localRotation.eulerAngles.z - cannonRotationLimit) > 1)
            
				cannonGameObject.transform.localRotation = Quaternion.AngleAxis(cannonGameObject.transform.localRotation.eulerAngles.z + rotationStep * Time.deltaTime, Vector3.forward);
			
        }
        else if (rotationDegree < 180 - cannonRotationLimit && rotationDegree > 90){
			
			if (System.Math.Abs(cannonGameObject.transform.localRotation.eulerAngles.z - 180 + cannonRotationLimit) > 1)
				cannonGameObject.transform.localRotation = Quaternion.AngleAxis(cannonGameObject.transform.localRotation.eulerAngles.z - rotationStep * Time.deltaTime, Vector3.forward);
		}

}
	public void OnChangeIsFrozen(bool isFrozen){
		if (isFrozen){
			// rotationSpeed is an int, so halving truncates: 41 becomes 20.
			actualSpeed = speed / 2f;
			actualRotationSpeed = rotationSpeed / 2;
		}else{
			actualSpeed = speed;
			actualRotationSpeed = rotationSpeed;
		}
	}

	public class StateMoving : State<W02TankStateMachine> {
		public StateMoving(W02TankStateMachine machine) : base(machine) {}

		/// <summary>
		/// Left and Right also index pathDefinition.Points as 0 and 1, so the tank heads for the
		/// point of its current direction.
		/// </summary>
		public enum CurrentMovingDirection {
			Left,
			Right,
			NumElements
		}
		public CurrentMovingDirection currentMovingDirection;

		public override void OnEnter(State previousState){
			if (machine.isMoving){
			machine.animator.SetBool("Move", true);
			machine.animator.SetInteger("MovingDirection", GetAnimationDirection());
				}
			machine.particleMove.Play(true);
		}

		public override void Update(){
			base.Update();
			// The attack timer counts down only in this state, and StateAttack refills it when
			// leaving.
			machine.actualtimeBetweenAttacks -= Time.deltaTime;

			// isLookingAtPlayer comes from the previous frame's ThisFrameRotation call below.
			if (machine.isLookingAtPlayer && machine.actualtimeBetweenAttacks <= 0){
				Shift(typeof(StateAttack));
			}
			else if (machine.isMoving){
				machine.tankGameObject.transform.position = Vector3.MoveTowards(
					machine.tankGameObject.transform.position,
					machine.pathDefinition.Points[(int)currentMovingDirection].position,
					Time.deltaTime * machine.actualSpeed);

				// MoveTowards lands exactly on the target once the remaining distance is under one
				// step, so this equality does occur and flips the patrol direction.
				if (machine.tankGameObject.transform.position == machine.pathDefinition.Points[(int)currentMovingDirection].position){
					if (currentMovingDirection == CurrentMovingDirection.Left){
						currentMovingDirection = CurrentMovingDirection.Right;
						machine.animator.SetInteger("MovingDirection", GetAnimationDirection());
					}
					else{
						currentMovingDirection = CurrentMovingDirection.Left;
						machine.animator.SetInteger("MovingDirection", GetAnimationDirection());
					}
				}
			}

			// Aims from the cannon pivot at the player's center using the turning speed, which may
			// be halved; this also runs on the frame the state shifts.
			machine.ThisFrameRotation(GameData.FindInstance().sessionData.player.playerCenter.position - machine.cannonPivotTransform.transform.position, machine.actualRotationSpeed);
		}

		public int GetAnimationDirection(){

			// Part_01's x scale is the random flip from Start, and a negative scale swaps the
			// direction sent to the animator: moving Left with scale -1 returns 1 (Right).
			Transform tankTransform = CommonTools.FindInHierarchy(machine.tankGameObject.transform, "Part_01").transform;

			CurrentMovingDirection x;
			if (currentMovingDirection == CurrentMovingDirection.Left)
				x = (tankTransform.localScale.x > 0) ? CurrentMovingDirection.Left : CurrentMovingDirection.Right;
			else
				x = (tankTransform.localScale.x> 0) ? CurrentMovingDirection.Right : CurrentMovingDirection.Left;

			return (int)x;
		}
}
	public class StateAttack : State<W02TankStateMachine> {
		public StateAttack(W02TankStateMachine machine) : base(machine){}
		
		public override void OnEnter(State previousState){
			machine.railgun.InitShoot();
			machine.animator.SetBool("Move", false);
			machine.particleMove.Stop(true);
		}
		
		public override void Update(){
			base.Update();
			// Returns to patrol when the railgun stops shooting, refilling the full pause before
			// the next attack.
			if (!machine.railgun.isShooting){
				machine.actualtimeBetweenAttacks = machine.timeBetweenAttacks;
				Shift(typeof(StateMoving));
			}
		}
    }
}
