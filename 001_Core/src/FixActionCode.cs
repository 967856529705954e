namespace Core
{
    public enum FixActionCode
    {
    }
}
