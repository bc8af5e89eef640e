/*
 * Plugin entry point whose Execute ignores its argument and returns a new TemplateControl dialog
 * each time; CanExecute accepts any argument.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

using PelbeTro.Plugin;
using PelbeTro.Print.Plugin;

namespace Template
{
    [TemplatePlugin(Name = "templateControlName", Author = "Jane Doe", CategoryId = "main", Version = "1.3.0.0", ToolTip= "templateControlToolTip", Icon = "templateControlIcon", ZIndex = 1)]
    public class TemplateControlPlugin : ITemplatePlugin
    {
        #region ICommande
        public static bool CanExecute(object o)
        {
            return true;
        }

        public object Execute(object o)
        {
            return new Dialog.TemplateControl();
        }
        #endregion
    }
}
