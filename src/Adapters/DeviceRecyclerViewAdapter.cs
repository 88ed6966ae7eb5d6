/*
 * Binds a list of WeldavioBluetoothDevice entries to rows of a given layout, showing name,
 * description and address beside a generated letter tile. Each row's click goes from the view
 * holder's item view to OnClick, which raises ItemClick with the row's current adapter position.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using EvveRex.Droid.CustomControls;
using EvveRex.Droid.Devices;
using EvveRex.Droid.Helpers;

namespace EvveRex.Droid.Adapters
{
    [Register("com.evverex.droid.adapters.DeviceRecyclerViewAdapter")]
    public class DeviceRecyclerViewAdapter : RecyclerView.Adapter
    {
        public event EventHandler<int> ItemClick;

        private readonly Activity _activity;
        /// <summary>
        /// Kept by reference, not copied, so Items and ItemCount read the caller's own list.
        /// </summary>
        private readonly IList<WeldavioBluetoothDevice> _items;
        private readonly int _layoutResourceId;

        public DeviceRecyclerViewAdapter(Activity activity, int layoutResourceId, IList<WeldavioBluetoothDevice> items)
        {
            _activity = activity;
            _layoutResourceId = layoutResourceId;
            _items = items;
        }

        public override int ItemCount { get { return _items.Count; } }

        public IList<WeldavioBluetoothDevice> Items { get { return _items; } }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because RecyclerView attaches the row itself; the parent is
            // passed so the layout's parameters resolve against it.
            var itemView = LayoutInflater.From(parent.Context).Inflate(_layoutResourceId, parent, false);
            var vh = new DeviceViewHolder(itemView, OnClick);
            return vh;
        }

        void OnClick(int position)
        {
            // With no subscriber the click is dropped.
            if (ItemClick != null)
                ItemClick(this, position);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {

            var vh = holder as DeviceViewHolder;
            var item = _items[position];

            vh.LineOne.Text = item.Name;
            vh.LineTwo.Text = item.Description;
            vh.LineThree.Text = item.Address;

            // The tile text comes from Description when it has visible text, otherwise from Name;
            // a new bitmap is built on every bind, including rebinds of recycled rows.
            var thumbLetter = !string.IsNullOrWhiteSpace(item.Description) ? item.Description : item.Name;
            vh.Thumbnail.SetImageBitmap(CreateDefaultBitmap(thumbLetter));

        }

        private Bitmap CreateDefaultBitmap(string thumbLetter)
        {
            var resources = _activity.Resources;
            var size = resources.GetDimensionPixelSize(Resource.Dimension.list_avatar_size);
            var letterSize = resources.GetDimensionPixelSize(Resource.Dimension.list_avatar_textsize);
            // The tile is a square list_avatar_size pixels on each side, with text size
            // list_avatar_textsize on the app_main_green background.
            var defaultThumbnailBackground = ContextCompat.GetColor(_activity, Resource.Color.app_main_green);

            var provider = new LetterTileProvider(_activity);
            var bitmap = provider.GetLetterTile(thumbLetter, new Color(defaultThumbnailBackground), letterSize, size, size);

            return bitmap;
        }

        [Register("com.evverex.droid.viewholders.DeviceViewHolder")]
        private class DeviceViewHolder : RecyclerView.ViewHolder
        {
            public AppCompatTextView LineOne { get; private set; }
            public AppCompatTextView LineTwo { get; private set; }
            public AppCompatTextView LineThree { get; private set; }
            public RoundedImageView Thumbnail { get; private set; }

            public DeviceViewHolder(View itemView, Action<int> listener)
                : base(itemView)
            {
                LineOne = itemView.FindViewById<AppCompatTextView>(Resource.Id.line_one);
                LineTwo = itemView.FindViewById<AppCompatTextView>(Resource.Id.line_two);
                LineThree = itemView.FindViewById<AppCompatTextView>(Resource.Id.line_three);

                Thumbnail = itemView.FindViewById<RoundedImageView>(Resource.Id.thumbnail);

                // AdapterPosition is read at click time, not at creation, so a recycled holder
                // reports the row it currently shows.
                itemView.Click += (sender, e) => listener(AdapterPosition);
            }
        }
    }
}
