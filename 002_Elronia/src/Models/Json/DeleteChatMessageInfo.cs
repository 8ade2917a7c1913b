/*
 * Groups nine settable strings into one data shape: phone, apikey, domain, recipientjid, password,
 * chatmessageid, chatmessagetype, chatfileurl and messagebody.
 */
namespace Elronia.Models.Json
{
    public class DeleteChatMessageInfo
    {
        public string phone { get; set; }

        public string apikey { get; set; }

        public string domain { get; set; }

        public string recipientjid { get; set; }

        public string password { get; set; }

        public string chatmessageid { get; set; }

        public string chatmessagetype { get; set; }

        public string chatfileurl { get; set; }

        public string messagebody { get; set; }
    }
}
