namespace PelbeTro.Controls
{
    /// <summary>
    /// Handler of the CollectionChanged routed event of the drag controls.
    /// </summary>
    public delegate void RoutedCollectionChangedEventHandler<T>(object sender, RoutedCollectionChangedEventArgs<T> e);

    /// <summary>
    /// Handler of the DragListBox CollectionChanged routed event.
    /// </summary>
    public delegate void DragListBoxCollectionChangedEventHandler(object sender, DragListBoxCollectionChangedEventArgs e);

    /// <summary>
    /// Handler of the CanDrop routed events.
    /// </summary>
    public delegate void CanDropRoutedEventHandler(object sender, CanDropRoutedEventArgs e);
}
