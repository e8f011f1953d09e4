/*
 * Names four game event kinds, among them mission state and cutscene start.
 */
using UnityEngine;

public enum GameEvents
{
    MissionState,
    LicationType,
    CutsceneStarted,
    GameState
}
