/// <summary>
/// Single custom destroy callback, with the same signature as IOnDestroy's member.
/// </summary>
public interface IDetachOnDestroy {
    void OnDestroyCustom();
}
