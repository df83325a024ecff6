/*
 * Page helpers for an ASP.NET WebForms UI plus a few standalone conversions. The script helpers
 * queue JavaScript through ScriptManager.RegisterStartupScript so that it runs when the page or
 * partial update loads. The dialog-close and notification helpers share one registration key,
 * while ExecuteScript uses a fresh key on every call. Other methods check an e-mail pattern,
 * convert a DateTime to seconds since 1970, render a barcode to JPEG bytes and keep a button from
 * being clicked twice.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.IO;
using BarcodeLib;
using System.Text.RegularExpressions;

namespace DaltaNia.Utils
{
    public class Utils
    {
        public static void CloseDialog(UserControl control, CloseDialogResult result, String text)
        {
            // Any result other than Ok sends 0 to the hosting frame's close function; the text is
            // JavaScript-string-encoded so that quotes in it cannot end the single-quoted literal.
            if (result == CloseDialogResult.Ok)
                ScriptManager.RegisterStartupScript(control.Page, control.GetType(), "UpdatePanelNotify", String.Format("window.frameElement.commonModalDialogClose(1,'{0}');", System.Web.HttpUtility.JavaScriptStringEncode(text)), true);
            else
                ScriptManager.RegisterStartupScript(control.Page, control.GetType(), "UpdatePanelNotify", String.Format("window.frameElement.commonModalDialogClose(0,'{0}');", System.Web.HttpUtility.JavaScriptStringEncode(text)), true);
        }

        public static void ShowUpdatePanelNotify(Control control, String message)
        {
            ScriptManager.RegisterStartupScript(control.Page, control.GetType(), "UpdatePanelNotify", String.Format("SP.UI.Notify.addNotification('{0}', false);", System.Web.HttpUtility.JavaScriptStringEncode(message)), true);
        }

        public static void ExecuteScript(Control control, String script, Boolean addScriptTags)
        {
            ScriptManager.RegisterStartupScript(control.Page, control.GetType(), Guid.NewGuid().ToString() + "_Script", script, addScriptTags);
        }

        public static Boolean ValidateEMail(String eMail)
        {
            String strRegex = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
            return (Regex.IsMatch(eMail, strRegex)); 
        }

        public static Double GetTimeStamp(DateTime date)
        {
            // The DateTime Kind is ignored and fractions are kept; one day and 30 seconds after
            // the epoch gives 86430.
            return ((date - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }

        public static Byte[] CreateBarCode(String code, BarcodeLib.TYPE type)
        {
            Barcode bc = new Barcode();
            bc.Encode(type, code, Color.Black, Color.White, 300, 150);

            bc.IncludeLabel = true; 
            MemoryStream ms = new MemoryStream();
            bc.SaveImage(ms, SaveTypes.JPG);
            Byte[] result = ms.GetBuffer();
            ms.Close();
            return(result);
        }

        public static void PreventMultipleClick(System.Web.UI.WebControls.Button button)
        {
            // The button disables itself in the browser and then posts back through the generated
            // reference, because a disabled button would not submit itself.
            button.Attributes.Add("onclick", "this.disabled=true;" + button.Page.ClientScript.GetPostBackEventReference(button, string.Empty).ToString());
        }
    }
}
