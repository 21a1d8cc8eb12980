/*
 * Moves an object along a PathDefinition's points, either at constant speed or by easing toward
 * the current point. It advances to the next point once within MaxDistanceToGoal. Start sets up
 * the enumerator and picks a speed from a parent ChooseVariant's difficulty. With move type 1,
 * reaching the last point teleports the object back to StartPoint and may destroy it.
 */
using System.Collections.Generic;
using UnityEngine;


public class FollowPath : MonoBehaviour
{
    public float Speed = 1;
    public float MaxDistanceToGoal = .2f;
    
    public enum FollowType { MoveTowarda, Lerp }
    public FollowType Type = FollowType.MoveTowarda;
    public PathDefinition Path;
    
    public float minimumSpeed;
    public float maximumSpeed;
    
    IEnumerator<Transform> _currentPoint;
    Vector3 StartPoint;

    private int moveType;

    public bool hasInitialPosition;

    public void Start()
    {
        if (Path == null)
        {
            return;
        }
        
        _currentPoint = Path.GetPathEnumerator();
        // Primes the enumerator so Current is the first point; a null Current leaves the object
        // idle, since Update checks for it.
        _currentPoint.MoveNext();
        
        if (_currentPoint.Current == null)
        {
            return;
        }

        // Without an initial position the object snaps to the first point; otherwise it keeps its
        // placed position and heads for the second point.
        if (!hasInitialPosition)
        {
            transform.position = _currentPoint.Current.position;
            StartPoint = _currentPoint.Current.position;
        }
        else
        {
            StartPoint = Path.Points[0].position;
            _currentPoint.MoveNext();
        }

        moveType = Path.GetMoveType();

        var p = CommonTools.GetComponentInParentsOrTheirChildren<ChooseVariant>(transform);

        // Zero means unset, so the defaults are 70% and 100% of Speed. For example, Speed 10 gives
        // a range of 7 to 10, and difficulty 0.5 yields 8.5.
        if (minimumSpeed == 0)
        {
            minimumSpeed = Speed * 0.7f;
        }

        if (maximumSpeed == 0)
        {
            maximumSpeed = Speed;
        }

        if (p != null)
        {
            Speed = Mathf.Lerp(minimumSpeed, maximumSpeed, p.chosenDifficulty);
        }
    }
    
    public void Update()
    {
        if (_currentPoint == null || _currentPoint.Current == null)
        {
            return;
        }

        if (Type == FollowType.MoveTowarda)
        {
            transform.position = Vector3.MoveTowards(transform.position, _currentPoint.Current.position, Time.deltaTime*Speed);
        } else if (Type == FollowType.Lerp)
        {
            // Lerp with deltaTime*Speed closes a fraction of the remaining gap each frame, so
            // movement slows near the point.
            transform.position = Vector3.Lerp(transform.position, _currentPoint.Current.position, Time.deltaTime*Speed);
        }

        float distanceSquared = (transform.position - _currentPoint.Current.position).sqrMagnitude;
        // Comparing squared distances avoids a square root.
        if (distanceSquared < MaxDistanceToGoal * MaxDistanceToGoal)
        {
            // On move type 1, the object jumps back to StartPoint at the last point before the
            // enumerator advances; a MovingPlatform flagged to destroy on path end is removed
            // instead.
            if (moveType == 1 && _currentPoint.Current == Path.Points[Path.Points.Length - 1])
            {
                transform.position = StartPoint;

                if (GetComponent<MovingPlatform>() && 
                    GetComponent<MovingPlatform>().isDestroyingOnPathEnd)
                {
                    Destroy(gameObject);
                }
            }
            _currentPoint.MoveNext();
        }
    }
}
