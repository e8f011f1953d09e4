/// <summary>
/// Left is 0 and Right is 2, so one step left or right changes the value by 1.
/// </summary>
public enum Line
{
    //Порядок важен, т.к. используется для перемешения влево и вправо.
    Left,
    Central,
    Right
}
