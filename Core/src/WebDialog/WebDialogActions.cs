/*
 * The actions that a web dialog can be opened for.
 */
namespace Core.WebDialog
{
    public enum WebDialogActions
    {
        FacebookShare
    }
}
