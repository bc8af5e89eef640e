/*
 * Creator contract that makes an entity at default or given size, and builds or opens a WPF
 * control bound to an entity.
 */
using System;
using System.Windows;


namespace PelbeTro.Plugin.Interfaces
{
    public interface IEntityCreatorPlugin : IPlugin
    {
        String Name { get; set; }

        Object CreateEntity();
        Object CreateEntity(double width, double height);

        FrameworkElement CreateGUIControl(Object toBindEntity);
       Boolean OpenControl(Object toBindEntity);
    }
}
