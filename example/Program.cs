/*
 * Example host: composes the plug-ins found beside this program with MEF, picks the SMS plug-in
 * and hands it a phone number and a message, as the host program would.
 * Usage: mono Example.exe PHONE MESSAGE
 */
using InventoryPlusPlugIn;
using System;
using System.ComponentModel.Composition.Hosting;
using System.Dynamic;
using System.Linq;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            using (var container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory)))
            using (IVisualPlugin sms = container.GetExportedValues<IVisualPlugin>().First(p => p.Extention.Contains(PluginType.SMSPlugin)))
            {
                dynamic param = new ExpandoObject();
                param.phone = args[0];
                param.message = args[1];
                sms.Func(param);
            }
        }
    }
}
