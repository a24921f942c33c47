/*
 * Holds app-wide settings in public static fields. Most of them are read from
 * Application.Current.Resources when the type is first initialised, so the application and its
 * resource dictionary must be loaded before any member is touched. If a key is missing, or a boxed
 * value has the wrong type, the initializer throws, and the runtime surfaces this as
 * TypeInitializationException. The numeric resources are unboxed as double and only then narrowed,
 * so each must be stored as a double. The fields are not readonly, so any caller can reassign them
 * at runtime.
 */
using System;
using Xamarin.Forms;

namespace BRINOFEN.Base.Infrastructure
{
    public static class MXConstants
    {
        /// <summary>
        /// Seven f digits give fractional seconds at DateTime tick precision, which is 100 ns.
        /// </summary>
        public static string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fffffff";
        /// <summary>
        /// Lowercased once here. BackCover's home navigation lowercases the same RootParentId
        /// resource inline.
        /// </summary>
        public static string ROOT_NODE = ((string)Xamarin.Forms.Application.Current.Resources["RootParentId"]).ToLower();
        public static float IMAGE_ASPECT = (float)(double)Xamarin.Forms.Application.Current.Resources["templateImageAspect"];
        public static string CURRENT_APP_BASE_FONT = (string)Xamarin.Forms.Application.Current.Resources["BaseFont"];
        public static string CURRENT_APP_BASE_FONT_BOLD = (string)Xamarin.Forms.Application.Current.Resources["BaseFontBold"];
        public static Color TEMPLATE_OUTLINE_COLOR = (Color)Xamarin.Forms.Application.Current.Resources["frameColor"];
        public static Color TEMPLATE_TITLE_TEXT_COLOR = (Color)Xamarin.Forms.Application.Current.Resources["templateTitleTextColor"];
        public static Color TEMPLATE_SUBTITLE_TEXT_COLOR = (Color)Xamarin.Forms.Application.Current.Resources["templateSubtitleTextColor"];
        public static float TITLE_TEXT_SIZE = (float)(double)Xamarin.Forms.Application.Current.Resources["templateTitleTextSize"];
        public static float SUBTITLE_TEXT_SIZE = (float)(double)Xamarin.Forms.Application.Current.Resources["templateSubtitleTextSize"];
        /// <summary>
        /// The cast to int truncates toward zero, so a resource value of 2.9 yields 2 columns.
        /// </summary>
        public static int NUMBER_OF_COLUMNS_PHONE = (int)(double)Xamarin.Forms.Application.Current.Resources["templateColumnCountPhone"];
        public static int NUMBER_OF_COLUMNS_TABLET = (int)(double)Xamarin.Forms.Application.Current.Resources["templateColumnCountTablet"];
        /// <summary>
        /// The idiom is checked once, at initialization. Only Phone uses the Phone-specific key;
        /// tablets, desktops and every other idiom use templateParentWidthSubstract.
        /// </summary>
        public static int TEMPLATE_PARENT_WIDTH_SUBSTRACT = Xamarin.Forms.Device.Idiom == TargetIdiom.Phone ? (int)(double)Xamarin.Forms.Application.Current.Resources["templateParentWidthSubstractPhone"]: (int)(double)Xamarin.Forms.Application.Current.Resources["templateParentWidthSubstract"];
        public static bool TEMPLATE_HAS_SHADOW = (bool)Xamarin.Forms.Application.Current.Resources["templateHasShadow"];
        public static bool TEMPLATE_HAS_SUBTITLE = (bool)Xamarin.Forms.Application.Current.Resources["templateHasSubtitle"];
        public static string AccordionCollapsedGroupIcon = (string)Xamarin.Forms.Application.Current.Resources["accordionCollapsedGroupIcon"];
        public static string AccordionExpanedGroupIcon = (string)Xamarin.Forms.Application.Current.Resources["accordionExpanedGroupIcon"];
        public static string AccordionItemIcon = (string)Xamarin.Forms.Application.Current.Resources["accordionItemIcon"];
        public static string USER_ACTION_OPEN_APP = "UserActionOpenApp";
        public static string RATE_APP_SUCCESS = "RateAppSuccess";
        public static string RATE_APP_DECLINED = "RateAppDeclined";
        /// <summary>
        /// Only iOS reads MediaPlayerHeightiOS; every other runtime platform falls back to the
        /// Android value.
        /// </summary>
        public static double MEDIAPLAYER_HEIGHT = Device.RuntimePlatform == Device.iOS ? (double)Xamarin.Forms.Application.Current.Resources["MediaPlayerHeightiOS"] : (double)Xamarin.Forms.Application.Current.Resources["MediaPlayerHeightAndroid"];

        /// <summary>
        /// Because this is a mutable array, callers can replace its elements as well as the field
        /// itself.
        /// </summary>
        public static string[] SPECIAL_BEHAVIOR_LINKS = new string[] { "forms.zohopublic.com", "videoLink", "mailto:", "https://", "http://", ".pdf", "localReference_", "imageGalleryHref" };
    }
}
