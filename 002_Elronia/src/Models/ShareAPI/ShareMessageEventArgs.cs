/*
 * Event data holding an endpoint array, message text, a ChatFileType and a User. User is fully
 * qualified to pick the NSUserDefaults type over Elronia.Models.User.
 */
using System;
using Elronia.Models.Json.NSUserDefaults;

namespace Elronia.Models.ShareAPI
{
	public class ShareMessageEventArgs : System.EventArgs
	{
		public ShareMessageEventArgs()
		{
		}

		public ShareableEndpoint[] ShareableEndPoints { get; set; }

		public Elronia.Models.Json.NSUserDefaults.User User { get; set; }

		public string MessageContent { get; set; }

		public ChatFileType FileType { get; set; }
	}
}
