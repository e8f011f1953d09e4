using System;

namespace OBTAVEL.Localization
{
    /// <summary>
    /// Marks a string field that holds a LocalizationManager key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizedTextKeyAttribute : Attribute
    {
    }
}
