using System;
using Xamarin.Forms;

namespace BRINOFEN.Base.Services
{
    public class StringsManager : IDisposable
    {
        public StringsManager()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Trunicates the title for use on side menus/lists. It will cut away from the title on the last blank space so that single words are not shortened to look weird.
        /// </summary>
        /// <returns>The title for menu.</returns>
        /// <param name="title">Title.</param>
        /// <param name="lineLengthTablet">Line length on tablets.</param>
        /// <param name="lineLengthPhone">Line length on phones.</param>
        public string TrunicateTitleForMenu(string title, int lineLengthTablet, int lineLengthPhone)
        {
            try
            {
                string menuTitle = string.Empty;
                // Tablets and phones use different maximum lengths.
                int linelength = Device.Idiom == TargetIdiom.Tablet  ? lineLengthTablet : lineLengthPhone;
                if (title.Length < linelength)
                {
                    menuTitle = title;
                }
                else
                {
                    // The cut is made at the last space inside the limit, but only if that space
                    // falls within the last 9 characters. Otherwise the word is cut hard at the
                    // limit minus 3, which leaves room for "...".
                    int trimIndex = title.Substring(0, linelength).LastIndexOf(' ');
                    if (trimIndex > linelength - 10)
                    {
                        // The cut is made at the space. For example, "Learning Path" with a space
                        // at index 8 becomes "Learning...".
                        menuTitle = title.Substring(0, trimIndex) + "...";
                    }
                    else
                    {
                        menuTitle = title.Substring(0, linelength - 3) + "...";
                    }
                }
                return menuTitle;
            }
            catch (Exception ex)
            {
                // Any exception, such as a null title, produces the literal text "Error" instead
                // of being thrown to the caller.
                return "Error";
            }
        }

        public string TrunicateTitleForMenuTwoRows(string title, int lineLengthTablet, int lineLengthPhone)
        {
            string menuTitle = string.Empty;
            int linelength = Device.Idiom == TargetIdiom.Tablet ? lineLengthTablet : lineLengthPhone;
            int totalLineLength = linelength * 2;
            if (title.Length < linelength)
            {
                menuTitle = title;
            }
            else if (title.Length > totalLineLength)
            {
                // The last space within the first line is turned into a line break. The result is
                // then cut to two line lengths and "..." is added. If there is no space, trimIndex
                // is -1 and the title is cut without a line break.
                int trimIndex = title.Substring(0, linelength).LastIndexOf(' ');
                menuTitle = (trimIndex < 0 ? title : title.Remove(trimIndex, 1).Insert(trimIndex, "\n")).Substring(0, totalLineLength) + "...";
            }
            else
            {
                int trimIndex = title.Substring(0, linelength).LastIndexOf(' ');
                menuTitle = trimIndex < 0 ? title : title.Remove(trimIndex, 1).Insert(trimIndex, "\n");
            }

            return menuTitle;
        }


    }
}
