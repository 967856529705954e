/*
 * The kind of message shown to the user: an error or an exclamation.
 */
namespace Core
{
    public enum MessageType
    {
        Error,
        Exclamation
    }
}
