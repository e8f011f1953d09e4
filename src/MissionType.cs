///<summary>
///Типы заданий
///</summary>
public enum MissionType
{
    /// <summary>
    /// None is 0, the default for an unset field of this type.
    /// </summary>
    None,
    Taxi,
    Police,
    FireFight,
    HighwayPrepare,
    Tutorial
}
