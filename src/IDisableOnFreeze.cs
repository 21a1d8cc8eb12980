/// <summary>
/// Marks the components that stop while their enemy is frozen: DamageableObjectBase.SetIsFrozen
/// disables every one of them on the frozen object and its children, and enables them again when it
/// thaws.
/// </summary>
public interface IDisableOnFreeze {
}
