// Stand-in for the interop of "Microsoft Windows Image Acquisition Library v2.0" (wiaaut.dll, a COM server of
// Windows that dotnet build cannot import): the two classes MainWindow.DoPicturePrint calls, forwarding by late
// binding to the COM objects WIA.Vector and WIA.CommonDialog that Windows registers.
using System;
using System.Reflection;

namespace WIA
{
    public class Vector
    {
        internal readonly object com = Activator.CreateInstance(Type.GetTypeFromProgID("WIA.Vector", true));

        public void Add(object item)
        {
            // Always passes index 0. The interop's Vector.Add takes an index argument, which this
            // stub does not let the caller set.
            com.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, com, new object[] { item, 0 });
        }
    }

    public class CommonDialog
    {
        readonly object com = Activator.CreateInstance(Type.GetTypeFromProgID("WIA.CommonDialog", true));

        public void ShowPhotoPrintingWizard(Vector files)
        {
            com.GetType().InvokeMember("ShowPhotoPrintingWizard", BindingFlags.InvokeMethod, null, com, new object[] { files.com });
        }
    }
}
