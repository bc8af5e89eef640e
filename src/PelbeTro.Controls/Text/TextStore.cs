/*
 * Flattens a FlowDocument into one string plus a list of segments each time Document or
 * FontSizeOffset is set, and serves that text to the WPF text formatter. Build reads only
 * Paragraph blocks: each Run becomes a segment with its own run properties, spans are walked
 * recursively, and each LineBreak or paragraph boundary becomes a one-character line-break
 * segment. GetTextRun then finds the segment holding the requested index and returns characters
 * from there to that segment's end, an end of line for a break, or an end of paragraph past the
 * text. CustomTextRunProperties captures a run's formatting when it is built, and
 * CustomTextParagraphProperties supplies wrapping text with the chosen alignment.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace PelbeTro.Controls.Text
{
    /// <summary>
    /// Text source for the text formatter built from a FlowDocument: the text of its runs with each
    /// run's font, size (times FontSizeOffset), style, weight, brush and decorations; paragraphs and
    /// line breaks end lines.
    /// </summary>
    public class TextStore : TextSource
    {
        /// <summary>
        /// Start is the segment's offset in _text; Properties stays null for a line break.
        /// </summary>
        private class Segment
        {
            public int Start;
            public string Text;
            public TextRunProperties Properties;
            public bool IsLineBreak;
        }

        /// <summary>
        /// Segments are in ascending Start order with no gaps, together covering exactly _text.
        /// </summary>
        private readonly List<Segment> _segments = new List<Segment>();
        private FlowDocument _document;
        /// <summary>
        /// The default of 1 leaves every font size unchanged.
        /// </summary>
        private double _fontSizeOffset = 1.0;
        private string _text = string.Empty;

        /// <summary>
        /// The document whose text is laid out.
        /// </summary>
        public FlowDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                // Rebuilds at once; null leaves empty text and no segments.
                Build();
            }
        }

        /// <summary>
        /// Multiplier applied to every font size.
        /// </summary>
        public double FontSizeOffset
        {
            get { return _fontSizeOffset; }
            set
            {
                _fontSizeOffset = value;
                // Sizes are stored in each segment's run properties when it is built, so a new
                // multiplier needs a rebuild.
                Build();
            }
        }

        /// <summary>
        /// The whole text, one character per line break.
        /// </summary>
        public string Text
        {
            get { return _text; }
        }

        public override TextRun GetTextRun(int textSourceCharacterIndex)
        {
            // Linear search. Example: segments "Hi" at 0, "\n" at 2 and "there" at 3: index 4
            // returns "there" from offset 1 with length 4, index 2 an end of line, and index 8 an
            // end of paragraph.
            foreach (Segment segment in _segments)
            {
                if (textSourceCharacterIndex >= segment.Start && textSourceCharacterIndex < segment.Start + segment.Text.Length)
                {
                    if (segment.IsLineBreak)
                        return new TextEndOfLine(1);
                    int offset = textSourceCharacterIndex - segment.Start;
                    return new TextCharacters(segment.Text, offset, segment.Text.Length - offset, segment.Properties);
                }
            }
            return new TextEndOfParagraph(1);
        }

        public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit)
        {
            // The limit is clamped to the text length, and the span always starts at the beginning
            // of the whole text.
            CharacterBufferRange range = new CharacterBufferRange(_text, 0, System.Math.Min(textSourceCharacterIndexLimit, _text.Length));
            return new TextSpan<CultureSpecificCharacterBufferRange>(range.Length, new CultureSpecificCharacterBufferRange(System.Globalization.CultureInfo.CurrentUICulture, range));
        }

        public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex)
        {
            // Indices map one to one, since no text effects are used.
            return textSourceCharacterIndex;
        }

        private void Build()
        {
            _segments.Clear();
            StringBuilder text = new StringBuilder();
            if (_document != null)
            {
                bool first = true;
                // Blocks other than Paragraph are skipped along with everything inside them.
                foreach (Block block in _document.Blocks)
                {
                    Paragraph paragraph = block as Paragraph;
                    if (paragraph == null)
                        continue;
                    // A break goes between paragraphs only, none before the first; a skipped block
                    // adds none.
                    if (!first)
                        AddLineBreak(text);
                    first = false;
                    foreach (Inline inline in paragraph.Inlines)
                        AddInline(text, inline);
                }
            }
            _text = text.ToString();
        }

        private void AddInline(StringBuilder text, Inline inline)
        {
            if (inline is Run)
            {
                Run run = (Run)inline;
                // Empty runs are skipped, so no zero-length segment is stored.
                if (string.IsNullOrEmpty(run.Text))
                    return;
                _segments.Add(new Segment() { Start = text.Length, Text = run.Text, Properties = new CustomTextRunProperties(run, _fontSizeOffset) });
                text.Append(run.Text);
            }
            else if (inline is LineBreak)
            {
                AddLineBreak(text);
            }
            else if (inline is Span)
            {
                // Only the children are read; in a FlowDocument their property values include
                // those they inherit from the span. Inline types other than Run, LineBreak and
                // Span add nothing.
                foreach (Inline child in ((Span)inline).Inlines)
                    AddInline(text, child);
            }
        }

        private void AddLineBreak(StringBuilder text)
        {
            // A break takes exactly one character, so Text.Length counts it and the formatter
            // advances past it by one.
            _segments.Add(new Segment() { Start = text.Length, Text = "\n", IsLineBreak = true });
            text.Append('\n');
        }
    }

    /// <summary>
    /// Run properties taken from a FlowDocument run.
    /// </summary>
    public class CustomTextRunProperties : TextRunProperties
    {
        private readonly Typeface _typeface;
        private readonly double _fontSize;
        private readonly Brush _foreground;
        private readonly TextDecorationCollection _decorations;

        public CustomTextRunProperties(TextElement element, double fontSizeMultiplier)
        {
            _typeface = new Typeface(element.FontFamily, element.FontStyle, element.FontWeight, element.FontStretch);
            // The 0.1 floor keeps the em size positive: size 12 with multiplier 0 becomes 0.1.
            _fontSize = System.Math.Max(0.1, element.FontSize * fontSizeMultiplier);
            // A null foreground falls back to black.
            _foreground = element.Foreground ?? Brushes.Black;
            Inline inline = element as Inline;
            // Only Inline elements carry decorations; other elements get none.
            _decorations = inline != null ? inline.TextDecorations : null;
        }

        public override Typeface Typeface { get { return _typeface; } }
        public override double FontRenderingEmSize { get { return _fontSize; } }
        public override double FontHintingEmSize { get { return _fontSize; } }
        public override TextDecorationCollection TextDecorations { get { return _decorations; } }
        public override Brush ForegroundBrush { get { return _foreground; } }
        public override Brush BackgroundBrush { get { return null; } }
        /// <summary>
        /// The culture is always the current UI culture, not the element's own language.
        /// </summary>
        public override System.Globalization.CultureInfo CultureInfo { get { return System.Globalization.CultureInfo.CurrentUICulture; } }
        public override TextEffectCollection TextEffects { get { return null; } }
    }

    /// <summary>
    /// Paragraph properties with a given alignment and plain defaults for the rest.
    /// </summary>
    public class CustomTextParagraphProperties : TextParagraphProperties
    {
        private readonly TextAlignment _alignment;
        private readonly TextRunProperties _defaultRunProperties;

        public CustomTextParagraphProperties(TextAlignment alignment)
        {
            _alignment = alignment;
            // The defaults come from a new Run with multiplier 1, so they are a Run's default
            // formatting.
            _defaultRunProperties = new CustomTextRunProperties(new Run(), 1.0);
        }

        public override FlowDirection FlowDirection { get { return FlowDirection.LeftToRight; } }
        public override TextAlignment TextAlignment { get { return _alignment; } }
        public override double LineHeight { get { return 0; } }
        public override bool FirstLineInParagraph { get { return false; } }
        public override TextRunProperties DefaultTextRunProperties { get { return _defaultRunProperties; } }
        /// <summary>
        /// Wrap lets FormatLine break a line at the width it is given.
        /// </summary>
        public override TextWrapping TextWrapping { get { return TextWrapping.Wrap; } }
        public override TextMarkerProperties TextMarkerProperties { get { return null; } }
        public override double Indent { get { return 0; } }
    }
}
