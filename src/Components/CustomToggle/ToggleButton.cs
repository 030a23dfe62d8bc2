/*
 * A flat, square-cornered button that starts unselected and shows its selection state only by
 * swapping theme resources for its background and text colour.
 */
namespace ZennoRa.Components.CustomToggle;
public class ToggleButton : Button
{
    public ToggleButton()
    {
        Margin = new Thickness(0);
        Padding = new Thickness(8);
        CornerRadius = 0;
        FontFamily = "MuseoSans-500";

        // A dynamic resource follows later changes to the app resources, such as a theme switch,
        // without recreating the button.
        SetDynamicResource(FontSizeProperty, "FontSizeBody3");
        Unselect();
    }

    public void Select()
    {
        SetDynamicResource(BackgroundProperty, "BlueOn");
        SetDynamicResource(TextColorProperty, "TextButtonDefault");
    }

    public void Unselect()
    {
        SetDynamicResource(BackgroundProperty, "ButtonUnselected");
        SetDynamicResource(TextColorProperty, "TextButtonUnselected");
    }
}
