namespace Core
{
    /// <summary>
    /// The releases (albums) found on a page, as JSON values or HTML nodes.
    /// </summary>
    public interface IAlbumCollection
    {
        bool HasAlbums { get; }

        int Count { get; }

        object this[int index] { get; }
    }
}
