/*
 * Names the two outcomes a dialog can close with; Ok is the zero default.
 */
namespace DaltaNia.Utils
{
    public enum CloseDialogResult
    {
        Ok, 
        Cancel
    }
}
