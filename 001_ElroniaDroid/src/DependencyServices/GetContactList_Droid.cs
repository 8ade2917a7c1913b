/*
 * Builds the user's contact list from the Android contacts provider for shared code. Phone rows
 * are read first. Each number kept is reduced to digits, given a country code when it had no
 * leading plus, and turned into a bare JID on the app's domain. Email rows are then matched back
 * to those entries by Android contact id, so the phone pass must run first. Failures are logged,
 * and whatever was collected so far is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Provider;
using Plugin.CurrentActivity;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.GetContactList_Droid))]
namespace Elronia.Droid.DependencyServices {
	public class GetContactList_Droid : IGetContactList {
		/// <summary>
		/// Nothing here is awaited, so the work runs synchronously on the caller's thread and the
		/// returned Task is already complete.
		/// </summary>
		public async Task<List<ElroniaContact>> GetContacts() {
			var contactList = ReadContactInformation();

			AddEmailAddressToContacts(contactList);

			return contactList;
		}

		private List<ElroniaContact> ReadContactInformation() {
			var contactList = new List<ElroniaContact>();

			try {
				Android.Net.Uri uri = ContactsContract.CommonDataKinds.Phone.ContentUri;
				var projection = new string[] { ContactsContract.Contacts.InterfaceConsts.Id, ContactsContract.Contacts.InterfaceConsts.DisplayName, ContactsContract.CommonDataKinds.Phone.Number, ContactsContract.CommonDataKinds.Phone.Number, ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId };
				// The phone content URI returns one row per phone number, so a contact with two
				// numbers yields two candidate entries.
				var cursor = CrossCurrentActivity.Current.Activity.ApplicationContext.ContentResolver.Query(uri, projection, null, null, null);
				while (cursor.MoveToNext()) {
					// The length check below uses this raw string, so separators count: "12 34 5"
					// has 7 characters and is kept even though it holds only 5 digits.
					string mobileNumber = cursor.GetString(cursor.GetColumnIndex(projection[2]));

					// if mobile number is fewer than 7 characters we'll ignore...
					if (!string.IsNullOrWhiteSpace(mobileNumber) && mobileNumber.Length >= 7) {
						string androidContactId = cursor.GetString(cursor.GetColumnIndex(projection[4]));
						string contactId = cursor.GetString(cursor.GetColumnIndex(projection[0]));
						string name = cursor.GetString(cursor.GetColumnIndex(projection[1]));
						string alias = cursor.GetString(cursor.GetColumnIndex(projection[1]));

						// The plus sign is tested on the first raw character, before any
						// stripping.
						bool isPlusPrefix = mobileNumber.ToCharArray()[0] == '+';

						// Removes every non-digit: "+852 1234-5678" becomes "85212345678", and
						// "(555) 123-4567" becomes "5551234567".
						string mobileNumberFiltered = new string(mobileNumber.Where(c => Char.IsDigit(c)).ToArray());

						// if plus prefix present, use phone number as is, otherwise try and add country code (based on registration)...
						if (!isPlusPrefix) {
							mobileNumberFiltered = Elronia.Utils.TryToAddCountryCode(mobileNumberFiltered);
						}

						if (string.IsNullOrEmpty(name)) {
							// With no display name, falls back to the raw number column, then to
							// the filtered number.
							name = cursor.GetString(cursor.GetColumnIndex(projection[3]));
							if (string.IsNullOrEmpty(name)) {
								name = mobileNumberFiltered;
							}
						}

						var elroniaContact = new ElroniaContact {
							AndroidContactId = androidContactId,
							ContactId = contactId,
							DisplayName = name,
							Alias = alias,
							MobileNumber = mobileNumberFiltered,
							BareJid = $@"{mobileNumberFiltered}@{Strings.Instance.ElroniaDomainName}"
						};

						// Duplicates are dropped by ElroniaContactComparer, so the first row that
						// matches wins.
						if (!contactList.Contains(elroniaContact, new ElroniaContactComparer())) {
							contactList.Add(elroniaContact);
						}
					}
				}

				// Closed only when the loop finishes; an exception skips this line.
				cursor.Close();

			} catch (Exception e) {
				LogManager.Instance.Log("GetContactList_Droid - ReadContactInformation ERROR: " + e);
			}

			return contactList;
		}

		private void AddEmailAddressToContacts(List<ElroniaContact> contactList) {
			try {
				Android.Net.Uri uri = ContactsContract.CommonDataKinds.Email.ContentUri;
				var projection = new string[] { ContactsContract.CommonDataKinds.Email.InterfaceConsts.ContactId, ContactsContract.CommonDataKinds.Email.Address };
				var cursor = CrossCurrentActivity.Current.Activity.ApplicationContext.ContentResolver.Query(uri, projection, null, null, null);
				while (cursor.MoveToNext()) {
					string androidContactId = cursor.GetString(cursor.GetColumnIndex(projection[0]));
					string emailAddress = cursor.GetString(cursor.GetColumnIndex(projection[1]));

					if (!string.IsNullOrWhiteSpace(emailAddress) && EmailManager.Instance.IsEmailValid(emailAddress)) {
						// Only the first entry with this contact id receives the address. When a
						// contact has several valid addresses, the last row read overwrites the
						// earlier ones.
						var elroniaContact = contactList.Where(x => x.AndroidContactId == androidContactId).FirstOrDefault();
						if (elroniaContact != null) {
							elroniaContact.ContactBookEmail = emailAddress;
						}
					}
				}

				cursor.Close();

			} catch (Exception e) {
				LogManager.Instance.Log("GetContactList_Droid - AddEmailInformationToContacts ERROR: " + e.Message);
			}
		}
	}
}
