// Stand-in for the Android Support libraries (v4, v7 AppCompat and RecyclerView, Design), Material Dialogs and
// AndroidSVG bindings: not the real libraries. Dialogs, snackbars and images are handed to the stand-in device,
// which shows them as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public bool HasOptionsMenu { get; set; }
        public bool RetainInstance { get; set; }
        internal View View { get; set; }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnDestroyView() { }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public void RequestPermissions(string[] permissions, int requestCode) =>
            Device.Current.RequestPermissions(permissions, results => OnRequestPermissionsResult(requestCode, permissions, results));

        public bool ShouldShowRequestPermissionRationale(string permission) => Device.Current.ShouldShowRationale(permission);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager _fragmentManager;

        public FragmentManager SupportFragmentManager => _fragmentManager ??= new FragmentManager(this);

        internal override void CreateFragmentMenus(Menu menu)
        {
            foreach (var fragment in SupportFragmentManager.Added.Where(f => f.HasOptionsMenu))
                fragment.OnCreateOptionsMenu(menu, MenuInflater);
        }

        internal override bool SelectOptionsItem(IMenuItem item) =>
            base.SelectOptionsItem(item) || SupportFragmentManager.Added.ToList().Any(f => f.HasOptionsMenu && f.OnOptionsItemSelected(item));

        internal override void Destroy()
        {
            foreach (var fragment in SupportFragmentManager.Added)
                fragment.OnDestroyView();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;
        internal readonly List<(int Container, Fragment Fragment)> Containers = new List<(int, Fragment)>();

        internal FragmentManager(FragmentActivity activity) { _activity = activity; }

        internal IEnumerable<Fragment> Added => Containers.Select(c => c.Fragment);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>Replace first takes the container's fragments out (OnDestroyView, their views removed).</summary>
        internal void Execute(int containerViewId, Fragment fragment, bool replace)
        {
            var container = _activity.FindViewById<ViewGroup>(containerViewId);
            if (replace)
            {
                foreach (var old in Containers.Where(c => c.Container == containerViewId).ToList())
                {
                    old.Fragment.OnDestroyView();
                    container.RemoveView(old.Fragment.View);
                    Containers.Remove(old);
                }
            }
            fragment.Activity = _activity;
            Containers.Add((containerViewId, fragment));
            // Only OnCreateView runs when a fragment is added, unlike the support library, which
            // also calls onAttach, onCreate, onStart and onResume.
            fragment.View = fragment.OnCreateView(LayoutInflater.From(_activity), container, null);
            if (fragment.View != null)
                container.AddView(fragment.View);
            _activity.InvalidateOptionsMenu();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<(int, Fragment, bool)> _operations = new List<(int, Fragment, bool)>();

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            _operations.Add((containerViewId, fragment, false));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _operations.Add((containerViewId, fragment, true));
            return this;
        }

        /// <summary>
        /// Each operation runs at once, in the order it was added, unlike the support library,
        /// which schedules the commit on the main thread. Returns 0, where the library gives a
        /// negative number for a transaction not added to the back stack.
        /// </summary>
        public int Commit()
        {
            foreach (var (container, fragment, replace) in _operations)
                _manager.Execute(container, fragment, replace);
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            Device.Current.RequestPermissions(permissions, results => activity.OnRequestPermissionsResult(requestCode, permissions, results));

        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) =>
            Device.Current.ShouldShowRationale(permission);
    }

    public static class ShareCompat
    {
        public class IntentBuilder : Java.Lang.Object
        {
            private readonly Android.App.Activity _activity;
            private readonly Intent _intent = new Intent(Intent.ActionSend);
            private string _chooserTitle;

            private IntentBuilder(Android.App.Activity activity) { _activity = activity; }

            public static IntentBuilder From(Android.App.Activity launchingActivity) => new IntentBuilder(launchingActivity);

            public IntentBuilder SetType(string mimeType)
            {
                _intent.Type = mimeType;
                return this;
            }

            public IntentBuilder SetStream(Android.Net.Uri streamUri)
            {
                _intent.PutExtra(Intent.ExtraStream, (object)streamUri);
                return this;
            }

            public IntentBuilder SetChooserTitle(string title)
            {
                _chooserTitle = title;
                return this;
            }

            public void StartChooser() => _activity.StartActivity(Intent.CreateChooser(_intent, _chooserTitle));
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Reads only a colour resource stored as hex text. Six digits get alpha FF, so #336699
        /// gives 0xFF336699, and eight are taken as ARGB as written. Android also accepts the short
        /// #RGB and #ARGB forms and colour state lists.
        /// </summary>
        public static int GetColor(Context context, int id)
        {
            var hex = Device.Current.Resources.Value(id).TrimStart('#');
            return unchecked((int)Convert.ToUInt32(hex.Length == 6 ? "FF" + hex : hex, 16));
        }

        public static Permission CheckSelfPermission(Context context, string permission) =>
            Device.Current.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }

    /// <summary>Gives content://AUTHORITY/NAME/PATH for a file under an external-path of the provider's paths file.</summary>
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var pathsResource = Device.Current.Manifest.ProviderPaths(authority)
                                ?? throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            foreach (var root in Device.Current.Resources.Load("xml", Device.Current.Resources.IdOf(pathsResource)).Root.Elements("external-path"))
            {
                var folder = System.IO.Path.GetFullPath(System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, (string)root.Attribute("path")));
                var relative = System.IO.Path.GetRelativePath(folder, file.AbsolutePath);
                if (!relative.StartsWith(".."))
                    return Android.Net.Uri.Parse("content://" + authority + "/" + (string)root.Attribute("name") + "/" + Uri.EscapeDataString(relative).Replace("%2F", "/"));
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}

namespace Android.Support.V4.Graphics.Drawable
{
    public static class DrawableCompat { }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        private ActionBar _actionBar;

        public ActionBar SupportActionBar => _actionBar ??= new ActionBar
        {
            Title = GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().FirstOrDefault()?.Label
        };
    }

    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        internal bool HomeAsUp { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayShowHomeEnabled(bool showHome) { }
        public void SetDisplayShowTitleEnabled(bool showTitle) { }
    }

    public class AlertDialog : Java.Lang.Object
    {
        private readonly Builder _builder;
        private AlertDialog(Builder builder) { _builder = builder; }

        internal bool Cancelable => _builder.IsCancelable;

        internal string Describe() => "dialog: " + _builder.DialogTitle + ": " + _builder.DialogMessage + " [" + _builder.PositiveText + "]";

        internal bool Press(string button)
        {
            if (!string.Equals(button, _builder.PositiveText, StringComparison.OrdinalIgnoreCase))
                return false;
            _builder.Positive?.Invoke(this, new DialogClickEventArgs(-1));
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            internal bool IsCancelable = true;
            internal string DialogTitle;
            internal string DialogMessage;
            internal string PositiveText;
            internal EventHandler<DialogClickEventArgs> Positive;

            public Builder(Context context, int themeResId) { }

            public Builder SetCancelable(bool cancelable)
            {
                IsCancelable = cancelable;
                return this;
            }

            public Builder SetTitle(string title)
            {
                DialogTitle = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                DialogMessage = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                PositiveText = text;
                Positive = handler;
                return this;
            }

            public AlertDialog Show()
            {
                var dialog = new AlertDialog(this);
                Device.Current.ShowDialog(dialog);
                return dialog;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context) { }
        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context) { }
        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class PopupMenu : Android.Widget.PopupMenu
    {
        public PopupMenu(Context context, View anchor) : base(context, anchor) { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator { }

    /// <summary>Binds one holder per item of its adapter; each holder's view is a row of the list.</summary>
    public class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool HasFixedSize { get; set; }

        public void SetItemAnimator(ItemAnimator animator) { }

        public void SetLayoutManager(LayoutManager layout) { }

        /// <summary>
        /// The decoration is dropped, so its OnDraw never runs, unlike the library, which calls it
        /// each time the list draws.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) { }

        /// <summary>
        /// Unlike the library, which creates holders only for rows on screen, reuses them and asks
        /// the adapter for each item's view type, this binds every position to a new holder with
        /// view type 0 at once.
        /// </summary>
        public void SetAdapter(Adapter adapter)
        {
            RemoveAllViews();
            for (var position = 0; position < adapter.ItemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, 0);
                holder.AdapterPosition = position;
                adapter.OnBindViewHolder(holder, position);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public abstract class ItemAnimator : Java.Lang.Object { }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public class State : Java.Lang.Object { }
    }
}

namespace Android.Support.Design.Widget
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthLong = 0;

        private readonly View _view;
        private readonly string _text;
        private string _actionText;
        private Action<View> _action;

        private Snackbar(View view, string text)
        {
            _view = view;
            _text = text;
        }

        /// <summary>
        /// The duration is ignored, unlike the library, which hides a snackbar after its timeout
        /// unless it is LengthIndefinite.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text);

        public Snackbar SetAction(string text, Action<View> listener)
        {
            _actionText = text;
            _action = listener;
            return this;
        }

        /// <summary>Stays until its action is clicked (the snackbar command) or another snackbar takes its place.</summary>
        public void Show() => Device.Current.ShowSnackbar("snackbar: " + _text + (_actionText != null ? " [" + _actionText + "]" : string.Empty), () => _action?.Invoke(_view));
    }
}

namespace AFollestad.MaterialDialogs
{
    public class MaterialDialog : Java.Lang.Object
    {
        private readonly string _title;
        private MaterialDialog(string title) { _title = title; }

        /// <summary>Shown as progress until Dismiss.</summary>
        public void Dismiss() => Device.Current.HideProgress(_title);

        public class Builder : Java.Lang.Object
        {
            private string _title;

            public Builder(Context context) { }

            public Builder Title(string title)
            {
                _title = title;
                return this;
            }

            public Builder ProgressIndeterminateStyle(bool horizontal) => this;
            public Builder Progress(bool indeterminate, int max) => this;
            public Builder WidgetColorRes(int colorRes) => this;
            public Builder Cancelable(bool cancelable) => this;

            public MaterialDialog Show()
            {
                Device.Current.ShowProgress(_title);
                return new MaterialDialog(_title);
            }
        }
    }
}

namespace Com.Caverock.Androidsvg
{
    /// <summary>Shows an SVG from the app's assets; nothing is drawn, the screen names the asset.</summary>
    public class SVGImageView : ImageView
    {
        private string _asset;

        public SVGImageView(Context context) : base(context) { }

        public void SetImageAsset(string filename)
        {
            _asset = filename != null && System.IO.File.Exists(Device.Current.Resources.AssetPath(filename)) ? filename : null;
        }

        internal override string Shown => "svg " + (_asset ?? "(none)");
    }
}
