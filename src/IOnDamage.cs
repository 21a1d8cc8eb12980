/// <summary>
/// Parameterless damage callback that passes no amount or source.
/// </summary>
public interface IOnDamage {
    void OnDamage();
}
