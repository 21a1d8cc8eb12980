/// <summary>
/// Callback that receives the frozen state as a boolean argument.
/// </summary>
public interface IOnChangeIsFrozen {
    void OnChangeIsFrozen(bool isFrozen);
}
