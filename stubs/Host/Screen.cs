// The phone's screen: prints what is visible and lands taps where a finger would.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mopups.Pages;

namespace Host;

public sealed class Screen(TextWriter output)
{
    private static readonly MethodInfo SendTapped =
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    // CollectionView makes no item views without a platform; these stand for them.
    private static readonly ConditionalWeakTable<CollectionView, Tuple<object?, List<View>>> ItemViews = new();

    public void Print(Page page, IReadOnlyList<PopupPage> popups)
    {
        foreach (var shown in Shown(page, popups))
        {
            output.WriteLine("[" + (shown is PopupPage ? "popup " : "") + shown.GetType().Name + "]");
            var lines = new List<string>();
            Walk(shown, lines);
            lines.ForEach(output.WriteLine);
        }
    }

    /// <summary>Taps the first visible element that shows the text or is described by it.</summary>
    public void Tap(string text, Page page, IReadOnlyList<PopupPage> popups)
    {
        var element = Shown(page, popups).SelectMany(VisibleDescendants)
                          .FirstOrDefault(e => Text(e) == text || SemanticProperties.GetDescription(e) == text)
                      ?? throw new InvalidOperationException("nothing shows " + text);
        var target = VisibleDescendants(element).FirstOrDefault(Tappable)
                     ?? Ancestors(element).FirstOrDefault(Tappable)
                     ?? throw new InvalidOperationException("nothing to tap at " + text);
        if (target is Button button)
        {
            // A disabled button is skipped silently. Only Clicked is sent, whereas a real press
            // also raises Pressed and Released.
            if (button.IsEnabled) ((IButtonController)button).SendClicked();
            return;
        }
        foreach (var tap in ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
        {
            // The position callback always gives null, so Tapped handlers get no position, unlike
            // a real tap, where TappedEventArgs.GetPosition returns a point.
            SendTapped.Invoke(tap, [target, new Func<IElement, Point?>(_ => null)]);
        }
    }

    public static IEnumerable<Element> Descendants(Element element) =>
        Children(element).SelectMany(child => Descendants(child).Prepend(child));

    private static IEnumerable<Page> Shown(Page page, IReadOnlyList<PopupPage> popups) =>
        popups.Reverse().Cast<Page>().Append(page);

    private static bool Tappable(Element element) =>
        element is Button || element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    private static IEnumerable<Element> Ancestors(Element element)
    {
        for (var parent = element.Parent; parent != null; parent = parent.Parent) yield return parent;
    }

    private static IEnumerable<Element> VisibleDescendants(Element element) =>
        Children(element).Where(Visible).SelectMany(child => VisibleDescendants(child).Prepend(child)).Prepend(element);

    private static bool Visible(Element element) => element is not VisualElement visual || visual.IsVisible;

    private static IEnumerable<Element> Children(Element element)
    {
        if (element is CollectionView collection)
        {
            // Item views are rebuilt only when ItemsSource is a different instance, so items added
            // to the same collection do not appear, unlike a platform CollectionView, which
            // follows change notifications.
            if (!ItemViews.TryGetValue(collection, out var items) || items.Item1 != collection.ItemsSource)
            {
                var views = new List<View>();
                foreach (var item in collection.ItemsSource as IEnumerable ?? Array.Empty<object>())
                {
                    var itemView = (View)collection.ItemTemplate.CreateContent();
                    itemView.BindingContext = item;
                    itemView.Parent = collection;
                    views.Add(itemView);
                }
                items = Tuple.Create<object?, List<View>>(collection.ItemsSource, views);
                ItemViews.AddOrUpdate(collection, items);
            }
            return items.Item2;
        }
        return ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();
    }

    /// <summary>Texts of one layout share a line; nested layouts get lines of their own.</summary>
    private static void Walk(Element element, List<string> lines)
    {
        var line = new List<string>();
        foreach (var child in Children(element).Where(Visible))
        {
            if (Token(child) is { } token)
            {
                if (token.Length > 0) line.Add(token);
                continue;
            }
            Flush(line, lines);
            Walk(child, lines);
        }
        Flush(line, lines);
    }

    private static void Flush(List<string> line, List<string> lines)
    {
        if (line.Count > 0) lines.Add(string.Join(" | ", line));
        line.Clear();
    }

    /// <summary>How a leaf shows on the screen; null for what holds other elements.</summary>
    private static string? Token(Element element) => element switch
    {
        Button button => button.IsEnabled ? $"[{Text(button)}]" : $"[{Text(button)} (disabled)]",
        Label or Image => Text(element) is { Length: > 0 } text ? (element is Image ? $"<{text}>" : text) : "",
        InputView input => "{" + input.Text + "}",
        _ => null
    };

    private static string? Text(Element element)
    {
        var text = element switch
        {
            Label label => label.FormattedText?.ToString() ?? label.Text,
            Button button => button.Text,
            Image { Source: FileImageSource file } => file.File,
            Image { Source: not null } => "image",
            _ => null
        };
        return text == null ? null : string.Join(" ", text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    }
}
