using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Marks a static method without parameters that is called once at startup, before the first
    /// scene loads. Private and internal methods and internal classes are found too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AwakeStatic : Attribute
    {
        static readonly HashSet<Type> done = new HashSet<Type>();

        /// <summary>
        /// True: the runner marks the type done after the call. False: the method calls Done itself.
        /// </summary>
        public readonly bool auto_done;

        public AwakeStatic() : this(true) { }

        public AwakeStatic(bool auto_done)
        {
            this.auto_done = auto_done;
        }

        /// <summary>
        /// Marks the static awake of the type as finished; the runner skips the awake methods of a
        /// type that is done.
        /// </summary>
        public static void Done(Type type)
        {
            done.Add(type);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void AwakeAll()
        {
            foreach (Type type in typeof(AwakeStatic).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters)
                    continue;
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    AwakeStatic attribute = method.GetCustomAttribute<AwakeStatic>();
                    if (attribute == null || done.Contains(type) || method.GetParameters().Length > 0)
                        continue;

                    Debug.Log("AwakeStatic: " + type.Name + "." + method.Name);
                    try
                    {
                        method.Invoke(null, null);
                    }
                    catch (Exception e)
                    {
                        (e.InnerException ?? e).LogException("AwakeStatic " + type.Name + "." + method.Name);
                    }
                    if (attribute.auto_done)
                        Done(type);
                }
            }
        }
    }
}
