/// <summary>
/// Lists six tutorial states, from waiting for a touch to Final.
/// </summary>
public enum TutorialState
{
    WaitForTouch,
    AxcelerationLearn,
    TurningLearn,
    CoinsCollect,
    ChosingMission,
    Final
}
