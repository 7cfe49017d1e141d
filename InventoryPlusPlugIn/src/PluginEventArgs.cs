/*
 * Event data pairing a PluginType with an untyped, dynamically bound payload.
 */
using System;


namespace InventoryPlusPlugIn
{
   public class PluginEventArgs : EventArgs
    {
        public PluginType  pluginType { get; set; }
        public dynamic param { get; set; }
    }
}
