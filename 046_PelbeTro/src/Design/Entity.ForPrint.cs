using System.Windows;

namespace PelbeTro.Design
{
    /// <summary>
    /// Entity members the print editor (045 PelbeTro.Print) uses: FillSource, the file name of the
    /// fill photo when it comes from a non-local file system, and AddChild, which puts an element
    /// (such as a progress control) among the entity's children.
    /// </summary>
    public static class EntityForPrint
    {
        public static readonly DependencyProperty FillSourceProperty =
            DependencyProperty.RegisterAttached("FillSource", typeof(string), typeof(EntityForPrint), new PropertyMetadata(null));

        extension(Entity entity)
        {
            public string FillSource
            {
                get { return (string)entity.GetValue(FillSourceProperty); }
                set { entity.SetValue(FillSourceProperty, value); }
            }

            public void AddChild(UIElement child)
            {
                entity.Children.Add(child);
            }
        }
    }
}
