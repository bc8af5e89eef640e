/*
 * Shows formatted text inside a rectangle entity. A read-only RichTextBox sized to the entity,
 * with an optional text effect on top, displays it. Save writes the box's FlowDocument as XAML
 * into an "Entity.RichText" child element. Load first checks that markup with IsTextMarkup, then
 * parses it with XamlReader. UpdateContent finds macro inlines through reflection and refreshes
 * them. The effect is updated after each load, content refresh and assignment, so it follows the
 * current text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using PelbeTro.Design;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// A box of formatted text. The text lives in a rich text box filling the entity; it is edited
    /// by the rich text edit tool, not in place. A text effect, when set, is drawn over the box.
    /// </summary>
    public class RichText : Rectangle
    {
        /// <summary>
        /// Created in the constructor and never replaced, so every other member can use it without
        /// a null check.
        /// </summary>
        private RichTextBox _richTextBox;
        private ITextEffect _textEffect;

        /// <summary>
        /// Text a new box starts with.
        /// </summary>
        public static string DefaultText { get; set; }

        /// <summary>
        /// Read when each box is constructed, so reassigning DefaultText affects only boxes created
        /// afterwards.
        /// </summary>
        static RichText()
        {
            DefaultText = StringTableHelper.GetString(typeof(RichText), "defaultText");
        }

        public RichText()
        {
            // Keeps the current undo manager's enabled state so it can be put back unchanged
            // below. The defaults set here are made while it is disabled, which keeps them out of
            // the undo history.
            bool flag = true;
            if (UndoManager.Current != null)
            {
                flag = UndoManager.Current.IsEnabled;
                UndoManager.Current.IsEnabled = false;
            }

            UserName = StringTableHelper.GetString(typeof(RichText), "text");
            Background = null;
            StrokeThickness = 0;
            DefaultSize = new Size(200, 50);
            EditOnCreate = true;

            _richTextBox = new RichTextBox();
            _richTextBox.Background = Brushes.Transparent;
            _richTextBox.BorderThickness = new Thickness(0);
            // The box only displays text; without focus or hit testing, pointer and keyboard input
            // reach the entity instead.
            _richTextBox.IsReadOnly = true;
            _richTextBox.Focusable = false;
            _richTextBox.IsHitTestVisible = false;
            // A null DefaultText gives an empty run rather than a null Text.
            _richTextBox.Document = new FlowDocument(new Paragraph(new Run(DefaultText ?? "")));
            // One-way bindings make the box follow the entity's size and never push a size back to
            // it.
            BindingHelper.SetBinding("Width", this, _richTextBox, WidthProperty, BindingMode.OneWay);
            BindingHelper.SetBinding("Height", this, _richTextBox, HeightProperty, BindingMode.OneWay);
            // Becoming a visual child only works with the VisualChildrenCount and GetVisualChild
            // overrides, which list the box after the base children.
            AddVisualChild(_richTextBox);
            AddLogicalChild(_richTextBox);

            if (UndoManager.Current != null)
            {
                UndoManager.Current.IsEnabled = flag;
            }
        }

        /// <summary>
        /// The box holding the text.
        /// </summary>
        public RichTextBox RichTextBox
        {
            get { return _richTextBox; }
        }

        /// <summary>
        /// Effect drawn from the text, or null.
        /// </summary>
        public ITextEffect TextEffect
        {
            get { return _textEffect; }
            set
            {
                // The old effect is detached as a visual before the field changes; otherwise it
                // would stay in the visual tree.
                if (_textEffect is Visual)
                {
                    RemoveVisualChild((Visual)_textEffect);
                }
                _textEffect = value;
                if (_textEffect != null)
                {
                    // SetRichText comes before Update, so the effect is bound to this entity when
                    // it first builds itself.
                    _textEffect.SetRichText(this);
                    if (_textEffect is Visual)
                    {
                        AddVisualChild((Visual)_textEffect);
                    }
                    _textEffect.Update();
                }
                // Remeasuring is needed so that a newly added effect element gets measured and
                // arranged.
                InvalidateMeasure();
            }
        }

        protected override int VisualChildrenCount
        {
            // Example: with 2 base children and an effect that is a Visual, the count is 4;
            // without such an effect it is 3.
            get { return base.VisualChildrenCount + 1 + (_textEffect is Visual ? 1 : 0); }
        }

        protected override Visual GetVisualChild(int index)
        {
            int count = base.VisualChildrenCount;
            if (index < count)
            {
                return base.GetVisualChild(index);
            }
            // In the example above, index 2 is the text box and index 3 is the effect, so the
            // effect is drawn over the text.
            return index == count ? (Visual)_richTextBox : (Visual)_textEffect;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            // The text box and effect are sized from the entity's Width and Height, not from the
            // constraint; only the base result is reported.
            _richTextBox.Measure(new Size(Width, Height));
            if (_textEffect is UIElement)
            {
                ((UIElement)_textEffect).Measure(new Size(Width, Height));
            }
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);
            // The box is placed at the entity's own origin and fills it.
            _richTextBox.Arrange(new Rect(0, 0, Width, Height));
            if (_textEffect is UIElement)
            {
                ((UIElement)_textEffect).Arrange(new Rect(0, 0, Width, Height));
            }
            return size;
        }

        /// <summary>
        /// The text document is written as XAML after the shape's data.
        /// </summary>
        public override void Save(Package package, XmlElement element)
        {
            base.Save(package, element);

            // Load looks for this element name.
            XmlElement xmlText = element.OwnerDocument.CreateElement("Entity.RichText");
            // The XAML string becomes child nodes of the element, not escaped text.
            xmlText.InnerXml = XamlWriter.Save(_richTextBox.Document);
            element.AppendChild(xmlText);
        }

        public override void Load(Package package, XmlElement element)
        {
            base.Load(package, element);

            // Each matching child is read; if several pass, the last one's document is kept.
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.Name == "Entity.RichText")
                {
                    // Both the check and the parse use these settings, with DTDs refused and no
                    // external resolution.
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    // Markup that fails the check is skipped, so the box keeps its current
                    // document.
                    if (!IsTextMarkup(node.InnerXml, settings))
                    {
                        continue;
                    }
                    using (XmlReader reader = XmlReader.Create(new StringReader(node.InnerXml), settings))
                    {
                        // A valid root of another allowed type, such as a brush, gives null and is
                        // ignored.
                        FlowDocument document = XamlReader.Load(reader) as FlowDocument;
                        if (document != null)
                        {
                            _richTextBox.Document = document;
                        }
                    }
                }
            }
            if (_textEffect != null)
            {
                _textEffect.Update();
            }
        }
        /// <summary>
        /// The macro inlines of the text (fields of plug-ins, such as an automatic number or an
        /// address) rebuild their content, e.g. for the copy being printed. IMacro is declared by
        /// the rich text edit tool plug-in, so it is found by name, as PluginStore finds plug-ins.
        /// </summary>
        public override void UpdateContent()
        {
            base.UpdateContent();

            // The macro interface lives in a plug-in, so members are looked up by name at run
            // time.
            List<DependencyObject> macros = new List<DependencyObject>();
            FindMacros(_richTextBox.Document, macros);
            foreach (DependencyObject macro in macros)
            {
                // This is called with no arguments; any return value is discarded.
                macro.GetType().GetInterface("PelbeTro.Plugins.IMacro").GetMethod("UpdateContent").Invoke(macro, null);
            }
            if (_textEffect != null)
            {
                _textEffect.Update();
            }
        }

        /// <summary>
        /// Collected first, as a macro changing its text changes the document being walked.
        /// </summary>
        private static void FindMacros(DependencyObject element, List<DependencyObject> macros)
        {
            // The walk is depth-first over the logical tree, so a macro is listed before any
            // macros nested inside it.
            if (element.GetType().GetInterface("PelbeTro.Plugins.IMacro") != null)
            {
                macros.Add(element);
            }
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is DependencyObject)
                {
                    FindMacros((DependencyObject)child, macros);
                }
            }
        }

        /// <summary>
        /// Only text markup is read back: elements of text, brushes and transforms, and inlines of
        /// plug-ins (types of their own deriving from TextElement); no markup extensions.
        /// </summary>
        private static bool IsTextMarkup(string xaml, XmlReaderSettings settings)
        {
            const string presentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            XmlDocument markup = new XmlDocument();
            markup.XmlResolver = null;
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xaml), settings))
                {
                    // Markup that is not well-formed XML is rejected rather than thrown.
                    markup.Load(reader);
                }
            }
            catch (XmlException)
            {
                return false;
            }
            // This matches every element, the root included, in document order.
            foreach (XmlElement node in markup.GetElementsByTagName("*"))
            {
                string typeName = node.LocalName;
                // Property-element syntax is checked by its owner type; for example,
                // "Paragraph.Inlines" resolves "Paragraph".
                int dot = typeName.IndexOf('.');
                if (dot >= 0)
                {
                    typeName = typeName.Substring(0, dot);
                }
                Type type = null;
                if (node.NamespaceURI == presentationNamespace)
                {
                    // Presentation names are looked up in System.Windows.Documents, then
                    // System.Windows.Media, then System.Windows, and the first hit is used.
                    type = typeof(TextElement).Assembly.GetType("System.Windows.Documents." + typeName, false)
                        ?? typeof(Brush).Assembly.GetType("System.Windows.Media." + typeName, false)
                        ?? typeof(Brush).Assembly.GetType("System.Windows." + typeName, false);
                }
                else if (node.NamespaceURI.StartsWith("clr-namespace:"))
                {
                    // For "clr-namespace:A.B;assembly=C" this keeps "A.B". The assembly part is
                    // ignored, and the first loaded assembly with a type of that name wins.
                    string ns = node.NamespaceURI.Substring("clr-namespace:".Length).Split(';')[0];
                    foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(ns + "." + typeName, false);
                        if (type != null)
                        {
                            break;
                        }
                    }
                    // Types from clr namespaces are only accepted if they derive from TextElement,
                    // even if they are brushes or transforms.
                    if (type != null && !typeof(TextElement).IsAssignableFrom(type))
                    {
                        return false;
                    }
                }
                // An element from any other namespace leaves type null, so it is rejected here
                // along with types outside the allowed list.
                if (type == null || !(typeof(TextElement).IsAssignableFrom(type) || typeof(FlowDocument).IsAssignableFrom(type)
                    || typeof(Brush).IsAssignableFrom(type) || typeof(Transform).IsAssignableFrom(type)
                    || typeof(GradientStop).IsAssignableFrom(type) || type == typeof(GradientStopCollection)
                    || type == typeof(TextDecoration) || type == typeof(TextDecorationCollection)
                    || type == typeof(System.Windows.Media.TextEffect) || type == typeof(TextEffectCollection)
                    || typeof(TableColumn).IsAssignableFrom(type)))
                {
                    return false;
                }
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    // A value starting with "{" after leading spaces is a markup extension and
                    // rejects the markup; for example, "{Binding X}" fails. The "{}" escape marks
                    // literal text, so "{}{x}" passes.
                    string value = attribute.Value.TrimStart();
                    if (value.StartsWith("{") && !value.StartsWith("{}"))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
