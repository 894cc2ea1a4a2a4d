/*
 * An attribute holding a display name, empty by default, and a ShowOnNull flag, true by default.
 */
using System;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class ItemInformationDialogVisibleField : Attribute
    {
        public string DisplayName { get; set; }

        public bool ShowOnNull { get; set; }

        public ItemInformationDialogVisibleField()
        {
            DisplayName = "";
            ShowOnNull = true;
        }
    }
}
