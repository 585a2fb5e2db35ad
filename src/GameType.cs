using UnityEngine;

/// <summary>
/// Lists five game modes; the first, Nomal, has the default value zero.
/// </summary>
public enum GameType
{
    Nomal,
    FourteenBlock,
    TwoTower,
    Wave,
    Dark,

}
