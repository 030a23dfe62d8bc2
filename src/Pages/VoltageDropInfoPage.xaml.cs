/*
 * Popup page closed by its click handler, which pops the topmost Mopups popup.
 */
using Mopups.Pages;
using Mopups.Services;
namespace ZennoRa.Pages;

public partial class VoltageDropInfoPage : PopupPage
{
    public VoltageDropInfoPage()
    {
        InitializeComponent();
    }

    private async void VoltageDropInfoClose_OnClicked(object sender, EventArgs e)
    {
        // Passing true animates the dismissal.
        await MopupService.Instance.PopAsync(true);
    }
}
