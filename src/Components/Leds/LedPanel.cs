/*
 * Renders one LED definition as a card: a small grid of coloured dots mirroring the device's LED
 * layout, the definition title and, outside definition-list mode, a chevron that raises
 * onArrowClick. The layout comes from the device's LED structure, and the colours and blink states
 * come from the definition's LED states, matched to LedData by ID. Dots with a blink state above 2
 * get LedAnimationData entries, appended both to the caller's shared list and to LocalAnimations.
 * In definition-list mode the card gets no tap handlers and calls Select during construction.
 */
using PelleDex.Modules.LedCodes.Models;
using ZennoRa.Services.Common.Models;
using Device = ZennoRa.Services.Common.Models.Device;
using ZennoRa.Services.Content;
using ZennoRa.Services.Theme;
using Color = Microsoft.Maui.Graphics.Color;
using Grid = Microsoft.Maui.Controls.Grid;
using Style = Microsoft.Maui.Controls.Style;

namespace ZennoRa.Components.Leds;
public class LedPanel : Frame
{
    #region Delegates
    public delegate void OnClick();
    #endregion

    #region Events

    public OnClick onArrowClick;
    public OnClick onPanelClick;

    #endregion

    #region Props

    private Device _device;
    public Device Device
    {
        get
        {
            return _device;
        }
    }

    private List<LedData> _leds;
    /// <summary>
    /// This is the list the caller passed in, not a copy; GetLedPreviewGrid appends to it, so one
    /// list can gather animations from many panels.
    /// </summary>
    private List<LedAnimationData> _ledAnimationDatas;
    public List<LedAnimationData> LedAnimationDatas
    {
        get
        {
            return _ledAnimationDatas;
        }
    }

    private int _ledCount;

    private Frame _ledStateFrame;
    private Label _ledTitle;
    public Label LedTitle
    {
        get
        {
            return _ledTitle;
        }
    }

    public Definition Definition;

    public Icon _arrowButton;
    public RowDefinition RowDefinition;
    /// <summary>
    /// Holds the positions of LEDs whose blink state is above 1; each GetLedPreviewGrid call
    /// rebuilds it.
    /// </summary>
    public List<int> activatedLedPositions;
    public bool IsInViewPort = true;
    public bool isHidden = false;
    public Style LedPreviewStyle;

    /// <summary>
    /// Holds only this panel's animations; unlike the shared list, it is reset on each preview grid
    /// build.
    /// </summary>
    public List<LedAnimationData> LocalAnimations = new List<LedAnimationData>();

    #endregion

    /// <summary>
    /// Every LED ID referenced by the definition's states must exist in leds, because the matched
    /// LedData is used for colours without a null check.
    /// </summary>
    public LedPanel(Definition definition, Device device,
    List<LedData> leds,
    List<LedAnimationData> ledAnimationDatas,
    bool isDefinitionLedList = false)
    {
        // Loaded first because GetLedPreviewGrid applies this style to every dot.
        LedPreviewStyle = ContentService.GetResource<Style>("LedPreviewEllipse");
        _ledAnimationDatas = ledAnimationDatas;
        _device = device;
        _leds = leds;

        _ledCount = _device.GetLedStructure().Count;

        // Must be set before GetLedPreviewGrid runs, since that method reads the definition's LED
        // states.
        Definition = definition;

        activatedLedPositions = new List<int>();

        Padding = new Thickness(16);

        StackLayout titleLine = new StackLayout
        {
            Style = ContentService.GetResource<Style>("LedLineStyle")
        };

        _ledTitle = new Label()
        {
            Text = definition.Title,
            Style = ContentService.GetResource<Style>("LedTitleLabelStyle"),
        };

        _arrowButton = new Icon
        {
            Style = ContentService.GetResource<Style>("ArrowButtonIconStyle"),
        };

        // Not awaited, so the chevron image is set once the theme has loaded, which may be after
        // the constructor returns.
        SetChevronSourceAsync();

        StackLayout arrowButtonContainer = new StackLayout
        {
            Style = ContentService.GetResource<Style>("ArrowContainerStyle"),
        };

        arrowButtonContainer.Children.Add(_arrowButton);
        // The chevron container is left out of the accessibility tree but stays tappable.
        AutomationProperties.SetIsInAccessibleTree(arrowButtonContainer, false);
        var arrowButtonTapGesture = new TapGestureRecognizer();

        if (isDefinitionLedList)
        {
            _arrowButton.Margin = new Thickness(0, 0, 5, 0);
        }

        arrowButtonTapGesture.Tapped += (s, e) =>
        {
            onArrowClick?.Invoke();
        };

        arrowButtonContainer.GestureRecognizers.Add(arrowButtonTapGesture);
        _arrowButton.Padding = new Thickness(0);

        titleLine.Children.Add(GetLedPreviewGrid(isDefinitionLedList));
        // The title is added in both modes; only outside definition-list mode is the chevron
        // shown.
        if (!isDefinitionLedList)
        {
            titleLine.Children.Add(_ledTitle);
            titleLine.Children.Add(arrowButtonContainer);
        }
        else
        {
            titleLine.Children.Add(_ledTitle);
        }
        Content = titleLine;

        CornerRadius = 8;
        Padding = new Thickness(12, 16, 12, 16);
        HasShadow = false;

        // Only outside definition-list mode does a tap on the card raise onPanelClick.
        if (!isDefinitionLedList)
        {
            var panelTapGesture = new TapGestureRecognizer();

            panelTapGesture.Tapped += (s, e) =>
            {
                onPanelClick?.Invoke();
            };

            GestureRecognizers.Add(panelTapGesture);
        }
        else
        {
            Select();
            BorderColor = Colors.Transparent;
        }
    }

    public LedPanel()
    {
    }

    /// <summary>
    /// Uses the saved theme, or the system theme when the saved one is Unspecified; a theme that is
    /// neither Dark nor Light leaves Source unchanged.
    /// </summary>
    private async void SetChevronSourceAsync()
    {
        AppTheme theme = await ThemeService.LoadTheme();

        if (theme == AppTheme.Unspecified)
        {
            AppTheme currentTheme = Application.Current.RequestedTheme;
            if (currentTheme == AppTheme.Dark)
            {
                _arrowButton.Source = "chevron_right_grey_dark_theme.png";
            }
            else if (currentTheme == AppTheme.Light)
            {
                _arrowButton.Source = "chevron_right_grey_light_theme.png";
            }
        }
        else
        {
            if (theme == AppTheme.Dark)
            {
                _arrowButton.Source = "chevron_right_grey_dark_theme.png";
            }
            else if (theme == AppTheme.Light)
            {
                _arrowButton.Source = "chevron_right_grey_light_theme.png";
            }
        }
    }

    /// <summary>
    /// LED positions 0-3 fill column 0 and positions 4 and up fill column 1, with row = position %
    /// 4. For example, positions 0, 1 and 5 give 2 columns and 2 rows, and position 5 lands in
    /// column 1, row 1.
    /// </summary>
    private Grid GetLedPreviewGrid(bool isDefinitionLedList)
    {
        LocalAnimations = new List<LedAnimationData>();

        var ledState = new Grid
        {
            MinimumWidthRequest = 28,
            RowSpacing = 4,
            VerticalOptions = LayoutOptions.Center
        };

        int columnsCount = 1;
        int rowsCount = 1;

        _device.GetLedStructure().ForEach(structure =>
        {
            if (structure.LedPosition >= 4)
                columnsCount = 2;
        });

        _device.GetLedStructure().ForEach(structure =>
        {
            // Maps positions 4-7 onto rows 0-3, so the row count is the largest mapped position
            // plus one.
            int realPosition = structure.LedPosition >= 4 ? structure.LedPosition % 4 : structure.LedPosition;
            if ((realPosition + 1) >= rowsCount)
            {
                rowsCount = realPosition + 1;
            }
        });

        for (int i = 0; i < columnsCount; i++)
        {
            ledState.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        // Add RowDefinitions based on total rows
        for (int i = 0; i < rowsCount; i++)
        {
            ledState.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }


        // Reset here so that each grid build starts from an empty record of lit positions.
        activatedLedPositions = new List<int>();
        foreach (var state in Definition.GetLedStates())
        {
            var ellipse = new Microsoft.Maui.Controls.Shapes.Ellipse
            {
                WidthRequest = 10,
                HeightRequest = 10,
                MinimumWidthRequest = 10,
                MinimumHeightRequest = 10,
                Aspect = Stretch.Uniform,
                Style = LedPreviewStyle
            };

            var led = _leds.Find(data => data.ID == state.LedId);

            // Blink state 1 paints the LED's off colour, and every other state starts with its on
            // colour.
            ellipse.Fill = new SolidColorBrush(((state.LedBlinkStateId == 1) ? led.OffColor : led.OnColor));
            if (state.LedBlinkStateId > 2)
            {
                // Two separate LedAnimationData instances are made for the same ellipse, one for
                // the shared list and one for LocalAnimations.
                _ledAnimationDatas.Add(new LedAnimationData(led, state, ellipse, this));
                LocalAnimations.Add(new LedAnimationData(led, state, ellipse, this));
            }

            // A state whose LED is missing from the device structure still gets a coloured
            // ellipse, but the ellipse is never added to the grid.
            var ledStructure = _device.GetLedStructure().Find(structure => structure.LedId == state.LedId);
            if (ledStructure != null)
            {
                // States above 1 count as lit, so their positions are recorded in
                // activatedLedPositions.
                if (state.LedBlinkStateId > 1)
                {
                    activatedLedPositions.Add(ledStructure.LedPosition);
                }
                // Math.Floor(position / 4d) gives the column, so position 5 gives 1.25, floored to
                // column 1.
                Grid.SetColumn(ellipse, (int)Math.Floor(ledStructure.LedPosition / 4d));
                Grid.SetRow(ellipse, ledStructure.LedPosition % 4);
                ledState.Children.Add(ellipse);

            }
        }
        return ledState;
    }

    public void Select()
    {
    }
    public void UnSelect()
    {
        BorderColor = Colors.Transparent;
    }
}
