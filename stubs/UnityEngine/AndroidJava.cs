// Stand-in for UnityEngine's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy,
// AndroidJavaRunnable, AndroidJavaException). There is no Java VM here: a Java class is the C# class
// registered under its Java name in stubs/Android (see JavaClasses.cs there), and a call runs the
// C# method of the same name. Each call is logged as "Android: class.method(args)".
using System;
using System.Linq;
using System.Reflection;
using JavaStandIns;

namespace UnityEngine
{
    /// <summary>A Java Runnable made from C#; the Java side runs it by calling it.</summary>
    public delegate void AndroidJavaRunnable();

    /// <summary>What Java throws: an unknown class or method, or the Java method's own exception.</summary>
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;
        internal readonly Type standIn;
        internal object instance;
        bool disposed;

        /// <summary>new ClassName(args) on the Java side.</summary>
        public AndroidJavaObject(string className, params object[] args) : this(className, JavaClasses.Find(className), null)
        {
            instance = JavaClasses.Create(standIn, className, args ?? new object[0]);
        }

        AndroidJavaObject(string className, Type standIn, object instance)
        {
            this.className = className;
            this.standIn = standIn;
            this.instance = instance;
        }

        /// <summary>A class handle, for AndroidJavaClass.</summary>
        internal AndroidJavaObject(Type standIn, string className) : this(className, standIn, null) { }

        /// <summary>Wraps an object that the Java side hands to C# (an adapter, a proxy, a value).</summary>
        internal static AndroidJavaObject Wrap(object instance)
        {
            return instance == null || instance is AndroidJavaObject ? (AndroidJavaObject)instance
                : new AndroidJavaObject(JavaClasses.NameOf(instance), instance.GetType(), instance);
        }

        /// <summary>The C# object behind a Java object handed over (a proxy, a runnable, a stand-in instance).</summary>
        internal static object Unwrap(object value) => value is AndroidJavaObject o ? o.instance : value;

        public IntPtr GetRawClass() => disposed ? IntPtr.Zero : new IntPtr(standIn.MetadataToken);

        public void Call(string methodName, params object[] args) => Invoke(false, methodName, args);
        public T Call<T>(string methodName, params object[] args) => JavaClasses.Convert<T>(Invoke(false, methodName, args));
        public void CallStatic(string methodName, params object[] args) => Invoke(true, methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => JavaClasses.Convert<T>(Invoke(true, methodName, args));

        object Invoke(bool isStatic, string methodName, object[] args)
        {
            args = args ?? new object[0];
            if (!disposed && !isStatic && instance is AndroidJavaProxy proxy)
                return Unwrap(proxy.Invoke(methodName, args));
            Debug.Log("Android: " + className + "." + methodName + "(" + string.Join(", ", args.Select(JavaClasses.Format)) + ")");
            if (disposed)
                throw new AndroidJavaException("java.lang.NullPointerException: " + className + " was disposed");
            if (!isStatic && instance is AndroidJavaRunnable run && methodName == "run")
            {
                run();
                return null;
            }
            if (!isStatic && instance == null)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no non-static method " + methodName + " on class " + className);
            return JavaClasses.Call(standIn, isStatic ? null : instance, className, methodName, args);
        }

        public virtual void Dispose()
        {
            disposed = true;
        }
    }

    /// <summary>A Java class by name, for static calls and fields; an unknown class throws.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(JavaClasses.Find(className), className) { }
    }

    /// <summary>A C# implementation of a Java interface: the Java side calls its methods by their Java names.</summary>
    public class AndroidJavaProxy
    {
        internal readonly string javaInterfaceName;

        public AndroidJavaProxy(string javaInterface)
        {
            javaInterfaceName = javaInterface;
        }

        /// <summary>Runs the public C# method named as the Java method with as many parameters;
        /// Java objects among the arguments arrive as AndroidJavaObject, a returned value goes back wrapped.</summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            Debug.Log("Android: " + javaInterfaceName + " proxy " + methodName + "(" + string.Join(", ", args.Select(JavaClasses.Format)) + ")");
            MethodInfo method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + javaInterfaceName + "." + methodName);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                values[i] = JavaClasses.ConvertTo(args[i], parameters[i].ParameterType);
            object result;
            try { result = method.Invoke(this, values); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            return AndroidJavaObject.Wrap(result);
        }
    }
}
