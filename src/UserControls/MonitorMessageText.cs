/*
 * Draws `Text` in Consolas as wrapped rows without a `TextBlock`. `MeasureOverride` wraps the text
 * with `MonitorLineWrapper`, builds one `FormattedText` per line and fixes the row height.
 * `OnRender` only draws those cached lines, so rendering depends on a measure pass having run
 * first. A DPI change forces a new measure because the cached text depends on pixels-per-dip. The
 * automation peer exposes the whole text as the element's name.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Windows.Media;

namespace Serial_Wizard.UserControls;

public sealed partial class MonitorMessageText : FrameworkElement
{
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(MonitorMessageText),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// `FontSize` inherits down the tree; `Foreground` below is declared without `Inherits`, so it
    /// takes only values set on this element or from styles.
    /// </summary>
    public static readonly DependencyProperty FontSizeProperty =
        TextElement.FontSizeProperty.AddOwner(typeof(MonitorMessageText),
            new FrameworkPropertyMetadata(12d, FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender |
                FrameworkPropertyMetadataOptions.Inherits));

    public static readonly DependencyProperty ForegroundProperty =
        TextElement.ForegroundProperty.AddOwner(typeof(MonitorMessageText),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public Brush? Foreground
    {
        get => (Brush?)GetValue(ForegroundProperty);
        set => SetValue(ForegroundProperty, value);
    }

    /// <summary>
    /// The wrapped lines from the last measure pass, in the order they are drawn.
    /// </summary>
    public IReadOnlyList<string> DisplayLines { get; private set; } = Array.Empty<string>();
    private readonly List<FormattedText> drawings = new();
    private double lineHeight;

    private FormattedText Format(string text) =>
        new(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface("Consolas"), FontSize, Foreground!, VisualTreeHelper.GetDpi(this).PixelsPerDip);

    protected override Size MeasureOverride(Size availableSize)
    {
        string text = Text ?? "";
        // The width of "0" serves as the fixed cell width for printable ASCII and sets the
        // smallest usable width.
        FormattedText glyph = Format("0");
        // With unlimited width, the text's natural width is used; otherwise the width offered by
        // the layout.
        double width = double.IsInfinity(availableSize.Width)
            ? Math.Max(Measure(text), glyph.Width * 2)
            : availableSize.Width;
        // The width is never below two glyphs, so a two-digit hex byte always fits on one row.
        DisplayLines = MonitorLineWrapper.Wrap(text, Math.Max(width, glyph.Width * 2), Measure);
        // Rounding up keeps each row at a whole-unit offset, so rows do not drift by fractions.
        lineHeight = Math.Ceiling(glyph.Height);

        drawings.Clear();
        foreach (string line in DisplayLines) drawings.Add(Format(line));
        // `Wrap` always returns at least one line, so `Max` always has an element to work on.
        return new(double.IsInfinity(availableSize.Width)
            ? drawings.Max(t => t.WidthIncludingTrailingWhitespace)
            : width, lineHeight * drawings.Count);

        // Printable ASCII is measured as a count of monospaced cells, so "AB 12" costs 5 glyph
        // widths without formatting. Any other text is measured by formatting it.
        double Measure(string value) =>
            value.All(c => c is >= ' ' and <= '~') ? value.Length * glyph.WidthIncludingTrailingWhitespace :
            Format(value).WidthIncludingTrailingWhitespace;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        // Row i is drawn at y = i × lineHeight, from the left edge.
        for (int i = 0; i < drawings.Count; i++)
            drawingContext.DrawText(drawings[i], new(0, i * lineHeight));
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        InvalidateMeasure();
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new MonitorTextPeer(this);

    private sealed partial class MonitorTextPeer : FrameworkElementAutomationPeer
    {
        public MonitorTextPeer(MonitorMessageText owner) : base(owner) { }

        /// <summary>
        /// Screen readers get the full unwrapped text, not the displayed rows.
        /// </summary>
        protected override string GetNameCore() => (Owner as MonitorMessageText)?.Text ?? "";
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Text;
        protected override string GetClassNameCore() => "MonitorMessageText";
    }
}
