using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace AddressBook
{
    /// <summary>
    /// 可用来代表该应用程序的 App 类。
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Constructor does nothing beyond what the base Application already sets up.
        /// </summary>
        public App()
        {
        }
    }
}
