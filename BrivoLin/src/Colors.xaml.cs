/*
 * Builds the Colors resource dictionary from its compiled XAML and passes any loading exception on
 * to the caller.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoLin.ResourceDictionaries
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            try
            {
                // Fills the dictionary with the entries declared in the XAML.
                InitializeComponent();
            }
            catch (Exception)
            {
                // Rethrows the same exception with its original stack trace kept.
                throw;
            }
        }
    }
}
