/*
 * Flat record of one campaign email for a subscriber: user and campaign ids, sender, subject,
 * content, subscriber email, newsletter link and home phone, all as strings.
 */
namespace Elronia.Models.Json
{
    public class Email_Result
    {
        public string user_id { get; set; }
        public string campaign_id { get; set; }
        public string campaign_from { get; set; }
        public string campaign_subject { get; set; }
        public string campaignContent { get; set; }
        public string subscriber_email { get; set; }
        public string newsletterLinkUrl { get; set; }
        public string home_phone { get; set; }
    }
}
