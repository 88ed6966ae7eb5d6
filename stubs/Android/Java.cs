// Stand-in for the Java.* types of Mono.Android (Java.Lang, Java.Lang.Reflect, Java.IO, Java.Util) that the app
// calls: not the real binding. Objects are plain .NET objects; reflection finds .NET members by their Java names.
using System;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        protected Object(IntPtr handle, JniHandleOwnership transfer) { }

        public Class Class => new Class(GetType());

        public void Dispose() { }

        public static implicit operator Object(bool value) => new Boolean(value);
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value) { Value = value; }
        public bool Value { get; }
        public static Class Type { get; } = new Class(typeof(bool));
    }

    public sealed class Class : Object
    {
        internal Class(System.Type type) { Type = type; }
        internal System.Type Type { get; }

        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        // A Java name such as mPopup or setForceShowIcon stands for the .NET member of that name, or of it with its
        // first letter upper-cased (SetForceShowIcon).
        private static bool IsNamed(MemberInfo member, string name) =>
            member.Name == name || member.Name == char.ToUpperInvariant(name[0]) + name.Substring(1);

        public Reflect.Field GetDeclaredField(string name)
        {
            // Searches base types as well, unlike Java, whose getDeclaredField looks only at the
            // class itself and throws for an inherited field.
            for (var type = Type; type != null; type = type.BaseType)
            {
                var field = type.GetFields(Declared).FirstOrDefault(f => IsNamed(f, name));
                if (field != null)
                    return new Reflect.Field(field);
            }
            throw new NoSuchFieldException(name);
        }

        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
        {
            var types = parameterTypes.Select(p => p.Type).ToArray();
            var method = Type.GetMethods(Declared).FirstOrDefault(m => IsNamed(m, name) && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(types));
            return method != null ? new Reflect.Method(method) : throw new NoSuchMethodException(name);
        }
    }

    public interface IRunnable
    {
        void Run();
    }

    public sealed class Runnable : Object, IRunnable
    {
        private readonly Action _action;
        public Runnable(Action action) { _action = action; }
        public void Run() => _action();
    }

    /// <summary>Runs Run on a .NET background thread; an uncaught exception ends the app, as on Android.</summary>
    public class Thread : Object, IRunnable
    {
        public virtual void Run() { }

        public void Start()
        {
            new System.Threading.Thread(() =>
            {
                try { Run(); }
                catch (System.Exception e) { Android.Host.Device.Current?.Crash(e); }
            }) { IsBackground = true }.Start();
        }

        public static void Sleep(long milliseconds) => System.Threading.Thread.Sleep((int)milliseconds);
    }

    public static class Character
    {
        public static char ToUpperCase(char c) => char.ToUpperInvariant(c);
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message, System.Exception cause = null) : base(message, cause) { }
    }

    public class NoSuchFieldException : Throwable
    {
        public NoSuchFieldException(string name) : base(name) { }
    }

    public class NoSuchMethodException : Throwable
    {
        public NoSuchMethodException(string name) : base(name) { }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Object
    {
        private readonly FieldInfo _field;
        internal Field(FieldInfo field) { _field = field; }

        /// <summary>
        /// Ignored here: private fields are read whether or not this is set, unlike Java, which
        /// throws IllegalAccessException for an inaccessible field.
        /// </summary>
        public bool Accessible { get; set; }

        public Object Get(Object obj) => (Object)_field.GetValue(obj);
    }

    public sealed class Method : Object
    {
        private readonly MethodInfo _method;
        internal Method(MethodInfo method) { _method = method; }

        public Object Invoke(Object obj, params Object[] args) =>
            (Object)_method.Invoke(obj, args.Select(a => a is Boolean b ? (object)b.Value : a).ToArray());
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message, System.Exception cause = null) : base(message, cause) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }

    public abstract class InputStream : Java.Lang.Object
    {
        public abstract int Available();

        /// <summary>Returns -1 at the end of the stream.</summary>
        public abstract int Read(byte[] buffer, int offset, int length);
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;
        private UUID(Guid value) { _value = value; }

        /// <summary>
        /// A malformed string throws .NET's FormatException here, where Java throws
        /// IllegalArgumentException, and Guid.Parse also accepts forms such as braced text that
        /// Java rejects.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => _value.ToString();
    }
}
