/// <summary>
/// Custom destroy callback; a separate type from IDetachOnDestroy with an identical member.
/// </summary>
public interface IOnDestroy {
    void OnDestroyCustom();
}
