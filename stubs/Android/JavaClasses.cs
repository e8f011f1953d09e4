// Stand-in for the Java side of the Android plugins: the registry that the engine's bridge
// (stubs/UnityEngine/AndroidJava.cs) dispatches to.
//
// How to add a Java class: write one C# class in a file of its own in stubs/Android, namespace
// JavaStandIns, and put [JavaClass("the.java.ClassName")] on it. That is the whole registration.
// - A static Java method (AndroidJavaClass.CallStatic) runs the public static C# method of the same
//   name and parameter count; an instance method (AndroidJavaObject.Call) the public instance one, on
//   the object that `new AndroidJavaObject(name, args)` made with the matching public constructor.
//   GetStatic/Get read the public field of that name.
// - Arguments are converted to the C# parameter types (numbers by value; an AndroidJavaObject
//   parameter gets the object wrapped, any other parameter gets the wrapped object itself, e.g. the
//   AndroidJavaProxy or AndroidJavaRunnable that C# handed over). Call a proxy with
//   proxy.Invoke("Method", args), a runnable with runnable().
// - The Java side keeps its state across runs: JavaStore.Load/Save keep it in a JSON file per class
//   in the data folder (as SharedPreferences would). JavaStore.InstalledPackages is the device's list
//   of installed applications.
// - The bridge logs every call. An unknown class or method throws AndroidJavaException, as Java
//   would; an exception inside the stand-in reaches the caller as an AndroidJavaException too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace JavaStandIns
{
    /// <summary>Registers a C# stand-in under the Java class name that the game's code names.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class JavaClassAttribute : Attribute
    {
        public readonly string name;
        public JavaClassAttribute(string name) { this.name = name; }
    }

    public static class JavaClasses
    {
        static Dictionary<string, Type> classes;

        static Dictionary<string, Type> Classes => classes ??= typeof(JavaClasses).Assembly.GetTypes()
            .Where(t => t.IsDefined(typeof(JavaClassAttribute), false))
            .ToDictionary(t => t.GetCustomAttribute<JavaClassAttribute>().name);

        internal static Type Find(string className)
        {
            if (className != null && Classes.TryGetValue(className, out Type type))
                return type;
            Debug.Log("Android: class " + className + " not found");
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        internal static string NameOf(object instance)
        {
            if (instance is AndroidJavaProxy proxy)
                return proxy.javaInterfaceName;
            if (instance is AndroidJavaRunnable)
                return "java.lang.Runnable";
            Type type = instance.GetType();
            return type.GetCustomAttribute<JavaClassAttribute>()?.name ?? type.Name;
        }

        internal static object Create(Type type, string className, object[] args)
        {
            Debug.Log("Android: new " + className + "(" + string.Join(", ", args.Select(Format)) + ")");
            ConstructorInfo ctor = type.GetConstructors().FirstOrDefault(c => Fits(c.GetParameters(), args));
            if (ctor == null)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " takes " + args.Length + " arguments");
            return Run(() => ctor.Invoke(Arguments(ctor.GetParameters(), args)));
        }

        internal static object Call(Type type, object instance, string className, string methodName, object[] args)
        {
            MethodInfo method = type.GetMethods(BindingFlags.Public | (instance == null ? BindingFlags.Static : BindingFlags.Instance))
                .Where(m => m.Name == methodName && Fits(m.GetParameters(), args))
                .OrderBy(m => m.GetParameters().Zip(args, (p, a) => a != null && p.ParameterType == a.GetType() ? 0 : 1).Sum())
                .FirstOrDefault();
            if (method == null)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (instance == null ? "static" : "non-static") + " method " + methodName + " with " + args.Length + " arguments on class " + className);
            return Run(() => method.Invoke(instance, Arguments(method.GetParameters(), args)));
        }

        static object Run(Func<object> call)
        {
            try { return call(); }
            catch (TargetInvocationException e) { throw new AndroidJavaException("java.lang.Exception: " + e.InnerException?.Message, e.InnerException); }
        }

        static bool Fits(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
                return false;
            for (int i = 0; i < args.Length; i++)
            {
                object arg = AndroidJavaObject.Unwrap(args[i]);
                Type p = parameters[i].ParameterType;
                if (arg == null ? p.IsValueType : !(p.IsInstanceOfType(arg) || p == typeof(AndroidJavaObject) || (arg is IConvertible && typeof(IConvertible).IsAssignableFrom(p) && p != typeof(string) && !(arg is string))))
                    return false;
            }
            return true;
        }

        static object[] Arguments(ParameterInfo[] parameters, object[] args)
        {
            return parameters.Select((p, i) => ConvertTo(args[i], p.ParameterType)).ToArray();
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (type == typeof(AndroidJavaObject))
                return AndroidJavaObject.Wrap(value);
            value = AndroidJavaObject.Unwrap(value);
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type);
        }

        internal static T Convert<T>(object value)
        {
            return value == null ? default(T) : (T)ConvertTo(value, typeof(T));
        }

        internal static string Format(object value)
        {
            value = AndroidJavaObject.Unwrap(value);
            switch (value)
            {
                case null: return "null";
                case string s: return "\"" + (s.Length > 80 ? s.Substring(0, 60).Replace("\n", " ") + "... (" + s.Length + " characters)" : s) + "\"";
                case bool b: return b ? "true" : "false";
                case byte[] bytes: return "byte[" + bytes.Length + "]";
                case IEnumerable list: return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
                case AndroidJavaProxy proxy: return proxy.javaInterfaceName + " proxy";
                case Delegate _: return "java.lang.Runnable";
                case IFormattable f: return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
