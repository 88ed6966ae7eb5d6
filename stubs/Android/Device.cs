// The stand-in device: plays the part of Android that hosts the app (launch, activity stack, UI thread, resources,
// permissions, system prompts) and shows the top screen as text, driven by commands. Not Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Com.Caverock.Androidsvg;

namespace Android.Host
{
    /// <summary>
    /// Launch builds a device, which starts its own UI thread; that thread runs posted actions by
    /// due time and then by posting order. Commands reach the app only through Ui, which posts an
    /// action and blocks until it returns. Execute runs one command this way, waits until nothing
    /// more is due, then renders the top activity with its menu, views, popup, dialogs, progress,
    /// toasts, snackbar, prompt and intents as text. An exception thrown by a posted action ends
    /// the app, and the next screen shows it.
    /// </summary>
    public sealed class Device
    {
        private const string Commands = "screen, tap ID, hold ID MS, item N, menu ID, up, popup ID, dialog BUTTON, snackbar, allow, deny, back, wait MS, quit";

        private readonly object _lock = new object();
        private readonly List<(long Due, long Sequence, Action Action, object Key)> _queue = new List<(long, long, Action, object)>();
        private readonly Thread _uiThread;
        private long _sequence;
        private bool _busy;
        private bool _stopped;

        private readonly List<Activity> _stack = new List<Activity>();
        /// <summary>
        /// Grants and denials last only as long as this device, so a new Launch asks again; Android
        /// keeps runtime grants across launches of the app.
        /// </summary>
        private readonly HashSet<string> _granted = new HashSet<string>();
        private readonly HashSet<string> _deniedOnce = new HashSet<string>();
        private readonly List<AlertDialog> _dialogs = new List<AlertDialog>();
        private readonly List<string> _progress = new List<string>();
        private readonly List<string> _toasts = new List<string>();
        private readonly List<string> _intents = new List<string>();
        // A toast stays on one screen: those shown last time leave at the next.
        private int _toastsShown;
        private Widget.PopupMenu _popup;
        private (string Text, Action Action)? _snackbar;
        private (string Text, Action<bool> Answer)? _prompt;
        private string _crash;

        private Device(Assembly app)
        {
            var folder = Path.GetDirectoryName(app.Location);
            Resources = new ResourceTable(app, folder);
            Manifest = new ManifestInfo(Path.Combine(folder, "Properties", "AndroidManifest.xml"));
            _uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _uiThread.Start();
        }

        public static Device Current { get; private set; }

        internal ResourceTable Resources { get; }
        internal ManifestInfo Manifest { get; }

        public bool Ended { get; private set; }

        #region Launch and run

        /// <summary>As Android does from the manifest: creates the [Application] class and calls OnCreate, then starts the MainLauncher activity.</summary>
        public static Device Launch(Assembly app)
        {
            Current?.Quit();
            BluetoothAdapter.Reset();
            var device = Current = new Device(app);
            device.Ui(() =>
            {
                var application = (Application)Activator.CreateInstance(
                    app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null),
                    IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                device.StartActivity(application, new Intent(application, launcher), -1);
                return 0;
            });
            device.WaitIdle();
            return device;
        }

        /// <summary>Launches the app, prints its screen, then runs one command a line until quit, the end of input or the app's end.</summary>
        public static void Run(Assembly app, TextReader input, TextWriter output)
        {
            var device = Launch(app);
            output.Write(device.Execute("screen"));
            string line;
            while (!device.Ended && (line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    output.Write(device.Execute(line));
            }
            device.Quit();
        }

        /// <summary>Ends the app (its activities are destroyed) and stops the UI thread.</summary>
        public void Quit()
        {
            if (!_stopped)
                Ui(() =>
                {
                    EndApp();
                    return 0;
                });
            lock (_lock)
            {
                _stopped = true;
                Monitor.PulseAll(_lock);
            }
        }

        #endregion

        #region UI thread

        private static long Now => Environment.TickCount64;

        internal void Post(Action action, long delayMillis = 0, object key = null)
        {
            lock (_lock)
            {
                _queue.Add((Now + delayMillis, _sequence++, action, key));
                Monitor.PulseAll(_lock);
            }
        }

        internal void RemoveCallbacks(object key)
        {
            lock (_lock)
                _queue.RemoveAll(m => m.Key == key);
        }

        internal void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == _uiThread)
                action();
            else
                Post(action);
        }

        private void Loop()
        {
            while (true)
            {
                (long Due, long Sequence, Action Action, object Key) next;
                lock (_lock)
                {
                    while (true)
                    {
                        if (_stopped)
                            return;
                        next = _queue.OrderBy(m => m.Due).ThenBy(m => m.Sequence).FirstOrDefault();
                        if (next.Action != null && next.Due <= Now)
                            break;
                        _busy = false;
                        Monitor.PulseAll(_lock);
                        Monitor.Wait(_lock, next.Action == null ? 1000 : (int)Math.Max(1, next.Due - Now));
                    }
                    _queue.Remove(next);
                    _busy = true;
                }
                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    Crash(e);
                }
            }
        }

        internal T Ui<T>(Func<T> function)
        {
            var result = default(T);
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = function(); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            return result;
        }

        /// <summary>Waits until the UI thread has nothing left that is due now.</summary>
        private void WaitIdle()
        {
            lock (_lock)
            {
                while (!_stopped && (_busy || _queue.Any(m => m.Due <= Now)))
                    Monitor.Wait(_lock, 20);
            }
        }

        /// <summary>An uncaught exception ends the app, as on Android.</summary>
        internal void Crash(Exception e)
        {
            Console.Error.WriteLine("FATAL EXCEPTION: " + e);
            Post(() =>
            {
                _crash ??= e.GetType().Name + ": " + e.Message;
                EndApp();
            });
        }

        #endregion

        #region Activities

        internal void StartActivity(Context from, Intent intent, int requestCode)
        {
            // An intent with no component that is not the Bluetooth enable request starts nothing:
            // it is written once on the next screen, where Android would resolve it to another
            // app's activity.
            if (intent.Component != null)
                Post(() => Open(from as Activity, intent, requestCode));
            else if (intent.Action == BluetoothAdapter.ActionRequestEnable)
                _prompt = ("prompt: an app wants to turn on Bluetooth [allow/deny]", allow =>
                {
                    if (allow)
                        BluetoothAdapter.DefaultAdapter.IsEnabled = true;
                    Deliver(from as Activity, requestCode, allow ? Result.Ok : Result.Canceled, null);
                });
            else
                _intents.Add("intent: " + intent);
        }

        private void Open(Activity from, Intent intent, int requestCode)
        {
            if (Ended)
                return;
            if (from != null && from.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true && _stack.Remove(from))
                from.Destroy();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.Caller = requestCode >= 0 ? from : null;
            activity.RequestCode = requestCode;
            _stack.Add(activity);
            // Only OnCreate and then the options menu run; Android also calls OnStart and OnResume
            // here and pauses and stops the activity below, none of which happens in this code.
            activity.Create();
            activity.InvalidateOptionsMenu();
        }

        /// <summary>Pops the activity; its caller gets OnActivityResult (Canceled unless SetResult).</summary>
        internal void Finish(Activity activity)
        {
            if (!_stack.Remove(activity))
                return;
            // Only Destroy runs on the leaving activity and nothing runs on the one now on top;
            // Android also pauses and stops the leaving one and restarts and resumes the one
            // beneath, delivering OnActivityResult before it resumes.
            activity.Destroy();
            if (activity.Caller != null)
                Deliver(activity.Caller, activity.RequestCode, activity.ResultCode, activity.ResultData);
        }

        private void Deliver(Activity caller, int requestCode, Result resultCode, Intent data) => Post(() =>
        {
            if (_stack.Contains(caller))
                caller.DeliverResult(requestCode, resultCode, data);
        });

        internal void EndApp()
        {
            foreach (var activity in Enumerable.Reverse(_stack).ToList())
                activity.Destroy();
            _stack.Clear();
            Ended = true;
        }

        #endregion

        #region Permissions, dialogs and messages

        internal bool IsGranted(string permission) => _granted.Contains(permission);

        /// <summary>
        /// True after any denial until the permission is granted; Android also returns false once
        /// the user has chosen not to be asked again.
        /// </summary>
        internal bool ShouldShowRationale(string permission) => !_granted.Contains(permission) && _deniedOnce.Contains(permission);

        /// <summary>
        /// One answer covers every permission in the request; Android asks for each permission
        /// group in turn, so a user can grant some and deny others.
        /// </summary>
        internal void RequestPermissions(string[] permissions, Action<Permission[]> deliver) =>
            _prompt = ("permission: " + string.Join(", ", permissions) + " [allow/deny]", allow =>
            {
                foreach (var permission in permissions)
                    (allow ? _granted : _deniedOnce).Add(permission);
                deliver(permissions.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray());
            });

        internal void ShowDialog(AlertDialog dialog) => _dialogs.Add(dialog);

        internal void ShowPopup(Widget.PopupMenu popup) => _popup = popup;

        internal void ShowSnackbar(string text, Action action) => _snackbar = (text, action);

        internal void ShowToast(string text) => _toasts.Add("toast: " + text);

        internal void ShowProgress(string title) => _progress.Add("progress: " + title);

        internal void HideProgress(string title) => _progress.Remove("progress: " + title);

        #endregion

        #region Commands and screen

        /// <summary>Runs one command and returns the screen after it (an error line first where the command is wrong).</summary>
        public string Execute(string command)
        {
            var words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string error = null;
            if (Ended)
                error = "the app has ended";
            else if (words.Length == 3 && words[0] == "hold" && int.TryParse(words[2], out var hold))
            {
                error = Ui(() => Touch(words[1], MotionEventActions.Down));
                if (error == null)
                {
                    Thread.Sleep(hold);
                    Ui(() => Touch(words[1], MotionEventActions.Up));
                }
            }
            else if (words.Length == 2 && words[0] == "wait" && int.TryParse(words[1], out var wait))
                Thread.Sleep(wait);
            else
                error = Ui(() => Command(words));
            WaitIdle();
            return "> " + command.Trim() + "\n" + (error != null ? "! " + error + "\n" : string.Empty) + Ui(Screen);
        }

        private Activity Top => _stack.LastOrDefault();

        private string Command(string[] words)
        {
            var argument = words.Length == 2 ? words[1] : null;
            switch (words.Length > 0 ? words[0] : string.Empty)
            {
                case "screen" when argument == null:
                    return null;
                case "tap" when argument != null:
                    return Touch(argument, MotionEventActions.Down) ?? Touch(argument, MotionEventActions.Up);
                case "item" when int.TryParse(argument, out var position):
                    var list = Top.Window.Content.Find(v => v is RecyclerView) as RecyclerView;
                    if (list == null || position < 0 || position >= list.ChildCount)
                        return "no list row " + argument;
                    foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                        list.GetChildAt(position).OnTouchEvent(new MotionEvent(action));
                    return null;
                case "menu" when argument != null:
                    var item = Resources.TryIdOf("id", argument, out var itemId) ? Top.OptionsMenu.FindItem(itemId) : null;
                    if (item == null)
                        return "no menu item " + argument;
                    Top.SelectOptionsItem(item);
                    return null;
                case "up" when argument == null:
                    if ((Top as AppCompatActivity)?.SupportActionBar.HomeAsUp != true)
                        return "no up arrow on this screen";
                    Top.SelectOptionsItem(new Views.MenuItem { ItemId = Android.Resource.Id.Home });
                    return null;
                case "popup" when argument != null:
                    var popup = _popup;
                    if (popup == null || !Resources.TryIdOf("id", argument, out var popupId) || !popup.Click(popupId))
                        return popup == null ? "no popup is open" : "no popup item " + argument;
                    if (_popup == popup)
                        _popup = null;
                    return null;
                case "dialog" when argument != null:
                    var dialog = _dialogs.LastOrDefault();
                    if (dialog == null)
                        return "no dialog is open";
                    _dialogs.Remove(dialog);
                    if (!dialog.Press(argument))
                    {
                        _dialogs.Add(dialog);
                        return "the dialog has no button " + argument;
                    }
                    return null;
                case "snackbar" when argument == null:
                    if (_snackbar == null)
                        return "no snackbar is shown";
                    var snackbar = _snackbar.Value;
                    _snackbar = null;
                    snackbar.Action();
                    return null;
                case "allow" when argument == null:
                case "deny" when argument == null:
                    if (_prompt == null)
                        return "nothing asks";
                    var prompt = _prompt.Value;
                    _prompt = null;
                    prompt.Answer(words[0] == "allow");
                    return null;
                case "back" when argument == null:
                    if (_popup != null)
                        _popup = null;
                    else if (_dialogs.Count > 0 && !_dialogs.Last().Cancelable)
                        return "the dialog can't be cancelled";
                    else if (_dialogs.Count > 0)
                        _dialogs.RemoveAt(_dialogs.Count - 1);
                    else
                        Top.OnBackPressed();
                    return null;
                default:
                    return "unknown command; the commands are: " + Commands;
            }
        }

        private string Touch(string viewName, MotionEventActions action)
        {
            var view = Resources.TryIdOf("id", viewName, out var id) ? Top.Window.Content.FindViewById(id) : null;
            if (view == null)
                return "no view " + viewName;
            view.OnTouchEvent(new MotionEvent(action));
            return null;
        }

        private string Screen()
        {
            var screen = new StringBuilder();
            _toasts.RemoveRange(0, _toastsShown);
            _toastsShown = 0;
            if (!Ended && _stack.Count == 0)
                Ended = true;
            if (Ended)
                return screen.AppendLine(_crash != null ? "the app has crashed: " + _crash : "the app has ended").ToString();
            var bar = (Top as AppCompatActivity)?.SupportActionBar;
            screen.AppendLine("== " + Top.GetType().Name + ": " + bar?.Title + (string.IsNullOrEmpty(bar?.Subtitle) ? string.Empty : " | " + bar.Subtitle));
            if (Top.OptionsMenu.Items.Count > 0)
                screen.AppendLine("menu:" + string.Concat(Top.OptionsMenu.Items.Select(i => " " + Resources.NameOf(i.ItemId) + " \"" + i.Title + "\"")));
            Views(Top.Window.Content, screen);
            if (_popup != null)
                screen.AppendLine(_popup.Describe());
            foreach (var dialog in _dialogs)
                screen.AppendLine(dialog.Describe());
            foreach (var line in _progress.Concat(_toasts))
                screen.AppendLine(line);
            if (_snackbar != null)
                screen.AppendLine(_snackbar.Value.Text);
            if (_prompt != null)
                screen.AppendLine(_prompt.Value.Text);
            foreach (var intent in _intents)
                screen.AppendLine(intent);
            _intents.Clear();
            _toastsShown = _toasts.Count;
            return screen.ToString();
        }

        /// <summary>Each view with an id (its text; disabled where it is), list rows with their views, the SVG asset shown.</summary>
        private void Views(ViewGroup group, StringBuilder screen)
        {
            for (var i = 0; i < group.ChildCount; i++)
            {
                var view = group.GetChildAt(i);
                if (view.Id != 0 || view is SVGImageView)
                    screen.AppendLine((view.Id != 0 ? Resources.NameOf(view.Id) : "image") + (view.Shown.Length > 0 ? ": " + view.Shown : string.Empty) + (view.Enabled ? string.Empty : " (disabled)"));
                if (view is RecyclerView list)
                {
                    for (var row = 0; row < list.ChildCount; row++)
                    {
                        var shown = new List<string>();
                        list.GetChildAt(row).Find(v =>
                        {
                            if (v.Id != 0)
                                shown.Add(v.Shown);
                            return false;
                        });
                        screen.AppendLine("  item " + row + ": " + string.Join(" | ", shown));
                    }
                }
                else if (view is ViewGroup children)
                    Views(children, screen);
            }
        }

        #endregion
    }

    /// <summary>The app's resources: ids and names from its Resource class, the XML files copied beside its assembly.</summary>
    internal sealed class ResourceTable
    {
        public const string AndroidNamespace = "http://schemas.android.com/apk/res/android";
        public const string AppNamespace = "http://schemas.android.com/apk/res-auto";

        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            ["Animation"] = "anim", ["Attribute"] = "attr", ["Boolean"] = "bool", ["Color"] = "color", ["Dimension"] = "dimen",
            ["Drawable"] = "drawable", ["Id"] = "id", ["Layout"] = "layout", ["Menu"] = "menu", ["String"] = "string",
            ["Style"] = "style", ["Xml"] = "xml"
        };

        private readonly Assembly _app;
        private readonly string _folder;
        private readonly Dictionary<int, (string Type, string Name)> _names = new Dictionary<int, (string, string)>();
        private readonly Dictionary<(string Type, string Name), int> _ids = new Dictionary<(string, string), int>();
        private readonly Dictionary<(string Type, string Name), string> _values = new Dictionary<(string, string), string>();

        public ResourceTable(Assembly app, string folder)
        {
            _app = app;
            _folder = folder;
            var resource = app.GetType(app.GetCustomAttribute<ResourceDesignerAttribute>().FullName);
            foreach (var kind in resource.GetNestedTypes().Where(k => Kinds.ContainsKey(k.Name)))
            {
                foreach (var field in kind.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    var key = (Kinds[kind.Name], field.Name);
                    _ids[key] = (int)field.GetRawConstantValue();
                    _names[_ids[key]] = key;
                }
            }
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "Resources", "values"), "*.xml"))
            {
                foreach (var value in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                    _values[(value.Name.LocalName, (string)value.Attribute("name"))] = value.Value.Trim();
            }
        }

        public string NameOf(int id) => _names.TryGetValue(id, out var key) ? key.Name : id.ToString();

        public bool TryIdOf(string type, string name, out int id) => _ids.TryGetValue((type, name.Replace('.', '_')), out id);

        /// <summary>The id of a reference such as @+id/main_content or @xml/file_paths.</summary>
        public int IdOf(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            return TryIdOf(parts[0], parts[1], out var id) ? id : throw new ArgumentException("no resource " + reference);
        }

        public string Value(int id) => _values[_names[id]];

        /// <summary>Literal text, or the value of a @string/ reference.</summary>
        public string Text(string value) => value.StartsWith("@string/") ? _values[("string", value.Substring(8))] : value;

        public XDocument Load(string type, int id)
        {
            var path = Path.Combine(_folder, "Resources", type, _names[id].Name);
            return XDocument.Load(File.Exists(path + ".axml") ? path + ".axml" : path + ".xml");
        }

        public string AssetPath(string name) => Path.Combine(_folder, "Assets", name);

        /// <summary>The app's custom views by their [Register] name; the stand-in's by class name (android.support.v7.widget.RecyclerView, TextView).</summary>
        public Type ViewType(string tag) =>
            _app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == tag)
            ?? typeof(View).Assembly.GetTypes().FirstOrDefault(t => typeof(View).IsAssignableFrom(t)
                && (string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase) || t.FullName == "Android.Widget." + tag || t.FullName == "Android.Views." + tag))
            ?? throw new InvalidOperationException("Binary XML file: Error inflating class " + tag);
    }

    /// <summary>What the app's manifest gives: package, versionName and the FileProvider's paths resource.</summary>
    internal sealed class ManifestInfo
    {
        private readonly XDocument _manifest;

        public ManifestInfo(string path)
        {
            _manifest = XDocument.Load(path);
            PackageName = (string)_manifest.Root.Attribute("package");
            VersionName = (string)_manifest.Root.Attribute(XName.Get("versionName", ResourceTable.AndroidNamespace));
        }

        public string PackageName { get; }
        public string VersionName { get; }

        public string ProviderPaths(string authority) => _manifest.Descendants("provider")
            .Where(p => (string)p.Attribute(XName.Get("authorities", ResourceTable.AndroidNamespace)) == authority)
            .Elements("meta-data").Select(m => (string)m.Attribute(XName.Get("resource", ResourceTable.AndroidNamespace)))
            .FirstOrDefault();
    }
}
