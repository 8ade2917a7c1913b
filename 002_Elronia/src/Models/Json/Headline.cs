/*
 * Holds a headline's room image URL together with its display name, headline, body and URL, each
 * in Default, SC and TC variants.
 */
namespace Elronia.Models.Json
{
    public class Headline
    {
        public string RoomImageUrl { get; set; }
        public string DisplayNameDefault { get; set; }
        public string DisplayNameSC { get; set; }
        public string DisplayNameTC { get; set; }
        public string HeadlineDefault { get; set; }
        public string HeadlineSC { get; set; }
        public string HeadlineTC { get; set; }
        public string BodyDefault { get; set; }
        public string BodySC { get; set; }
        public string BodyTC { get; set; }
        public string UrlDefault { get; set; }
        public string UrlSC { get; set; }
        public string UrlTC { get; set; }

        /// <summary>
        /// Each getter returns only the Default variant; these methods never read the SC and TC
        /// values.
        /// </summary>
        public string GetDisplayName()
		{
            return DisplayNameDefault;
        }

        public string GetHeadline()
        {
            return HeadlineDefault;
        }

        public string GetBody()
        {
            return BodyDefault;
        }

        public string GetUrl()
        {
            return UrlDefault;
        }
    }
}
