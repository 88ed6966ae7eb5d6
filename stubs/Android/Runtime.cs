// Stand-in for Android.Runtime of Mono.Android (the binding's attributes and stream wrappers) and Xamarin's
// System.IO.AndroidExtensions: not the real binding.
using System;
using System.IO;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Constructor)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Names the app's Resource class, through which the device maps ids and resource names.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    /// <summary>A .NET stream over a Java InputStream; reads return 0 at its end.</summary>
    public class InputStreamInvoker : Stream
    {
        public InputStreamInvoker(Java.IO.InputStream stream) { BaseInputStream = stream; }

        public Java.IO.InputStream BaseInputStream { get; }

        public override int Read(byte[] buffer, int offset, int count) => Math.Max(0, BaseInputStream.Read(buffer, offset, count));

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    public static class Extensions
    {
        /// <summary>
        /// A plain .NET cast, which throws InvalidCastException on a mismatch, unlike the real
        /// binding, which asks Java for a new peer of the target type.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}

namespace System.IO
{
    public static class AndroidExtensions
    {
        public static bool IsDataAvailable(this Stream stream) =>
            stream is Android.Runtime.InputStreamInvoker invoker && invoker.BaseInputStream.Available() > 0;
    }
}
