/*
 * Backs a MAUI ResourceDictionary whose entries come from its paired XAML markup.
 */
using Microsoft.Maui.Controls;
#nullable disable
namespace ZennoRa.Resources.Styles.Themes
{
    public partial class DarkTheme : ResourceDictionary
    {
        public DarkTheme()
        {
            // Without this call the dictionary holds none of the XAML-declared resources.
            InitializeComponent();
        }
    }
}
