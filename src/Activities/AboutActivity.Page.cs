/*
 * Shows a contact page whose five underlined text views each open another app through an implicit
 * intent: a map pinned at the coordinates held in Constants, the phone dialer, a web page, an
 * email composer and a social page. OnCreate loads the layout, then sets up the action bar with
 * the package's version name, then attaches the click handlers. The up arrow and the back key both
 * end in OnBackPressed, which replaces the default exit with a slide-back animation.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Uri = Android.Net.Uri;

namespace EvveRex.Droid.Activities
{
    [Activity(Name = "com.evverex.droid.AboutActivity", Label = "EvveRex", Icon = "@drawable/ic_icon", Theme = "@style/Theme.AppCompat.Light.DarkActionBar", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize)]
    public partial class AboutActivity : AppCompatActivity
    {
        private AppCompatTextView _textViewPostalAddress;
        private AppCompatTextView _textViewTelephone;
        private AppCompatTextView _textViewWeb;
        private AppCompatTextView _textViewEmail;
        private AppCompatTextView _textViewFacebook;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be set before SetUpControls runs, because FindViewById only finds
            // views in the current content view and returns null otherwise.
            SetContentView(Resource.Layout.AboutPage);
            SetUpActionBar();
            SetUpControls();
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;
            // The up arrow turned on in SetUpActionBar reports the platform Home id, so sending it
            // to OnBackPressed gives it the same close-and-animate behaviour as the back key.
            if (id == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Called right after the base call has finished the activity, which is the point where
            // a pending transition override takes effect.
            OverridePendingTransition(Resource.Animation.slide_back_in, Resource.Animation.slide_back_out);
        }
        private void SetUpControls()
        {
            // Forces a dot as the decimal separator whatever the device culture; under a comma
            // culture a latitude of 51.5 would print as "51,5", and that comma would break the
            // latitude,longitude pair in the geo URI.
            var numberFormatInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };

            // textViewPostalAddress
            _textViewPostalAddress = FindViewById<AppCompatTextView>(Resource.Id.textViewPostalAddress);
            _textViewPostalAddress.PaintFlags = _textViewPostalAddress.PaintFlags | PaintFlags.UnderlineText;
            _textViewPostalAddress.Click += (s, e) =>
            {
                // The part before q centres the map on the coordinates, and the q part drops a
                // labelled pin at the same point.
                var url = $"geo:{Constants.HqLat.ToString(numberFormatInfo)},{Constants.HqLon.ToString(numberFormatInfo)}?q={Constants.HqLat.ToString(numberFormatInfo)},{Constants.HqLon.ToString(numberFormatInfo)} (EvveRex)"; //latitude,longitude?q=latitude,longitude(label)
                var intent = new Intent(Intent.ActionView, Uri.Parse(url));
                StartActivity(intent);
            };

            // textViewTelephone
            _textViewTelephone = FindViewById<AppCompatTextView>(Resource.Id.textViewTelephone);
            _textViewTelephone.PaintFlags = _textViewPostalAddress.PaintFlags | PaintFlags.UnderlineText;
            _textViewTelephone.Click += (s, e) =>
            {
                var url = "tel:+15550100200";
                // ActionDial opens the dialer with the number filled in; the user still has to
                // place the call.
                var intent = new Intent(Intent.ActionDial, Uri.Parse(url));
                StartActivity(intent);
            };

            // textViewWeb
            _textViewWeb = FindViewById<AppCompatTextView>(Resource.Id.textViewWeb);
            _textViewWeb.PaintFlags = _textViewPostalAddress.PaintFlags | PaintFlags.UnderlineText;
            _textViewWeb.Click += (s, e) =>
            {
                var url = "http://www.amp-maker.example";
                var intent = new Intent(Intent.ActionView, Uri.Parse(url));
                StartActivity(intent);
            };

            // textViewEmail
            _textViewEmail = FindViewById<AppCompatTextView>(Resource.Id.textViewEmail);
            _textViewEmail.PaintFlags = _textViewPostalAddress.PaintFlags | PaintFlags.UnderlineText;
            _textViewEmail.Click += (s, e) =>
            {
                var url = "mailto:info@amp-maker.example";
                // ActionSendto with a mailto URI limits the choice to email-capable apps and
                // prefills the recipient.
                var intent = new Intent(Intent.ActionSendto, Uri.Parse(url));
                StartActivity(intent);
            };

            // textViewFacebook
            _textViewFacebook = FindViewById<AppCompatTextView>(Resource.Id.textViewFacebook);
            _textViewFacebook.PaintFlags = _textViewPostalAddress.PaintFlags | PaintFlags.UnderlineText;
            _textViewFacebook.Click += (s, e) =>
            {
                var url = "https://www.facebook.com/AmpMaker-000000000000000/";
                var intent = new Intent(Intent.ActionView, Uri.Parse(url));
                StartActivity(intent);
            };
        }
        private void SetUpActionBar()
        {
            // Flags of 0 ask for basic package information only, which is enough to read
            // VersionName.
            var info = PackageManager.GetPackageInfo(PackageName, 0);

            // subtitle
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            // Together with the line above, this makes the home area a clickable up arrow whose
            // clicks reach OnOptionsItemSelected as Android.Resource.Id.Home.
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.SetDisplayShowTitleEnabled(true);
            SupportActionBar.Title = GetString(Resource.String.about_title);
            // The subtitle shows the package's version name in parentheses after ABOUT.
            SupportActionBar.Subtitle = $"ABOUT ({info.VersionName})";
        }
    }
}
