using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// The warning panel as the "WarningPanel" prefab carries it: WarningPanel with no additions.
    /// </summary>
    [AddComponentMenu("UI/OBTAVEL/Simple Warning Panel")]
    public class SimpleWarningPanel : WarningPanel
    {
    }
}
