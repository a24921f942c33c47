/*
 * Loads the compiled XAML of the AuthenticationSettings resource dictionary at construction and
 * rethrows any exception raised while loading.
 */
#region

using System;
using Xamarin.Forms.Xaml;

#endregion

namespace BrivoLin.ResourceDictionaries
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationSettings
    {
        public AuthenticationSettings()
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
