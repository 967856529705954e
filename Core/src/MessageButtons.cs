/*
 * The buttons that a shown message offers; Ok is the only one.
 */
namespace Core
{
    public enum MessageButtons
    {
        Ok
    }
}
