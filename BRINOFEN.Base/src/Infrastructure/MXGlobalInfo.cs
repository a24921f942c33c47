/*
 * Provides app-wide helpers reached through one lazily created instance: a check of whether the
 * login page is flagged open, lookups that turn a node id or node name into a color stored in the
 * application resource dictionary, and layout math for collection views. Every lookup reads
 * Application.Current.Resources at call time, so the keys it reaches must be loaded before it is
 * called, and each compares in a fixed order, returning the first hit. The instance holds no
 * fields of its own, and the cookie container is static, so it is reached through the type rather
 * than through GetInstance.
 */
using BRINOFEN.Base.Models.Interfaces;
using System;
using System.Net;
using Xamarin.Forms;

namespace BRINOFEN.Base.Infrastructure
{
    /// <summary>
    /// A single shared instance, created on the first GetInstance call with no locking.
    /// CookieContainer is static and shared across the whole app.
    /// </summary>
    public class MXGlobalInfo
    {
        /// <summary>
        /// Private static holder for the shared instance; only GetInstance assigns it.
        /// </summary>
        static MXGlobalInfo Instance { get; set; }
        /// <summary>
        /// Cookies stored here by any caller are visible to every other caller, because the field
        /// belongs to the type rather than to an instance.
        /// </summary>
        public static CookieContainer CookieContainer = new CookieContainer();

        public static MXGlobalInfo GetInstance() { 
        
            if (Instance == null)
            {
                Instance = new MXGlobalInfo();
            }
            // After the first call, every later call returns the same object.
            return Instance;
        }

        /// <summary>
        /// Depends on other code storing a bool under the IsLoginPageOpen key of the application
        /// properties; the ContainsKey test runs first so the cast is reached only when the key
        /// exists.
        /// </summary>
        public bool UserIsOnLogin()
        {
            // Returns false when the property was never set. A non-bool value there throws.
            return Application.Current.Properties.ContainsKey("IsLoginPageOpen") && (bool)Application.Current.Properties["IsLoginPageOpen"];
        }

        /// <summary>
        /// The first match wins, and the literal group name is checked before any configured id.
        /// The rgb parameter is not read. Unmatched ids get appBarColor.
        /// </summary>
        public Color GetColorForNodeId(string nodeId, bool rgb = false)
        {
            // The == comparison is ordinal and case-sensitive, so an id that differs only in
            // letter case falls through to the configured ids.
            if (nodeId == ("AEROSPACE MAGAZINE"))
            {
                return (Color)Application.Current.Resources["ColorForGroup1"];
            }

            // Each configured id is cast to string as it is reached, so a missing key or a
            // non-string value throws at that point, before later entries are tried. A null nodeId
            // never equals a non-null configured id and ends at appBarColor.
            if (nodeId == (string)Application.Current.Resources["NodeId_0"])
            {
                return (Color)Application.Current.Resources["ColorForNode_0"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_1"])
            {
                return (Color)Application.Current.Resources["ColorForNode_1"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_2"])
            {
                return (Color)Application.Current.Resources["ColorForNode_2"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_3"])
            {
                return (Color)Application.Current.Resources["ColorForNode_3"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_4"])
            {
                return (Color)Application.Current.Resources["ColorForNode_4"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_5"])
            {
                return (Color)Application.Current.Resources["ColorForNode_5"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_6"])
            {
                return (Color)Application.Current.Resources["ColorForNode_6"];
            }
            // The else pairs only with this last if, but because every earlier branch returns, it
            // serves as the fallback for all of them.
            if (nodeId == (string)Application.Current.Resources["NodeId_7"])
            {
                return (Color)Application.Current.Resources["ColorForNode_7"];
            }
            else
            {
                return (Color)Application.Current.Resources["appBarColor"];
            }
        }

        /// <summary>
        /// Checks only ids 0 to 5, unlike GetColorForNodeId. Unmatched ids get appBarColorRGB.
        /// </summary>
        public string GetRGBColorForNodeId(string nodeId)
        {
            // An id equal to NodeId_6 gets ColorForNode_6 from GetColorForNodeId but
            // appBarColorRGB here, so the two lookups can return different colors for the same id.
            if (nodeId == (string)Application.Current.Resources["NodeId_0"])
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_0"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_1"])
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_1"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_2"])
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_2"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_3"])
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_3"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_4"])
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_4"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_5"])
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_5"];
            }
            else
            {
                return (string)Application.Current.Resources["appBarColorRGB"];
            }
        }

        /// <summary>
        /// Case-insensitive substring test on the configured name, so a fragment also matches. For
        /// example, "news" matches a name "Daily News". An empty nodeName matches entry 0, and a
        /// null one throws. All eleven resource names must exist.
        /// </summary>
        public string GetRGBColorForNodeName(string nodeName) {
            // Contains runs on the configured name with the argument as the fragment, so "Daily
            // News" matches the input "news" but not the input "Daily News Extra". A fragment
            // found in several names resolves to the lowest-numbered one, because the checks stop
            // at the first hit. ToLower uses the current culture.
            if(((string)Application.Current.Resources["NodeId_0_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_0"];
            }
            if (((string)Application.Current.Resources["NodeId_1_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_1"];
            }
            if (((string)Application.Current.Resources["NodeId_2_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_2"];
            }
            if (((string)Application.Current.Resources["NodeId_3_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_3"];
            }
            if (((string)Application.Current.Resources["NodeId_4_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_4"];
            }
            if (((string)Application.Current.Resources["NodeId_5_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_5"];
            }
            if (((string)Application.Current.Resources["NodeId_6_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_6"];
            }
            if (((string)Application.Current.Resources["NodeId_7_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_7"];
            }
            if (((string)Application.Current.Resources["NodeId_8_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_8"];
            }
            if (((string)Application.Current.Resources["NodeId_9_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_9"];
            }
            if (((string)Application.Current.Resources["NodeId_10_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (string)Application.Current.Resources["ColorForNodeRGB_10"];
            }
            else
            {
                // This default key is separate from appBarColorRGB, which the id-based lookups
                // fall back to.
                return (string)Application.Current.Resources["ColorForDefaultNodeRGB"];
            }
        }

        /// <summary>
        /// Same matching order and rules as GetRGBColorForNodeName, but returns Color resources.
        /// </summary>
        public Color GetHEXColorForNodeName(string nodeName)
        {
            // Entries 8 to 10 and the ColorForDefaultNodeHEX default are read only by the
            // name-based lookups, not by GetColorForNodeId.
            if (((string)Application.Current.Resources["NodeId_0_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_0"];
            }
            if (((string)Application.Current.Resources["NodeId_1_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_1"];
            }
            if (((string)Application.Current.Resources["NodeId_2_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_2"];
            }
            if (((string)Application.Current.Resources["NodeId_3_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_3"];
            }
            if (((string)Application.Current.Resources["NodeId_4_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_4"];
            }
            if (((string)Application.Current.Resources["NodeId_5_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_5"];
            }
            if (((string)Application.Current.Resources["NodeId_6_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_6"];
            }
            if (((string)Application.Current.Resources["NodeId_7_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_7"];
            }
            if (((string)Application.Current.Resources["NodeId_8_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_8"];
            }
            if (((string)Application.Current.Resources["NodeId_9_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_9"];
            }
            if (((string)Application.Current.Resources["NodeId_10_Name"]).ToLower().Contains(nodeName.ToLower()))
            {
                return (Color)Application.Current.Resources["ColorForNode_10"];
            }
            else
            {
                return (Color)Application.Current.Resources["ColorForDefaultNodeHEX"];
            }
        }

        /// <summary>
        /// A column count of 0 throws DivideByZeroException. The division is integer. Example:
        /// width 400 minus 20 gives 380, divided by 2 gives 190. On iOS that becomes 185; elsewhere
        /// it becomes round(171.0) = 171. With aspect 1.5, 171 gives 256.5, which rounds to even as
        /// 256.
        /// </summary>
        public float CalculateSingleItemHeight(int initiallColumnsCount, string cellType, float imageAspect)
        {
            // Both operands are ints, so the available width is a whole number before any
            // division.
            int deviceWidth = DependencyService.Get<IDeviceInfo>().ScreenWidth - MXConstants.TEMPLATE_PARENT_WIDTH_SUBSTRACT;
            int cellWidth;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The integer division truncates before 5 is subtracted: a width of 381 over 2
                // columns gives 190, then 185.
                cellWidth = deviceWidth / initiallColumnsCount - 5;
            }
            else
            {
                // The integer division happens first, so the remainder is lost before scaling: 381
                // over 2 gives 190, times 0.9 gives 171.0, which rounds to 171.
                cellWidth = (int)Math.Round((float)((deviceWidth / initiallColumnsCount) * 0.9));
            }

            int singleItemHeight;

            // Both branches compute the image height the same way and differ only in which iOS
            // text-area resource is added, so on other platforms cellType does not change the
            // result.
            if (cellType == "Issue")
            {
                // imageAspect acts as height divided by width. With cellWidth 185 and aspect 1.5,
                // the product 277.5 rounds to 278, and on iOS the text-area height is then added.
                singleItemHeight = (int)Math.Round(cellWidth * imageAspect);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Only iOS adds a text-area height, and the resource must be a boxed int for
                    // this unboxing to succeed.
                    singleItemHeight += (int)Application.Current.Resources["CollectionViewTextAreaHeight"];
                }
            }
            else
            {
                singleItemHeight = (int)Math.Round(cellWidth * imageAspect);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Feed and other non-Issue cells use their own text-area resource, which must
                    // likewise be stored as an int.
                    singleItemHeight += (int)Application.Current.Resources["CollectionViewFeedTextAreaHeight"];
                }
            }
            
            return singleItemHeight;
        }

        /// <summary>
        /// Phones always use the phone column count. On other idioms, a single Issue item gets one
        /// full-width column.
        /// </summary>
        public int CalculateColletctionViewColumns(int collectionItemsCount, string cellType)
        {
            // The starting value of 1 is always overwritten by one of the branches below.
            int columnsCount = 1;

            // The phone test comes first, so a single Issue item on a phone still gets the phone
            // column count.
            if (Device.Idiom == TargetIdiom.Phone) {
                columnsCount = MXConstants.NUMBER_OF_COLUMNS_PHONE;
            } else if (cellType == "Issue" && collectionItemsCount == 1) {
                columnsCount = 1;
            } else {
                // Non-phone idioms take this branch for any other cell type or item count,
                // including zero items.
                columnsCount = MXConstants.NUMBER_OF_COLUMNS_TABLET;
            }

            return columnsCount;
        }
    }
}
