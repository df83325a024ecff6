// Stand-in for Microsoft.Office.Interop.Excel, the COM interface of Microsoft Excel (a host program,
// not here): the members the client calls to print a saved workbook. Open takes the file, PrintOut
// hands it to the system's "print" action of its file type once for each copy; the other
// arguments are taken and not used, as the client passes Excel's defaults.
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public bool Visible { get; set; }

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get; private set; }

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null,
            object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            if (!File.Exists(Filename)) throw new FileNotFoundException("Файл не найден", Filename);
            return new Workbook(Filename);
        }
    }

    public class Workbook
    {
        private readonly string path;

        internal Workbook(string path)
        {
            this.path = path;
        }

        public void PrintOut(object From = null, object To = null, object Copies = null, object Preview = null, object ActivePrinter = null,
            object PrintToFile = null, object Collate = null, object PrToFileName = null)
        {
            int copies = Copies is int ? (int)Copies : 1;
            for (int i = 0; i < copies; i++)
            {
                using (Process p = Process.Start(new ProcessStartInfo(path) { Verb = "print", UseShellExecute = true }))
                {
                }
            }
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
        }
    }
}
