/// <summary>
/// Marks the boss as the main boss and plays its Show trigger on start. When it is killed, it flags
/// its package as the world's last, disables itself, shakes the camera and reports the completed
/// game, except on the editor starting level.
/// </summary>
public class MainBossStateMachine : BossStateMachine, IOnKill
{
    public int bossNumber;

    protected PositionHistory playerPositionHistory;

    protected override void Start()
    {
        isMainBoss = true;
        base.Start();
        animator.SetTrigger("Show");
        playerPositionHistory = player.GetComponent<PositionHistory>();
    }

    /// <summary>
    /// Setting base.enabled to false stops this component's Update calls after the kill.
    /// </summary>
    public virtual void OnKill()
    {
        package.lastPackageOnWorld = true;
        base.enabled = false;
        player.cameraShake.DoShake(10f);
        if (!World.FindInstance().currentLevel.isEditorStartingLevel)
        {
            GameMaster.gm.ReportSession("GameCompleted");
            GameData.FindInstance().ReportPlayerStats();
        }
    }
}
