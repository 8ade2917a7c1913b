/*
 * Holds the fields of one message: an API key, a password, sender and recipient jids, an id, a
 * subject, a body, a type, a time and a SendPush flag. All are settable strings except the bool.
 */
namespace Elronia.Models.ShareAPI
{
    public class ShareMessageBody
    {
        public string APIKey { get; set; }

        public string Password { get; set; }

        public string FromJid { get; set; }

        public string ToJid { get; set; }

        public string MessageID { get; set; }

        public string MessageSubject { get; set; }

        public string MessageBody { get; set; }

        public string MessageType { get; set; }

        public string MessageTime { get; set; }

        public bool SendPush { get; set; }

        /// <summary>
        /// Writes one labelled line per field, with the jids shown as FromJidBare and ToJidBare.
        /// APIKey and Password are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return $"FromJidBare: {this.FromJid}\nToJidBare: {this.ToJid}\nMessageID: {this.MessageID}\nMessageSubject: {this.MessageSubject}\nMessageBody: {this.MessageBody}\nMessageType: {this.MessageType}\nMessageTime: {this.MessageTime}\nSendPush: {this.SendPush}";
        }
    }
}
