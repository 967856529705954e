/*
 * The settings for a Spotify playlist: its name, its description, and whether it is collaborative
 * and public.
 */
namespace APICommon.ThirdPartyAPI.Spotify
{
    public class PlaylistModel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsCollaborative { get; set; }

        public bool IsPublic { get; set; }
    }
}
