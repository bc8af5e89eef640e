namespace System.Windows.Input
{
    /// <summary>
    /// Every registration is class-wide: it applies to all instances of controlType, present and
    /// future, and nothing here removes it.
    /// </summary>
    public static class CommandHelpers
    {
        /// <summary>
        /// All kind of RegisterCommandHandler if one exist which fit your needs you can delete the others before compiling.
        /// This save memory if you need only a few RegisterCommandHandler...
        /// </summary>
        /// <param name="controlType">Just pass the type of your control. I use this because there are some issue in VS with intellisens sense if this extension is
        /// created for ("this UIElement")</param>
        public static void RegisterCommandHandler(Type controlType, RoutedCommand command, ExecutedRoutedEventHandler executedRoutedEventHandler, InputGesture inputGesture)
        {
            // Call the workaround method
            PrivateRegisterCommandHandler(controlType, command, executedRoutedEventHandler, null, inputGesture);
        }

        public static void RegisterCommandHandler(Type controlType, RoutedCommand command, ExecutedRoutedEventHandler executedRoutedEventHandler, InputGesture inputGesture, InputGesture inputGesture2)
        {
            // Call the workaround method
            PrivateRegisterCommandHandler(controlType, command, executedRoutedEventHandler, null, inputGesture, inputGesture2);
        }


        /// <summary>
        /// KeyGesture without modifiers accepts only keys such as function keys; a plain letter key
        /// makes its constructor throw.
        /// </summary>
        public static void RegisterCommandHandler(Type controlType, RoutedCommand command, ExecutedRoutedEventHandler executedRoutedEventHandler, Key key)
        {
            // Call the workaround method
            PrivateRegisterCommandHandler(controlType, command, executedRoutedEventHandler, null, new KeyGesture(key));
        }

        /// <summary>
        /// The trailing null binds to the params array itself, so inputGestures is null and only
        /// the command binding is registered. The null check below depends on this.
        /// </summary>
        public static void RegisterCommandHandler(Type controlType, RoutedCommand command, ExecutedRoutedEventHandler executedRoutedEventHandler)
        {
            // Call the workaround method
            PrivateRegisterCommandHandler(controlType, command, executedRoutedEventHandler, null, null);
        }

        public static void RegisterCommandHandler(Type controlType, RoutedCommand command, ExecutedRoutedEventHandler executedRoutedEventHandler, CanExecuteRoutedEventHandler canExecuteRoutedEventHandler)
        {
            // Call the workaround method
            PrivateRegisterCommandHandler(controlType, command, executedRoutedEventHandler, canExecuteRoutedEventHandler, null);
        }

        /// <summary>
        /// This is a simple method to register a command handler quickly for given Control type and InputGesture
        /// 
        /// All other methods are only overloads for a easy and short version of the method. All necessarry stuff happen here
        /// </summary>
        private static void PrivateRegisterCommandHandler(Type controlType, RoutedCommand command, ExecutedRoutedEventHandler executedRoutedEventHandler, CanExecuteRoutedEventHandler canExecuteRoutedEventHandler, params InputGesture[] inputGestures)
        {
            // Register a handler for this CommandBinding
            CommandManager.RegisterClassCommandBinding(controlType, new CommandBinding(command, executedRoutedEventHandler, canExecuteRoutedEventHandler));

            // Check if a InputGestures was passed and use this to create the binding
            if (inputGestures != null)
            {
                // Each gesture gets its own input binding to the same command, so the two-gesture
                // overload gives two shortcuts. A null element inside the array is not skipped.
                for (int i = 0; i < inputGestures.Length; i++)
                {
                    // This binding will execute the command registered above
                    CommandManager.RegisterClassInputBinding(controlType, new InputBinding(command, inputGestures[i]));
                }
            }
        }
    }
    
}
