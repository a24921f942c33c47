/*
 * Loads the compiled XAML of the AppSettings resource dictionary and passes any load exception to
 * the caller unchanged.
 */
using System;
using Xamarin.Forms.Xaml;

namespace BrivoLin.ResourceDictionaries
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppSettings
    {
        public AppSettings()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
