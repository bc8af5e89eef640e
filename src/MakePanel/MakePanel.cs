/*
 * Turns each selected path outline into a comic panel entity. CanExecute enables the command only
 * when every selected item is a path. Activate relies on that and copies each path's geometry,
 * size and transform into a new panel placed in the path's container. It then registers the new
 * panels as one undo step and selects them.
 */
using System;
using PelbeTro.Plugin;
using PelbeTro.Design;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;

using PelbeTro.Project;
namespace PelbeTro.Plugin.Plugins
{
    [EditPlugin(
       Name = "name_makePanel",
       Category = "Positioning",
       ToolTip = "tooltip_makePanel",
       Author = "Sample Author",
       Icon = "icon_makePanel",
       Version = "1.0.0.0",
       ZIndex =0)
    ]
    public class MakePanel : DependencyObject, IDataEditPlugin
    {
        /// <summary>
        /// Returns false for an empty selection, so Activate always has at least one path to
        /// convert.
        /// </summary>
        public static bool CanExecute()
        {
            if (Scene.Current == null || Scene.Current.SelectedItems.Count < 1)
                return false;
            // One non-path item disables the command: two paths plus one other entity gives false.
            foreach (Entity en in Scene.Current.SelectedItems)
                if (!(en is PelbeTro.Project.Design.Entities.Path))
                    return false;
            return true;
        }
        
        public void Activate(DependencyObject d)
        {
            // The selection is snapshotted into an array first, so the loop walks a fixed list
            // while panels are added to the scene.
            var selecteds = Scene.Current.SelectedItems.ToArray();
            List<Entity> news = new List<Entity>();
            foreach (Entity o in selecteds )
            {
                var p = (PelbeTro.Project.Design.Entities.Path)o;
                var panel = new PelbeTro.Comic.PanelEntity();
                // AddGeometry copies the path's figures into a fresh PathGeometry, so the panel
                // does not share the path's geometry object.
                var pg = new PathGeometry();
                pg.AddGeometry(p.PathGeometry);
                panel.PathGeometry = pg;
                panel.Width = p.Width;
                panel.Height = p.Height;
                panel.Position = p.Position;
                panel.Rotation = p.Rotation;
                panel.ScaleX = p.ScaleX;
                panel.ScaleY = p.ScaleY;
                if(p.Parent is Comic.PanelEntity)
                {
                    // Inside a parent panel the new panel goes to the grandparent container, and
                    // the outline's position is carried from the parent's frame into that one.
                    panel.Position = ((Visual)p.Parent).TransformToVisual((Visual)((ContainerEntity)p.Parent).Parent).Transform(p.Position);
                    ((p.Parent as ContainerEntity).Parent as ContainerEntity).Children.Add(panel);
                }
                else
                    (p.Parent as ContainerEntity).Children.Add(panel);
                news.Add(panel);
            }

            
            // One undo step covers every panel created in this call.
            Scene.Current.UndoManager.Register(new PelbeTro.Project.Design.UndoActions.AddAction(news.ToArray(), true, PelbeTro.Utilities.Helpers.StringTableHelper.GetString(typeof(PelbeTro.Project.Design.UndoActions.AddAction), "add")));
            SelectionAdorner.Current.Select(news.ToArray());
        
        }

    }
}
