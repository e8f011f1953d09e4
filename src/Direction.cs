using System;

/// <summary>
/// Содержит в себе набор флагов направлений,
/// для последующей отрисовки необходимого спрайта
/// </summary>
[Flags]
public enum Direction
{
    /// <summary>
    /// Zero means no direction. Combined flags pick the sprite, e.g. N | E = 3.
    /// </summary>
    None = 0,
    N = 1 << 0, //сверху
    E = 1 << 1, //справа
    S = 1 << 2, //снизу
    W = 1 << 3  //слево
}
