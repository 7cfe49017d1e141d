/*
 * Declares plugin placement slots and the plugin contract: identity, icon bytes, connection,
 * permission, filled slots, views, actions and events sent back with PluginEventArgs; implementers
 * also notify property changes and are disposable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace InventoryPlusPlugIn
{
    public enum PluginType
    {
        ReportPluginDropDown, InventoryReportBig, InventoryReportSmall, AccountingReportBig, AccountingReportSmall, SMSPlugin, PoleDisplayPlugin, Retailer, SalesExportForPurchaseImport, SalesExport, MainOthers, RestaurantBooking, AmazonSMS
    }

    public interface IVisualPlugin : INotifyPropertyChanged, IDisposable
    {
        string Name { get; }
        string Connection { get; set; }
        byte[] image { get; }
        List<PluginType> Extention { get; }
        void Proc();
        void Func(dynamic paramIn);
        dynamic GetView();
        /// <summary>
        /// Overload taking dynamic input, so member binding is resolved at runtime.
        /// </summary>
        dynamic GetView(dynamic paramIn);
        dynamic param { get; set; }
        int Permission { get; }
        event EventHandler<PluginEventArgs> RaisePluginEvent;
    }
}
