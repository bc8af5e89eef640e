/*
 * Plugin contract raising events when a device is inserted, removed or not registered.
 */
using System;

namespace PelbeTro.Plugin
{
    public interface IMonitoringPlugin : IPlugin
    {
        event EventHandler DeviceInserted;
        event EventHandler DeviceRemoved;
        event EventHandler DeviceNotRegistered;
    }
}
