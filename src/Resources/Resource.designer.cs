// Made by Debian's aapt (v0.2-debian) from src/Resources, then R.java turned into C#:
//   aapt package -f -m -J OUT -M src/Properties/AndroidManifest.xml -S RES
//     -I /usr/share/android-framework-res/framework-res.apk
// where RES is a copy of src/Resources with layout/*.axml renamed to lower-case *.xml.
#pragma warning disable 1591
[assembly: global::Android.Runtime.ResourceDesignerAttribute("EvveRex.Droid.Resource", IsApplication=true)]

namespace EvveRex.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Animation
		{
			public const int fade_back_out = 2130968576;
			public const int fade_zero_out = 2130968577;
			public const int slide_back_in = 2130968578;
			public const int slide_back_out = 2130968579;
			public const int slide_left_side_in = 2130968580;
			public const int slide_right_side_in = 2130968581;
		}

		public partial class Attribute
		{
			public const int svg = 2130771968;
		}

		public partial class Boolean
		{
			public const int istablet = 2131099648;
		}

		public partial class Color
		{
			public const int app_main_green = 2131165187;
			public const int colorAccent = 2131165186;
			public const int colorPrimary = 2131165184;
			public const int colorPrimaryDark = 2131165185;
		}

		public partial class Dimension
		{
			public const int list_avatar_size = 2131230720;
			public const int list_avatar_textsize = 2131230721;
		}

		public partial class Drawable
		{
			public const int ic_icon = 2130837504;
		}

		public partial class Id
		{
			public const int SvgImage = 2131492878;
			public const int TextViewIrms = 2131492881;
			public const int TextViewIrmsMinMax = 2131492882;
			public const int TextViewPowerFactor = 2131492885;
			public const int TextViewPowerFactorMinMax = 2131492886;
			public const int TextViewRealPower = 2131492883;
			public const int TextViewRealPowerMinMax = 2131492884;
			public const int TextViewVrms = 2131492879;
			public const int TextViewVrmsMinMax = 2131492880;
			public const int action_delete_measurements = 2131492889;
			public const int action_export = 2131492895;
			public const int action_export_measurements = 2131492888;
			public const int buttonMute = 2131492872;
			public const int buttonSourceSelect = 2131492871;
			public const int buttonVolumeDown = 2131492870;
			public const int buttonVolumeUp = 2131492869;
			public const int device_select_bluetooth_settings = 2131492890;
			public const int device_select_recylerview = 2131492873;
			public const int device_select_refresh = 2131492891;
			public const int line_one = 2131492875;
			public const int line_three = 2131492877;
			public const int line_two = 2131492876;
			public const int main_content = 2131492887;
			public const int main_more = 2131492893;
			public const int main_search_bluetooth = 2131492892;
			public const int more_popup_about = 2131492894;
			public const int textViewEmail = 2131492867;
			public const int textViewFacebook = 2131492868;
			public const int textViewPostalAddress = 2131492864;
			public const int textViewTelephone = 2131492865;
			public const int textViewWeb = 2131492866;
			public const int thumbnail = 2131492874;
		}

		public partial class Layout
		{
			public const int AboutPage = 2130903040;
			public const int AlexanderPage = 2130903041;
			public const int device_select = 2130903042;
			public const int device_viewholder = 2130903043;
			public const int fragment_main = 2130903044;
			public const int fragment_super_athina = 2130903045;
			public const int main = 2130903046;
		}

		public partial class Menu
		{
			public const int children_export = 2131427328;
			public const int device_select = 2131427329;
			public const int main = 2131427330;
			public const int more_popup = 2131427331;
			public const int super_athina_menu = 2131427332;
		}

		public partial class String
		{
			public const int about_sub_title = 2131296258;
			public const int about_title = 2131296257;
			public const int app_name = 2131296256;
			public const int td_file = 2131296259;
		}

		public partial class Style
		{
			public const int AppCompatAlertDialogStyle = 2131361794;
			public const int DialogStyle = 2131361795;
			public const int TdTheme = 2131361792;
			public const int Td_SplashTheme = 2131361793;
		}

		public partial class Styleable
		{
			public static int[] SvgImageControl = new int[] { 0x7f010000 };
			public const int SvgImageControl_svg = 0;
		}

		public partial class Xml
		{
			public const int file_paths = 2131034112;
		}
	}
}
#pragma warning restore 1591
