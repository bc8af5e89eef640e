/*
 * A ClickableBaseControl with nothing added, used as a plain toggle button.
 */
using System.Windows;

namespace PelbeTro.Controls
{
    public class EasyToggleButton : ClickableBaseControl
    {
        #region [Ctors]
        public EasyToggleButton()
            : base()
        {
        } 
        #endregion
    }
}
