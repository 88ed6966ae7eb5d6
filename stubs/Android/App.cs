// Stand-in for Android.App, Android.Content (+ .PM, .Res), Android.OS, Android.Net, Android.Provider, Android.Util and
// the Android.Manifest / Android.Resource constants of Mono.Android: not the real binding. What Android would do
// for the app (the activity stack, resources, permissions) is asked of the stand-in device, Android.Host.Device.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android
{
    /// <summary>
    /// Activities keep their menu, caller, request code and result in fields, and hand starting,
    /// finishing and UI-thread work to Device.Current, which holds the activity stack and calls
    /// Create, InvalidateOptionsMenu, Destroy and DeliverResult on them; strings, the package name
    /// and the version come from the device's resource table and manifest.
    /// </summary>
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>The framework's own resource ids, with the values Android gives them.</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }

        public static class Attribute
        {
            public const int ListDivider = 16843284;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : Context
    {
        public Application(IntPtr handle, JniHandleOwnership transfer) { }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        private Window _window;
        internal Menu OptionsMenu { get; private set; } = new Menu();
        internal Activity Caller { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; private set; } = Result.Canceled;
        internal Intent ResultData { get; private set; }

        public Intent Intent { get; set; }

        public Window Window => _window ??= new Window(this);

        public MenuInflater MenuInflater => new MenuInflater(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>
        /// savedInstanceState is always null here, so each activity starts fresh; Android passes
        /// the saved Bundle when it recreates an activity from saved state.
        /// </summary>
        internal void Create() => OnCreate(null);

        public void SetContentView(int layoutResId)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResId, Window.Content, true);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void StartActivity(Intent intent) => Device.Current.StartActivity(this, intent, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivity(this, intent, requestCode);

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish() => Device.Current.Finish(this);

        public void FinishAffinity() => Device.Current.EndApp();

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Empty here, so no animation plays; on Android this sets the enter and exit animations
        /// for the switch just started or finished.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>Builds the options menu anew: the activity's items, then each fragment's with HasOptionsMenu.</summary>
        public void InvalidateOptionsMenu()
        {
            OptionsMenu = new Menu();
            OnCreateOptionsMenu(OptionsMenu);
            CreateFragmentMenus(OptionsMenu);
            Window.ShowActions(OptionsMenu);
        }

        internal virtual void CreateFragmentMenus(Menu menu) { }

        /// <summary>The activity's handler first, then the fragments' while it returns false.</summary>
        internal virtual bool SelectOptionsItem(IMenuItem item) => OnOptionsItemSelected(item);

        internal virtual void Destroy() { }

        public void RunOnUiThread(Action action) => Device.Current.RunOnUiThread(action);
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Resources Resources => new Resources();

        public string PackageName => Device.Current.Manifest.PackageName;

        public PackageManager PackageManager => new PackageManager();

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>
        /// With no attribute set, GetString on the result gives null; Android would resolve these
        /// attributes from the context's theme.
        /// </summary>
        public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(null, attrs);

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; set; }
        internal Type Component { get; }

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        internal Intent PutExtra(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var value) ? value as string : null;

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, (object)target).PutExtra(ExtraTitle, title);

        /// <summary>What another app would get: action, data, type and extras (a chooser's target in brackets).</summary>
        public override string ToString()
        {
            var text = Action;
            if (Data != null)
                text += " " + Data;
            if (Type != null)
                text += " type=" + Type;
            foreach (var extra in Extras)
            {
                var key = extra.Key.Substring(extra.Key.LastIndexOf('.') + 1).ToLowerInvariant();
                text += " " + key + "=" + (extra.Value is Intent target ? "[" + target + "]" : extra.Value is string s && s.Contains(' ') ? "\"" + s + "\"" : extra.Value);
            }
            return text;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        KeyboardHidden = 32,
        ScreenLayout = 256,
        ScreenSize = 1024,
        SmallestScreenSize = 2048
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        SingleTask = 2
    }

    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// packageName and flags are ignored and this app's versionName is always returned; Android
        /// looks up the named package and throws NameNotFoundException when it is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = Device.Current.Manifest.VersionName };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>Reads the app's values (src/Resources/values/*.xml) by the resource's name.</summary>
    public class Resources : Java.Lang.Object
    {
        public string GetString(int id) => Device.Current.Resources.Value(id);

        public bool GetBoolean(int id) => bool.Parse(Device.Current.Resources.Value(id));

        /// <summary>A density of 1: 40dp or 40sp is 40 pixels.</summary>
        public int GetDimensionPixelSize(int id) =>
            (int)Math.Round(float.Parse(Device.Current.Resources.Value(id).TrimEnd('d', 'p', 's', 'x'), CultureInfo.InvariantCulture));
    }

    /// <summary>The values of the asked attributes: from a layout element's attributes, or from the theme.</summary>
    public class TypedArray : Java.Lang.Object
    {
        private readonly IAttributeSet _set;
        private readonly int[] _attrs;

        internal TypedArray(IAttributeSet set, int[] attrs)
        {
            _set = set;
            _attrs = attrs;
        }

        public string GetString(int index) =>
            _set?.GetAttributeValue(ResourceTable.AppNamespace, Device.Current.Resources.NameOf(_attrs[index]));

        /// <summary>The theme's only drawable that the app asks for is the list divider: a line one pixel high.</summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int index) =>
            _attrs[index] == Android.Resource.Attribute.ListDivider ? new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.LightGray) : null;

        /// <summary>
        /// Empty here; on Android the array goes back to a shared pool and must not be used
        /// afterwards.
        /// </summary>
        public void Recycle() { }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes
    {
        Honeycomb = 11,
        M = 23,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at P (28), so every version check in the app sees API 28; Android reports the
            /// running device's level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    /// <summary>The shared storage lies under $ANDROID_EXTERNAL_STORAGE (a folder in the temp folder when unset).</summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.Environment.GetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE") is string root && root.Length > 0
                ? root
                : System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-external-storage"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(System.IO.Path.Combine(ExternalStorageDirectory.AbsolutePath, type));
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;
        private Uri(string text) { _text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// The parts are joined as given, so ("mailto", "a b", null) gives "mailto:a b"; Android's
        /// Uri.fromParts encodes the scheme-specific part and the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : string.Empty));

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Util
{
    /// <summary>Android's log goes to standard error here.</summary>
    public static class Log
    {
        public static int Error(string tag, string format, params object[] args)
        {
            var message = "E/" + tag + ": " + string.Format(format, args);
            Console.Error.WriteLine(message);
            return message.Length;
        }
    }

    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public class SparseArray<E> : Java.Lang.Object
    {
        private readonly Dictionary<int, E> _items = new Dictionary<int, E>();

        public E Get(int key) => _items.TryGetValue(key, out var value) ? value : default;

        public void Put(int key, E value) => _items[key] = value;

        public void Delete(int key) => _items.Remove(key);
    }
}
