/*
 * Shared string keys for graphics quality, mission completion and coin amount.
 */
using UnityEngine;

public static class Constants
{
    public const string GraphicsQuality = "GraphicsQuality";
    public const string MissionIsCompleted = "MissionIsCompleted";
    public const string AllMissionsCompleted = "AllMissionsCompleted";
    public const string CoinsAmount = "CoinsAmount";
}
