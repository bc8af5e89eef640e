/*
 * Defines ten shared routed UI commands for selection editing, all created once in the static
 * constructor. Each has a display text, a name matching its field and Commands as its owner type.
 * Four texts name selection options (add, remove, move, intersect), four name selection modes
 * (lasso, rect, ellipse, feather), and two name ratio and square options.
 */
using System.Windows.Input;

namespace PelbeTro.Controls.InnerSelectionCommands
{
    public  static class Commands
    {
        public static readonly RoutedUICommand AddCommand;
        public static readonly RoutedUICommand RemoveCommand;
        public static readonly RoutedUICommand IntersectCommand;
        public static readonly RoutedUICommand MoveCommand;
        public static readonly RoutedUICommand LassoCommand;
        public static readonly RoutedUICommand RectCommand;
        public static readonly RoutedUICommand EllipseCommand;
        public static readonly RoutedUICommand FeatherCommand;
        public static readonly RoutedUICommand RatioCommand;
        public static readonly RoutedUICommand SquareCommand;

        /// <summary>
        /// Routing matches commands by instance, so every element that binds or invokes one of
        /// these fields shares the single object created here.
        /// </summary>
        static Commands()
        {
            AddCommand = new RoutedUICommand("SelectionOption to Add", "AddCommand", typeof(Commands));
            RemoveCommand = new RoutedUICommand("SelectionOption to Romove", "RemoveCommand", typeof(Commands));
            MoveCommand = new RoutedUICommand("SelectionOption to Move", "MoveCommand", typeof(Commands));
            IntersectCommand  = new RoutedUICommand("SelectionOption to intersect", "IntersectCommand", typeof(Commands));

            LassoCommand = new RoutedUICommand("SelectionMode to Lasso", "LassoCommand", typeof(Commands));
            RectCommand = new RoutedUICommand("SelectionMode to Rect", "RectCommand", typeof(Commands));
            EllipseCommand = new RoutedUICommand("SelectionMode to Ellipse", "EllipseCommand", typeof(Commands));
            FeatherCommand = new RoutedUICommand("SelectionMode to Feather", "FeatherCommand", typeof(Commands));

            RatioCommand = new RoutedUICommand("Specify ratio", "RatioCommand", typeof(Commands));
            SquareCommand = new RoutedUICommand("CircleOrSquare option", "SquareCommand", typeof(Commands));
        }
    }
}
