namespace Put.Io.Client.Android.Code.Classes.UI.Controls
{
    /// <summary>
    /// The int a drawer view carries in its Tag, so CustomActionBarDrawerToggle can tell the
    /// slide menu from other drawers.
    /// </summary>
    enum MenuDrawerTag
    {
        SlideMenu
    }
}
