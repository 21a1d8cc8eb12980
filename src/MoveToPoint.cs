/*
 * Moves an object between path points in one of two modes. PointsInZones asks PathPoints for a
 * point in the player's vertical column and eases each leg over about two seconds, optionally
 * tilting on mostly horizontal legs. PointsFromMesh builds a four-direction neighbour graph of the
 * PathBossPoint children at Start, then walks to the neighbour with the highest priority at
 * constant speed while turning to face the target; priorities change on each arrival. Four short
 * raycasts decide whether the object is behind scenery, which switches to the faster move and turn
 * speeds.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveToPoint : MonoBehaviour {

	public PathPoints pathPoints;
	public Transform pointsMeshTransform;
	private PathBossPoint[] pathBossPoints;


	public enum MoveType{
		PointsInZones,
		PointsFromMesh
	}
	public MoveType moveType;

	private Transform toMovePoint;
	private Vector3 startPoint;
	private Vector3 startRotationEuler;
	/// <summary>
	/// Progress of the current eased leg, from 0 to 1; reset to 0 on arrival.
	/// </summary>
	private float speedInterpolator;
	private bool isFlying;

	private PlatformerCharacter2D player;

	/// <summary>
	/// The next target, picked while not flying; Update copies it into toMovePoint when a new leg
	/// starts.
	/// </summary>
	private Transform lastChosenPoint;

	public bool rotateToMovingDirection;
	public Transform objectToRotate;
	public float maxDeviationAngle;

	public int linearMovingSpeed = 25;
	public int behindTheSceneSpeed = 300;
	private int movingSpeed = 25;

	private int rotationSpeed = 75;
	public int rotationSpeedBasic = 75;
	public int behindTheSceneRotationSpeed = 800;

	public int playerPriorityValue = 8;

	/// <summary>
	/// Widens each 90 degree direction sector by epsilon times 45 degrees on both sides; with 0.1
	/// that is 4.5 degrees, so a point near a diagonal can be a neighbour in two directions.
	/// </summary>
	public float neighbourHoodEpsilon = 0.1f;
	public bool stopWhileRotating;

	private bool stopped;
	[HideInInspector]
	public bool isBehindScene;

	void Start(){
		if(!objectToRotate){
			objectToRotate = transform;
		}
		player = GameData.FindInstance().sessionData.player;

		if(moveType == MoveType.PointsFromMesh){
			pathBossPoints = pointsMeshTransform.GetComponentsInChildren<PathBossPoint>();
			GeneratePathBossPointsNeighbours();
		}



		// In mesh mode lastChosenPoint is still null for both calls, so both return the point
		// nearest the player and the first leg goes there.
		toMovePoint = ChoosePoint();
		lastChosenPoint = ChoosePoint();
	}

	void Update () {

		// A new leg starts only when not flying. When both the new target and the current one are
		// behind the scene, the new target's behind-scene neighbours lose 20 priority.
		if(lastChosenPoint != toMovePoint && !isFlying){
			if(moveType == MoveType.PointsFromMesh && lastChosenPoint.GetComponent<PathBossPoint>().isBehindScene && toMovePoint.GetComponent<PathBossPoint>().isBehindScene){
				foreach(PathBossPoint neighbour in lastChosenPoint.GetComponent<PathBossPoint>().neighbours){
					if(neighbour!=null && neighbour.isBehindScene){
						neighbour.priority-=20;
					}
				}
			}
			toMovePoint = lastChosenPoint;
			startPoint = transform.position;
			// With stopWhileRotating, movement halts until the object faces the new target.
			if(moveType == MoveType.PointsFromMesh && GetTargetRotation()!=objectToRotate.localRotation && stopWhileRotating){
				stopped = true;
			}

		}

		// The object counts as behind the scene only when all four rays, from 2 to 4 units out up,
		// left, right and down, hit something; any miss restores the normal speeds.
		if(CommonTools.RaycastFromTo(transform.position + Vector3.up*2f, transform.position + Vector3.up*4f, 1).transform){
			if(CommonTools.RaycastFromTo(transform.position + Vector3.left*2f, transform.position + Vector3.left*4f, 1).transform){
				if(CommonTools.RaycastFromTo(transform.position + Vector3.right*2f, transform.position + Vector3.right*4f, 1).transform){
					if(CommonTools.RaycastFromTo(transform.position + Vector3.down*2f, transform.position + Vector3.down*4f, 1).transform){
						isBehindScene = true;
						movingSpeed = behindTheSceneSpeed;
						rotationSpeed = behindTheSceneRotationSpeed;
					}else{
						isBehindScene = false;
						movingSpeed = linearMovingSpeed;
						rotationSpeed = rotationSpeedBasic;
					}
				}else{
					isBehindScene = false;
					movingSpeed = linearMovingSpeed;
					rotationSpeed = rotationSpeedBasic;
				}
			}else{
				isBehindScene = false;
				movingSpeed = linearMovingSpeed;
				rotationSpeed = rotationSpeedBasic;
			}
		}else{
			isBehindScene = false;
			movingSpeed = linearMovingSpeed;
			rotationSpeed = rotationSpeedBasic;
		}

		if(GetTargetRotation() == objectToRotate.localRotation){
			stopped = false;
		}



		if(moveType == MoveType.PointsFromMesh){
			// Turns at rotationSpeed times Deg2Rad times 100 degrees per second; with 75 that is
			// about 131 degrees per second.
			if(stopped && stopWhileRotating || !stopWhileRotating){
				objectToRotate.localRotation = Quaternion.RotateTowards(objectToRotate.localRotation, GetTargetRotation(), rotationSpeed*Mathf.Deg2Rad*Time.deltaTime*100f); 
			}
		}

		if(!stopped){
			if(transform.position != toMovePoint.position){
				// The value rises 0.5 per second and is held at 1, so a leg lasts about 2
				// seconds. The cosine curve eases the start and the end; the value 0.5 gives the
				// midpoint.
				speedInterpolator+=Time.deltaTime*0.5f;
				if(speedInterpolator>1f){
					speedInterpolator = 1f;
				}
				if(moveType == MoveType.PointsInZones){
					// The eased factor is 1 minus (cos(pi s) + 1) / 2; for example s = 0.25 gives
					// about 0.15. The tilt follows sin(pi s), so it reaches maxDeviationAngle at
					// mid-leg and is zero at both ends; moving right gives a negative angle.
					transform.position = Vector3.Lerp(startPoint, toMovePoint.position, 1f-(Mathf.Cos(speedInterpolator*Mathf.PI)+1)/2f );
					if(rotateToMovingDirection){
						if(Mathf.Abs(toMovePoint.position.y - startPoint.y) < Mathf.Abs(toMovePoint.position.x - startPoint.x)){		
							objectToRotate.rotation = Quaternion.Euler(Vector3.Lerp(new Vector3(0f,0f,0f), new Vector3(0f,0f,toMovePoint.position.x>startPoint.x ? -maxDeviationAngle : maxDeviationAngle), Mathf.Sin(speedInterpolator*Mathf.PI)));
					
						}
					}
				}else if(moveType == MoveType.PointsFromMesh){
					// Mesh mode moves at a constant speed instead of easing.
					transform.position = Vector3.MoveTowards(transform.position, toMovePoint.position, Time.deltaTime * movingSpeed);
				}

				isFlying = true;
			}else{
			
			
				isFlying = false;

				// On arrival every point gains 5 priority; if the reached point is behind the
				// scene, each visible point other than lastChosenPoint gains 11 more, 16 in total.
				if(moveType == MoveType.PointsFromMesh){
					foreach(PathBossPoint point in pathBossPoints){
						
						point.priority+=5;
						if(toMovePoint.GetComponent<PathBossPoint>().isBehindScene && !point.isBehindScene && point!=lastChosenPoint){
							point.priority+=11;
						}
					}

					toMovePoint.GetComponent<PathBossPoint>().isBeingVisited = true;




				}
				speedInterpolator = 0f;

			}
			// While standing on a point, a new target is picked each frame until the next leg
			// starts.
			if(!isFlying){
				lastChosenPoint = ChoosePoint();
			}
		}
	}

	/// <summary>
	/// Turns the direction to the target into a Z rotation of minus its angle, adding 180 degrees
	/// when the direction is at least as horizontal as vertical. For example (1, 0) gives 180
	/// degrees and (0, 1) gives -90.
	/// </summary>
	public Quaternion GetTargetRotation(){
		Vector3 rotationVector = toMovePoint.position - transform.position;
		rotationVector = rotationVector.normalized;
		float angle = Mathf.Atan2(rotationVector.y, rotationVector.x) * Mathf.Rad2Deg;

		if(Mathf.Abs(rotationVector.x)-Mathf.Abs(rotationVector.y) < 0f){
			return Quaternion.AngleAxis(-angle,Vector3.forward);
		}else{
			return Quaternion.AngleAxis(-angle+180f,Vector3.forward);
		}
	}

	public Transform ChoosePoint(){
		
		if(moveType == MoveType.PointsInZones){
			return pathPoints.GetPointInVerticalColumn(player.playerCenter.position, true);
		}else{

			if(lastChosenPoint){
				return lastChosenPoint.GetComponent<PathBossPoint>().GetNeighbourWithHighestPriority().transform;
			}else{
				// Scans for the point nearest the player, starting from the first entry, so at
				// least one PathBossPoint must exist.
				Transform nearestPoint = pathBossPoints[0].transform;
				foreach(PathBossPoint point in pathBossPoints){
					if((player.playerCenter.position - point.transform.position).magnitude < (player.playerCenter.position - nearestPoint.position).magnitude ){
						nearestPoint = point.transform;
					}
				}
				return nearestPoint;
			}
		}
	}

	/// <summary>
	/// For each point, the angle to every other point is brought into 0 to 2 pi, and each of the
	/// four sectors keeps the closest point found. The neighbours list is ordered Down, Up, Left,
	/// Right, and an entry is null where no point lay in that sector.
	/// </summary>
	private void GeneratePathBossPointsNeighbours(){
		foreach(PathBossPoint referencePoint in pathBossPoints){
			foreach(PathBossPoint point in pathBossPoints){
				if(referencePoint == point)continue;

				Vector3 vector3 = point.transform.position - referencePoint.transform.position;
				
				
				float angle = Mathf.Atan2(vector3.y, vector3.x);
				if(angle<0){
					angle+=Mathf.PI*2;
				}
				float epsilon = neighbourHoodEpsilon;
				if(angle<(1f+epsilon)*Mathf.PI/4f || angle>=(7-epsilon)*Mathf.PI/4f){
					if(referencePoint.closestNeighbourRight){
						if(vector3.magnitude < (referencePoint.transform.position - referencePoint.closestNeighbourRight.transform.position).magnitude){
							referencePoint.closestNeighbourRight = point;
						}	
					}else{
						referencePoint.closestNeighbourRight = point;
					}
				}
				if(angle<(3f+epsilon)*Mathf.PI/4f && angle>=(1f-epsilon)*Mathf.PI/4f){
					if(referencePoint.closestNeighbourUp){
						if(vector3.magnitude < (referencePoint.transform.position - referencePoint.closestNeighbourUp.transform.position).magnitude){
							referencePoint.closestNeighbourUp = point;
						}	
					}else{
						referencePoint.closestNeighbourUp = point;
					}
				}
				if(angle<(5f+epsilon)*Mathf.PI/4f && angle>=(3f-epsilon)*Mathf.PI/4f){
					if(referencePoint.closestNeighbourLeft){
						if(vector3.magnitude < (referencePoint.transform.position - referencePoint.closestNeighbourLeft.transform.position).magnitude){
							referencePoint.closestNeighbourLeft = point;
						}	
					}else{
						referencePoint.closestNeighbourLeft = point;
					}
				}
				if(angle<(7f+epsilon)*Mathf.PI/4f && angle>=(5f-epsilon)*Mathf.PI/4f){
					if(referencePoint.closestNeighbourDown){
						if(vector3.magnitude < (referencePoint.transform.position - referencePoint.closestNeighbourDown.transform.position).magnitude){
							referencePoint.closestNeighbourDown = point;
						}	
					}else{
						referencePoint.closestNeighbourDown = point;
					}
				}
			}
			referencePoint.playerHighPriority = playerPriorityValue;
			referencePoint.neighbours = new List<PathBossPoint>{referencePoint.closestNeighbourDown,referencePoint.closestNeighbourUp,referencePoint.closestNeighbourLeft,referencePoint.closestNeighbourRight};
		}
	}
}
