namespace Core.WebDialog
{
    /// <summary>
    /// A page that the user interface is asked to open in a dialog.
    /// </summary>
    public class WebDialogSpec
    {
        public string URL { get; set; }

        public WebDialogActions Action { get; set; }

        public string Title { get; set; }
    }
}
