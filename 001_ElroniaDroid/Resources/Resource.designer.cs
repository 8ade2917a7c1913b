// The ids of the app's Android resources (Resources/), as the Android build generates them.
// Each id names the resource of the same name under Resources/<kind>/ (values/ for colours, dimensions and styles).

namespace Elronia.Droid
{
    public partial class Resource
    {
        public partial class Color
        {
            public const int defaultIconColor = 0x7f060001;
            public const int white = 0x7f060002;
            public const int windowbackground = 0x7f060003;
            public const int colorPrimary = 0x7f060004;
            public const int colorPrimaryDark = 0x7f060005;
        }

        public partial class Dimen
        {
            public const int navigation_bar_height = 0x7f070001;
            public const int status_bar_height = 0x7f070002;
        }

        public partial class Drawable
        {
            public const int background_blue = 0x7f080001;
            public const int chat_user_photo_default = 0x7f080002;
            public const int ico = 0x7f080003;
            public const int icon_add = 0x7f080004;
            public const int icon_mail = 0x7f080005;
            public const int searchviewshape = 0x7f080006;
        }

        public partial class Id
        {
            public const int action_search = 0x7f0a0001;
            public const int CommonSpinnerResights = 0x7f0a0002;
            public const int iv_image = 0x7f0a0003;
            public const int progressBar = 0x7f0a0004;
            public const int searchFolders = 0x7f0a0005;
            public const int toolbar = 0x7f0a0006;
            public const int viewPager = 0x7f0a0007;
        }

        public partial class Layout
        {
            public const int activity_full_screen_view = 0x7f0c0001;
            public const int customspinner = 0x7f0c0002;
            public const int full_screen_view_pager_image = 0x7f0c0003;
            public const int Toolbar = 0x7f0c0004;
        }

        public partial class Menu
        {
            public const int Main = 0x7f0e0001;
            public const int searchmenu = 0x7f0e0002;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f110001;
            public const int MyTheme2 = 0x7f110002;
            public const int Platform_AppCompat = 0x7f110003;
        }
    }
}
