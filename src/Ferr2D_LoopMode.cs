/// <summary>
/// Three modes, Stop, Loop and Next; Stop is zero and the default.
/// </summary>
public enum Ferr2D_LoopMode
{
	Stop,
	Loop,
	Next
}
