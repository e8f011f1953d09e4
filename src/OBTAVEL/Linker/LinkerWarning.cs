using UnityEngine;

namespace OBTAVEL.Linker
{
    /// <summary>
    /// The linker's warning, held by a settings panel; it has no behaviour of its own.
    /// </summary>
    public class LinkerWarning : MonoBehaviour
    {
    }
}
