/*
 * Loads the light theme's resources through the generated InitializeComponent call.
 */
using Microsoft.Maui.Controls.Shapes;

namespace ZennoRa.Resources.Styles.Themes
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
