/*
 * Reusable content view that builds its compiled XAML layout when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrabex.Views.SubViews
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class HeaderUC : ContentView
  {
    public HeaderUC() { InitializeComponent(); }
  }
}
