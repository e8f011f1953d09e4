/// <summary>
/// Lists five camera modes, including model following and a taxi cutscene.
/// </summary>
public enum CameraMode
{
    City,
    Highway,
    FollowModel,
    FireFight,
    TaxiCutscene
}
