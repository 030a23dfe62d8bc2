using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using static Microsoft.Maui.Controls.Button;
using static Microsoft.Maui.Controls.FlexLayout;
using static Microsoft.Maui.Controls.Grid;
using static Microsoft.Maui.Controls.Label;
using static Microsoft.Maui.Controls.StackLayout;
using static Microsoft.Maui.Controls.VisualElement;

namespace ZennoRa.Components;

public partial class Announcement : ContentView
{
	private bool isInitialized;
	public List<AnnouncementItem> AnnouncementItems { get; set; }
	private int CurrentIndex { get; set; }

	public Announcement()
	{
		InitializeComponent();

		// Progress is how many of the 8 progress-bar columns the filled bar spans at each step: 1,
		// 3, 5, then all 8 on the last. Values above 8 would overrun the grid.
		AnnouncementItems = new List<AnnouncementItem>()
		{
			new AnnouncementItem("Complete App redesign", "The application went through a complete redesign which incorporates dark mode, updated QR scanning and major usability improvements.", "complete_redesign.png", "complete_redesign.png", 1),
			new AnnouncementItem("New LED chooser", "Find product LED error codes quickly with the new filtering functionality and remember recent searches.", "led_light.png", "led_dark.png", 3),
			new AnnouncementItem("Derating made simple", "Updates to the temperature derating feature to improve ease of use and ensure alignment with the Braratia product range.", "der_light.png", "der_dark.png", 5),
			new AnnouncementItem("Intuitive Voltage Drop calculations", "Voltage drop calculations have been updated to improve ease of use and quick access to the range of results.", "v_drop_light.png", "v_drop_dark.png", 8),
		};
		CurrentIndex = 0;
		
		ChangeContents();
		// Contents are applied a second time on the first layout pass. After that the
		// isInitialized flag stops further layout changes from resetting the panel.
		LayoutChanged += OnLayoutChanged;
	}

	private void OnLayoutChanged(object sender, EventArgs e)
	{
		if (!isInitialized)
		{
			isInitialized = true;
			ChangeContents();
		}
	}

	public void OnSkipTapped(object sender, EventArgs e)
	{
		// Skip and finishing only hide the panel. Its state stays in memory, so showing it again
		// resumes at the same step.
		this.IsVisible = false;
	}

	public void OnButtonTapped(object sender, EventArgs e)
	{
		// 3 is the last index of the four items. Adding or removing items means changing this and
		// the check in ChangeContents.
		if (CurrentIndex < 3)
		{
			CurrentIndex++;
			ChangeContents();
		}
		else
		{
			this.IsVisible = false;
			return;
		}
	}

	void ChangeContents()
	{
		var currentTheme = Application.Current.RequestedTheme;

		// Only Dark and Light set an image. For an unspecified theme the previous image stays, so
		// on the first call there is none.
		switch (currentTheme)
		{
			case AppTheme.Dark:
				Console.WriteLine("AnnouncementItems[CurrentIndex].ImageDark: " + AnnouncementItems[CurrentIndex].ImageDark);
				Image.Source = AnnouncementItems[CurrentIndex].ImageDark;
				break;
			case AppTheme.Light:
				Console.WriteLine("AnnouncementItems[CurrentIndex].ImageLight: " + AnnouncementItems[CurrentIndex].ImageLight);
				Image.Source = AnnouncementItems[CurrentIndex].ImageLight;
				break;
		}


		MainLabel.Text = AnnouncementItems[CurrentIndex].MainLabel;
		SecondaryLabel.Text = AnnouncementItems[CurrentIndex].SecondaryLabel;
		// The bar only ever grows, because CurrentIndex only increases. Nothing shrinks it back.
		Grid.SetColumnSpan(ProgressBar, AnnouncementItems[CurrentIndex].Progress);
		// The label switches to "Get Started" on the last item, whose next tap hides the panel.
		if (CurrentIndex == 3)
		{
			ButtonLabel.Text = "Get Started";
			Button.VerticalOptions = LayoutOptions.EndAndExpand;
		}
	}

	private void OnAnnouncementTapped(object sender, EventArgs e)
	{
	}

	public class AnnouncementItem
	{
		public string MainLabel { get; set; }
		public string SecondaryLabel { get; set; }
		public string ImageLight { get; set; }
		public string ImageDark { get; set; }
		public int Progress { get; set; }

		public AnnouncementItem(string mainLabel, string secondaryLabel, string imageLight, string imageDark, int progress)
		{
			MainLabel = mainLabel;
			SecondaryLabel = secondaryLabel;
			ImageLight = imageLight;
			ImageDark = imageDark;
			Progress = progress;
		}
	}
}
