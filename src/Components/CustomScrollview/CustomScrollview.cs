/*
 * A ScrollView subclass whose empty constructor adds nothing, so it behaves exactly like the base
 * control.
 */
namespace ZennoRa.Components.CustomScrollview;
public class CustomScrollview : ScrollView
{
    public CustomScrollview()
    {
    }
}
