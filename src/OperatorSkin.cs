public enum OperatorSkin
{
    //Порядок важен, т.к. в OperatorType точно такие же типы.
    Taxi,
    Police,
    FireRescue,
    /// <summary>
    /// None comes last, so Taxi, Police and FireRescue keep the values 0 to 2.
    /// </summary>
    None
}
