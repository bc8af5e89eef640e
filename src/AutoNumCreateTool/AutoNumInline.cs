/*
 * Renders an auto number as text in a flow document, using repeat index times Step plus Start,
 * rounded to Digit decimals. It sits either directly in a paragraph or, in edit mode, inside a
 * TextBlock wrapped by an InlineUIContainer. Each UpdateContent call rewrites the text and flags
 * DocElement for a repeat update.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Project;
using PelbeTro.Project.Design;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins
{
    public class AutoNumInline : Run, IMacro
    {
        public static int CountUpdate = 0;
        private bool _editMode;
        private InlineUIContainer _inlineUIContainer = new InlineUIContainer();

        /// <summary>
        /// Start, Step and Digit stay at zero here rather than taking the shared defaults.
        /// </summary>
        public AutoNumInline()
        {
            this.UpdateContent();
        }

        public AutoNumInline(TextPointer insertionPosition) : base("", insertionPosition)
        {
            this.Start = AutoNumControl.Start;
            this.Step = AutoNumControl.Step;
            this.Digit = AutoNumControl.Digit;
            this.UpdateContent();
        }

        public InlineUIContainer Content
        {
            get
            {
                return this._inlineUIContainer;
            }
        }

        public bool EditMode
        {
            get
            {
                return this._editMode;
            }
            set
            {
                if (value != this._editMode)
                {
                    this._editMode = value;
                    if (this._editMode)
                    {
                        Paragraph parent = this.Parent as Paragraph;
                        if (parent != null)
                        {
                            // The container is inserted before the Run is removed, because the Run
                            // is the anchor for InsertAfter. Only after removal can the parentless
                            // Run become the TextBlock's content.
                            parent.Inlines.InsertAfter(this, this._inlineUIContainer);
                            parent.Inlines.Remove(this);
                            this._inlineUIContainer.Child = new TextBlock(this);
                        }
                    }
                    else if (this._inlineUIContainer != null)
                    {
                        Paragraph paragraph2 = this._inlineUIContainer.Parent as Paragraph;
                        if (paragraph2 != null)
                        {
                            ((TextBlock)this._inlineUIContainer.Child).Inlines.Clear();
                            this._inlineUIContainer.Child = null;
                            // The Run was detached by emptying the TextBlock above, so it can
                            // return to the paragraph in the container's place.
                            paragraph2.Inlines.InsertAfter(this._inlineUIContainer, this);
                            paragraph2.Inlines.Remove(this._inlineUIContainer);
                        }
                    }
                    this.UpdateContent();
                }
            }
        }

        public double Start { get; set; }

        public double Step { get; set; }

        public int Digit { get; set; }

        public void UpdateContent()
        {
            string format = "";
            // Digit 2 builds the format "0.00", while Digit 0 leaves the format empty for default
            // formatting.
            if (Digit > 0)
            {
                format += "0.";
                for (int i = 0; i < Digit; i++)
                {
                    format += "0";
                }
            }
            // Example: repeat index 2, Step 1.5, Start 1 and Digit 2 give Round(4.0, 2), which
            // displays as "4.00". Math.Round accepts only 0 to 15 digits.
            this.Text = System.Math.Round(DocElement.RepeatIndex * Step + Start, Digit).ToString(format);
            DocElement.NeedRepeatUpdate = true;
        }
    }
}
