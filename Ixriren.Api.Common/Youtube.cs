/*
 * Extracts a video id from a youtube.com or youtu.be link and builds a thumbnail URL from that id;
 * input that does not match yields an empty id and a null cover.
 */
namespace Ixriren.Api.Common
{
    public static class Youtube
    {
        public static string GetYoutubeCover(string video)
        {
            var youtubeId = GetYoutubeId(video);
            if (!string.IsNullOrEmpty(youtubeId))            
                return "http://img.youtube.com/vi/" + youtubeId + "/hqdefault.jpg";
            return null;
        }

        public static string GetYoutubeId(string video)
        {
            // After the host, the pattern accepts either any text ending in v/ or v= (as in
            // watch?v=) or an optional path ending in /, and then captures the id.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"youtu(?:\.be|be\.com)/(?:(.*)v(/|=)|(.*/)?)([a-zA-Z0-9-_]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Match m = regex.Match(video);

            var youtubeId = string.Empty;
            if (m.Success)
                youtubeId = m.Groups[m.Groups.Count - 1].Value;
            return youtubeId;
        }
    }
}
