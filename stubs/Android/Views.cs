// Stand-in for Android.Views, Android.Widget and Android.Text of Mono.Android: not the real binding. Views form a
// tree that the device prints as text; layouts and menus are read from the app's XML resources; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        /// <summary>
        /// The attribute set is ignored by this stub, unlike Android, where the base view reads
        /// attributes such as padding and visibility from it.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public int Id { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        /// <summary>
        /// No layout pass runs in this stub, so Width, Height, Bottom and the paddings stay 0
        /// unless a subclass sets them, unlike Android, where layout fills them in.
        /// </summary>
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public int Bottom { get; protected set; }
        public int PaddingLeft { get; protected set; }
        public int PaddingRight { get; protected set; }

        public View RootView => Parent == null ? this : Parent.RootView;

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>Clicks on Up when the view is enabled.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // This stub returns true for every view and clicks on Up whenever the view is enabled,
            // unlike Android, which consumes the event only for clickable views.
            if (e.Action == MotionEventActions.Up && Enabled)
                PerformClick();
            return true;
        }

        public bool PostDelayed(IRunnable action, long delayMillis)
        {
            Device.Current.Post(action.Run, delayMillis, action);
            return true;
        }

        public bool RemoveCallbacks(IRunnable action)
        {
            Device.Current.RemoveCallbacks(action);
            return true;
        }

        public View FindViewById(int id) => Find(v => v.Id == id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;

        protected virtual void OnDraw(Canvas canvas) { }

        /// <summary>What the screen shows of this view, beside its id.</summary>
        internal virtual string Shown => string.Empty;
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            // This stub does not check whether the child already has a parent, unlike Android,
            // which throws an IllegalStateException for such a child.
            _children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            _children.Remove(child);
            child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToList())
                RemoveView(child);
        }

        internal override View Find(Func<View, bool> match) =>
            base.Find(match) ?? _children.Select(c => c.Find(match)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int BottomMargin { get; set; }
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Cancel = 3
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
    }

    /// <summary>Builds views from the app's layout XML: an element's name picks the class, android:id and android:text are set.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;
        private LayoutInflater(Context context) { _context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(Device.Current.Resources.Load("layout", resource).Root);
            // Without attaching, this stub ignores the root, unlike Android, which uses the root
            // to give the inflated view its layout parameters.
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        private View Create(XElement element)
        {
            var attrs = new XmlAttributeSet(element);
            var view = (View)Activator.CreateInstance(Device.Current.Resources.ViewType(element.Name.LocalName), _context, attrs);
            if (attrs.GetAttributeValue(ResourceTable.AndroidNamespace, "id") is string id)
                view.Id = Device.Current.Resources.IdOf(id);
            if (view is Widget.TextView text && attrs.GetAttributeValue(ResourceTable.AndroidNamespace, "text") is string value)
                text.Text = Device.Current.Resources.Text(value);
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }

        private sealed class XmlAttributeSet : IAttributeSet
        {
            private readonly XElement _element;
            public XmlAttributeSet(XElement element) { _element = element; }

            public string GetAttributeValue(string namespaceUri, string name) => _element.Attribute(XName.Get(name, namespaceUri))?.Value;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }
        public string Title { get; set; }
        public bool ShowAsAction { get; set; }
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    public class MenuInflater : Java.Lang.Object
    {
        internal MenuInflater(Context context) { }

        public void Inflate(int menuRes, IMenu menu)
        {
            // This stub reads only top-level item elements, unlike Android, which also inflates
            // groups and submenus. An item without android:id makes it throw, where Android leaves
            // the item without an id.
            foreach (var item in Device.Current.Resources.Load("menu", menuRes).Root.Elements("item"))
            {
                var showAsAction = item.Attribute(XName.Get("showAsAction", ResourceTable.AndroidNamespace))?.Value
                                   ?? item.Attribute(XName.Get("showAsAction", ResourceTable.AppNamespace))?.Value ?? "never";
                ((Menu)menu).Items.Add(new MenuItem
                {
                    ItemId = Device.Current.Resources.IdOf(item.Attribute(XName.Get("id", ResourceTable.AndroidNamespace)).Value),
                    Title = Device.Current.Resources.Text(item.Attribute(XName.Get("title", ResourceTable.AndroidNamespace))?.Value ?? string.Empty),
                    ShowAsAction = showAsAction.Contains("always") || showAsAction.Contains("ifRoom")
                });
            }
        }
    }

    /// <summary>The decor: the action bar's action items (so FindViewById finds a popup's anchor), then the content.</summary>
    public class Window : Java.Lang.Object
    {
        private readonly ViewGroup _actions;

        internal Window(Context context)
        {
            DecorView = new Widget.FrameLayout(context);
            _actions = new Widget.LinearLayout(context);
            Content = new Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            ((ViewGroup)DecorView).AddView(_actions);
            ((ViewGroup)DecorView).AddView(Content);
        }

        public View DecorView { get; }
        internal ViewGroup Content { get; }

        internal void ShowActions(Menu menu)
        {
            _actions.RemoveAllViews();
            foreach (var item in menu.Items.Where(i => i.ShowAsAction))
                _actions.AddView(new View(_actions.Context) { Id = item.ItemId });
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Text { get; set; } = string.Empty;
        public PaintFlags PaintFlags { get; set; }

        internal override string Shown => Text;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bitmap) => Drawable = new BitmapDrawable(bitmap);

        /// <summary>A letter tile shows the letter drawn into its bitmap.</summary>
        internal override string Shown => Drawable is BitmapDrawable b ? "tile " + b.Bitmap.Text : string.Empty;
    }

    public enum ToastLength
    {
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;
        private Toast(string text) { _text = text; }

        /// <summary>
        /// This stub ignores the context and the duration, unlike Android, which keeps a toast on
        /// screen for the chosen length.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Device.Current.ShowToast(_text);
    }

    public class PopupMenu : Java.Lang.Object
    {
        // Android's popup keeps its helper in a private field that apps reach by reflection to force icons.
        private readonly MenuPopupHelper mPopup = new MenuPopupHelper();
        private readonly Menu _menu = new Menu();
        private readonly Context _context;

        /// <summary>
        /// This stub ignores the anchor, unlike Android, which places the popup next to that view.
        /// </summary>
        public PopupMenu(Context context, View anchor) { _context = context; }

        public IMenu Menu => _menu;

        public void Inflate(int menuRes) => new MenuInflater(_context).Inflate(menuRes, _menu);

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Show() => Device.Current.ShowPopup(this);

        internal string Describe() =>
            "popup:" + string.Concat(_menu.Items.Select(i => " " + Device.Current.Resources.NameOf(i.ItemId) + " \"" + i.Title + "\""));

        internal bool Click(int itemId)
        {
            var item = _menu.FindItem(itemId);
            if (item != null)
                MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(item));
            return item != null;
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item) { Item = item; }
            public IMenuItem Item { get; }
            public bool Handled { get; set; } = true;
        }

        private sealed class MenuPopupHelper : Java.Lang.Object
        {
            public bool ForceShowIcon { get; private set; }
            public void SetForceShowIcon(bool forceShowIcon) => ForceShowIcon = forceShowIcon;
        }
    }
}

namespace Android.Text
{
    public class TextPaint : Paint { }
}
