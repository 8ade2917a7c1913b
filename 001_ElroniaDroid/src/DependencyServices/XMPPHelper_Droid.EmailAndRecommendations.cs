/*
 * Sends custom XMPP IQ requests for email verification, subscription-list changes and friend or
 * colleague recommendations, then parses each reply. Every public method first checks that _state
 * is Success. If it is, the method builds an Iq from the user's bare JID to a configured service
 * JID, with a timestamp Id, and attaches a namespaced element carrying request attributes. It
 * hands the Iq to IqFilter.SendIq with a lambda that reads the reply and reports through the
 * caller's callback. The domain-list builders share the _rng field to shuffle domains, and
 * GetRecommendedUsers sends its second request only from inside the first request's reply handler.
 */
using System;
using Xamarin.Forms;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models.EventArgs;
using System.Collections.Generic;
using System.Linq;

using Matrix;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Roster;

using Matrix.Xmpp.Bookmark;
using Matrix.Extensions.Client;
using System.Xml.Linq;
using System.Text;

namespace Elronia.Droid.DependencyServices
{
    public partial class XMPPHelper_Droid : IXMPPHelper
    {
        /// <summary>
        /// Reports true only when a Result reply's first query child has a response attribute that
        /// parses to 1. An error reply, a missing attribute or a parse failure all give false. When
        /// the client is not connected, or building or sending throws, the callback is not invoked
        /// at all.
        /// </summary>
        public void CheckSpreadEmailVerification(string email, int verificationCode, EventHandler<bool> callback)
        {
            if (_state == Models.XMPPState.Success)
            {
                try
                {
                    // Get is used because this only asks about the code. The timestamp Id is what
                    // the IqFilter uses to pair the reply with this request.
                    var iq = new Iq(IqType.Get)
                    {
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqVerifyEmailJid,
                        From = App.User.JidBare
                    };

                    var query = new XmppXElement(Strings.Instance.XmppElroNiaIqVerifyEmailXMLNS, Strings.Instance.XmppElroNiaIqVerifyEmailElement);
                    query.SetAttributeValue("email", email);
                    query.SetAttributeValue("code", verificationCode.ToString());
                    iq.Add(query);

                    // The lambda runs when the matching reply arrives, so the surrounding try only
                    // covers building and sending the request.
                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        bool verified = false;

                        try
                        {
                            if (e.Iq != null)
                            {
                                if (e.Iq.Type == IqType.Result)
                                {
                                    int response;
                                    // Each null-conditional step yields null if that part of the
                                    // reply is missing, and TryParse(null) returns false, so
                                    // verified stays false. For example, response="1" gives true,
                                    // while "0" or "yes" gives false.
                                    if (int.TryParse(e.Iq.Query?.FirstElement?.Attribute("response")?.Value, out response))
                                    {
                                        verified = (response == 1);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log($"XMPPHelper - CheckSpreadEmailVerification callback ERROR: {ex.Message}");
                        }

                        // This sits outside the try, so a parse exception is logged and the caller
                        // still receives false.
                        callback?.Invoke(this, verified);
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log($"XMPPHelper - RequestSpreadVerificationEmail ERROR: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Marks the address as verified on the server and has no callback. If the reply carries
        /// response 1, the local mailbox record whose Username equals the email exactly, case
        /// included, is flagged IsSavedOnServer.
        /// </summary>
        public void SaveConfirmedEmailAddress(string email, string password)
        {
            if (_state == Models.XMPPState.Success)
            {
                try
                {
                    var iq = new Iq(IqType.Set)
                    {
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqVerifyEmailJid,
                        From = App.User.JidBare
                    };

                    var query = new XmppXElement(Strings.Instance.XmppElroNiaIqVerifyEmailXMLNS, Strings.Instance.XmppElroNiaIqVerifyEmailElement);
                    query.SetAttributeValue("email", email);
                    query.SetAttributeValue("verified", "true");
                    iq.Add(query);

                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        int response;
                        // Unlike CheckSpreadEmailVerification, the IQ type is not checked here:
                        // any reply whose first query child has response=1 counts.
                        if (int.TryParse(e.Iq?.Query?.FirstElement?.Attribute("response")?.Value, out response))
                        {
                            if (response == 1)
                            {
                                // FirstOrDefault updates only the first matching record; if there
                                // is no match, nothing is written locally.
                                var mailboxUser = App.ElroniaDB.GetAllMailBoxUsers().Where(x => x.Username == email).FirstOrDefault();
                                if (mailboxUser != null)
                                {
                                    mailboxUser.IsSavedOnServer = true;
                                    // The changed record is written back through AddMailBoxUser so
                                    // that the flag persists.
                                    App.ElroniaDB.AddMailBoxUser(mailboxUser);
                                }
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log($"XMPPHelper - SaveConfirmedEmailAddress ERROR: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Asks the spread-sync service to add the email. Success is read from a "success"
        /// attribute on the query element itself, not on a child. Here the state check sits inside
        /// the try, but the effect is the same: nothing is sent and no callback runs when the
        /// client is not connected.
        /// </summary>
        public void AddEmailToElroNiaSpreadSubscription(string email, EventHandler<bool> callback)
        {
            try
            {
                if (_state == Models.XMPPState.Success)
                {
                    var iq = new Iq(IqType.Set)
                    {
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqSpreadSyncJid,
                        From = App.User.JidBare
                    };

                    var query = new XmppXElement(Strings.Instance.XmppElroNiaIqSpreadSyncXMLNS, Strings.Instance.XmppElroNiaIqSpreadSyncElement);
                    query.SetAttributeValue("email", email);
                    query.SetAttributeValue("action", "add");
                    iq.Add(query);

                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        try
                        {
                            bool isSuccessful = false;

                            // All three conditions must hold. An error reply or a reply without a
                            // query element leaves isSuccessful false.
                            if (e.Iq != null && e.Iq.Type == Matrix.Xmpp.IqType.Result && e.Iq.Query != null)
                            {
                                if (e.Iq.Query.HasAttribute("success"))
                                {
                                    // Lowercasing makes "True" and "TRUE" count as success; any
                                    // other value gives false.
                                    isSuccessful = e.Iq.Query.GetAttribute("success").ToLower() == "true";
                                }
                            }

                            // An exception thrown by the callback itself is caught by the empty
                            // catch below and is not logged.
                            callback?.Invoke(this, isSuccessful);
                        }
                        catch (Exception) { }
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"XMPPHelper - AddEmailToElroNiaSpreadSubscription ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Same exchange as AddEmailToElroNiaSpreadSubscription, but with action "delete".
        /// </summary>
        public void RemoveEmailFromElroNiaSpreadSubscription(string email, EventHandler<bool> callback)
        {
            try
            {
                if (_state == Models.XMPPState.Success)
                {
                    var iq = new Iq(IqType.Set)
                    {
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqSpreadSyncJid,
                        From = App.User.JidBare
                    };

                    var query = new XmppXElement(Strings.Instance.XmppElroNiaIqSpreadSyncXMLNS, Strings.Instance.XmppElroNiaIqSpreadSyncElement);
                    query.SetAttributeValue("email", email);
                    // This is the only attribute value that differs from the add request; the
                    // reply is parsed the same way.
                    query.SetAttributeValue("action", "delete");
                    iq.Add(query);

                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        try
                        {
                            bool isSuccessful = false;

                            if (e.Iq != null && e.Iq.Type == Matrix.Xmpp.IqType.Result && e.Iq.Query != null)
                            {
                                if (e.Iq.Query.HasAttribute("success"))
                                {
                                    isSuccessful = e.Iq.Query.GetAttribute("success").ToLower() == "true";
                                }
                            }

                            callback?.Invoke(this, isSuccessful);
                        }
                        catch (Exception) { }
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"XMPPHelper - RemoveEmailToElroNiaSpreadSubscription ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Turns email addresses into unique lowercase domains and places the user's own domain
        /// first, followed by the others in random order. It sends them as one comma-separated
        /// "domain" attribute. Reply children become JidAndUsernameEventArgs entries, de-duplicated
        /// by Jid. The IsDomainOwner event is raised when the reply query carries an isdomainowner
        /// attribute.
        /// </summary>
        public void GetUsersByEmailDomains(List<string> emails, EventHandler<List<JidAndUsernameEventArgs>> callback)
        {
            try
            {
                if (_state == Models.XMPPState.Success)
                {
                    StringBuilder emailsBuilder = new StringBuilder();

                    // A null list becomes empty, so the loop runs zero times. If the user's own
                    // email also has no '@', the request goes out with an empty domain attribute.
                    if (emails == null)
                    {
                        emails = new List<string>();
                    }

                    for (int i = 0; i < emails.Count; i++)
                    {
                        var email = emails[i];
                        emails[i] = !string.IsNullOrWhiteSpace(email) && email.Contains("@") ? email.Split('@')[1].ToLower() : string.Empty;
                    }

                    // Distinct collapses repeated domains, and all blank entries, into a single
                    // occurrence each; the builder loop later skips the blank one.
                    emails = emails.Distinct().ToList();
                    var mainDomain = string.Empty;
                    if (!string.IsNullOrWhiteSpace(App.User.Email) && App.User.Email.Contains("@"))
                    {
                        mainDomain = App.User.Email.Split('@')[1].ToLower();
                        // The own domain is removed so that it can be reinserted at index 0 after
                        // the shuffle. Distinct guarantees at most one copy, so Remove clears it
                        // completely.
                        emails.Remove(mainDomain);

                    }

                    // A Fisher–Yates shuffle: n walks down from Count-1 to 1 and swaps position n
                    // with a random k in [0, n]. With three domains, the first pass picks k from
                    // {0,1,2} for slot 2, then from {0,1} for slot 1.
                    var n = emails.Count;
                    while (n > 1)
                    {
                        n--;
                        var k = _rng.Next(n + 1);
                        var value = emails[k];
                        emails[k] = emails[n];
                        emails[n] = value;
                    }

                    if (!string.IsNullOrWhiteSpace(mainDomain))
                    {
                        // The own domain leads the list whether or not it appeared among the input
                        // addresses.
                        emails.Insert(0, mainDomain);
                    }

                    // Blank entries are skipped and commas go only between entries. For example,
                    // ["own.com","a.org","b.net"] becomes "own.com,a.org,b.net".
                    foreach (var email in emails)
                    {
                        if (!string.IsNullOrWhiteSpace(email))
                        {
                            if (emailsBuilder.Length == 0)
                            {
                                emailsBuilder.Append(email);
                            }
                            else emailsBuilder.Append(",").Append(email);
                        }
                    }

                    // The same service JID and element as the verification calls are used; the
                    // request is distinguished by carrying a domain attribute in a Get.
                    var iq = new Iq(IqType.Get)
                    {
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqVerifyEmailJid,
                        From = App.User.JidBare
                    };

                    var query = new XmppXElement(Strings.Instance.XmppElroNiaIqVerifyEmailXMLNS, Strings.Instance.XmppElroNiaIqVerifyEmailElement);
                    query.SetAttributeValue("domain", emailsBuilder.ToString());
                    iq.Add(query);

                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        List<JidAndUsernameEventArgs> emailIqList = new List<JidAndUsernameEventArgs>();

                        try
                        {
                            if (e.Iq != null)
                            {
                                if (e.Iq.Type == IqType.Result)
                                {
                                    var result = e.Iq.Query;

                                    // The event is raised with null arguments before the children
                                    // are read. Only the attribute's presence matters, not its
                                    // value.
                                    if (result.HasAttribute("isdomainowner"))
                                    {
                                        IsDomainOwner?.Invoke(this, null);
                                    }

                                    if (result != null)
                                    {
                                        // The loop walks sibling nodes cast to XElement. The cast
                                        // yields null at the end of the children or at the first
                                        // non-element node, and either one ends the walk.
                                        for (var element = result.FirstElement; element != null; element = element.NextNode as XElement)
                                        {
                                            var jid = element.Attribute("jid")?.Value;
                                            var avatarUrl = element.Attribute("avatarurl")?.Value;
                                            var name = element.Attribute("name")?.Value;
                                            var email = element.Attribute("email")?.Value;

                                            // A child needs both jid and name to be kept;
                                            // avatarurl and email may be null.
                                            if (jid != null && name != null)
                                            {
                                                // The user's own bare JID is left out of the
                                                // results.
                                                if (jid != App.User.JidBare)
                                                {
                                                    emailIqList.Add(
                                                        new JidAndUsernameEventArgs()
                                                        {
                                                            Jid = jid,
                                                            AvatarUrl = avatarUrl,
                                                            Name = name,
                                                            Email = email
                                                        });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log($"XMPPHelper - GetUsersByEmailDomains callback ERROR: {ex.Message}");
                        }

                        // GroupBy keeps the first entry for each Jid in reply order; for example,
                        // two children with the same jid but different emails keep the first. The
                        // callback runs for every reply, with an empty list on errors.
                        if (emailIqList.Count > 0)
                        {
                            callback?.Invoke(this, emailIqList.GroupBy(x => x.Jid).Select(x => x.First()).ToList());
                        }
                        else
                        {
                            callback?.Invoke(this, emailIqList);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"XMPPHelper - GetUsersByEmailDomains ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Sets the server-side verified flag for a lowercased email and reports true only for
        /// reply response "3" or "4". Exceptions while building or sending invoke the callback with
        /// false. When the client is not connected, the callback is not invoked.
        /// </summary>
        public void SetUserEmailVerificationStatus(string email, bool status, EventHandler<bool> callback)
        {
            var success = false;

            try
            {
                if (_state == Models.XMPPState.Success)
                {
                    // success is captured by the reply lambda, which sets it and reports it once
                    // the reply arrives.
                    success = false;

                    var iq = new Iq(IqType.Set)
                    {
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqVerifyEmailJid,
                        From = App.User.JidBare
                    };

                    var query = new XmppXElement(Strings.Instance.XmppElroNiaIqVerifyEmailXMLNS, Strings.Instance.XmppElroNiaIqVerifyEmailElement);
                    query.SetAttributeValue("email", email.ToLower());
                    // bool.ToString gives "True" or "False", and lowercasing sends "true" or
                    // "false".
                    query.SetAttributeValue("setisverified", status.ToString().ToLower());
                    iq.Add(query);

                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        if (e.Iq != null)
                        {
                            if (e.Iq.Type == IqType.Result)
                            {
                                var result = e.Iq.Query.FirstElement.Attribute("response").Value;
                                // Only these two response values count as success; every other
                                // value leaves success false.
                                if (result == "3" || result == "4")
                                {
                                    success = true;
                                }
                            }
                        }

                        callback?.Invoke(this, success);
                    });
                }
            }
            catch (Exception ex)
            {
                // This catch covers only building and sending the request; the reply is handled
                // later in the lambda.
                callback?.Invoke(this, false);
                LogManager.Instance.Log("XMPPHelper - SetUserEmailVerificationStatus ERROR : " + ex);
            }
        }

        /// <summary>
        /// Requests recommended friends and maps each reply child to an entry. A child is kept when
        /// it has a recommendedFriendPhone together with either a mutualFriendPhone or a location.
        /// JIDs are formed as phone@ElroniaDomainName.
        /// </summary>
        public void GetRecommendedFriends(EventHandler<List<RecommendedFriendEventArgs>> callback)
        {
            if (_state == Models.XMPPState.Success)
            {
                try
                {
                    var iq = new Iq(IqType.Get)
                    {
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqRecommendedFriendsJid,
                        From = App.User.JidBare,
                        Query = new XmppXElement(Strings.Instance.XmppElroNiaIqRecommendedFriendsXMLNS, "query")
                    };

                    _xmppClient.IqFilter.SendIq(iq, (s, e)
                        =>
                    {
                        List<RecommendedFriendEventArgs> recommendedFriends = new List<RecommendedFriendEventArgs>();

                        try
                        {
                            if (e.Iq != null)
                            {
                                if (e.Iq.Type == IqType.Result)
                                {
                                    var result = e.Iq.Query;
                                    if (result != null)
                                    {
                                        for (var element = result.FirstElement; element != null; element = element.NextNode as XElement)
                                        {
                                            var mutualFriendPhone = element.Attribute("mutualFriendPhone")?.Value;
                                            var recommendedFriendPhone = element.Attribute("recommendedFriendPhone")?.Value;
                                            var recommendedFriendAvatarUrl = element.Attribute("avatarurl")?.Value;
                                            var recommendedFriendDisplayName = element.Attribute("name")?.Value;
                                            var recommendedFriendLocation = element.Attribute("location")?.Value;

                                            bool hasMutualFriend = !string.IsNullOrWhiteSpace(mutualFriendPhone);
                                            bool hasLocation = !string.IsNullOrWhiteSpace(recommendedFriendLocation);

                                            // For example, phone "123" with location "X" and no
                                            // mutual friend is kept, while phone "123" with
                                            // neither is dropped.
                                            if (!string.IsNullOrWhiteSpace(recommendedFriendPhone) && (hasMutualFriend || hasLocation))
                                            {
                                                recommendedFriends.Add(
                                                new RecommendedFriendEventArgs()
                                                {
                                                    MutualFriendJid = $"{mutualFriendPhone}@{Strings.Instance.ElroniaDomainName}",
                                                    RecommendedFriendJid = $"{recommendedFriendPhone}@{Strings.Instance.ElroniaDomainName}",
                                                    RecommendedFriendAvatarUrl = recommendedFriendAvatarUrl,
                                                    RecommendedFriendDisplayName = string.IsNullOrWhiteSpace(recommendedFriendDisplayName) ? recommendedFriendPhone : recommendedFriendDisplayName,
                                                    RecommendedFriendLocation = recommendedFriendLocation
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log($"XMPPHelper - GetRecommendedFriends callback ERROR: {ex.Message}");
                        }

                        // The callback runs whatever the reply, passing an empty list on errors or
                        // non-Result replies.
                        callback?.Invoke(this, recommendedFriends);
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log($"XMPPHelper - GetRecommendedFriends ERROR: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Merges friends-of-friends recommendations with colleagues found by email domain. The
        /// colleague request is sent from inside the first reply handler, so the two run one after
        /// the other. Entries are de-duplicated by RecommendedUserJid, keeping the first.
        /// Friends-of-friends entries are added first, so they win over colleague entries with the
        /// same JID.
        /// </summary>
        public void GetRecommendedUsers(List<string> emails, EventHandler<List<RecommendedUserEventArgs>> callback)
        {
            if (_state == Models.XMPPState.Success)
            {
                try
                {
                    List<RecommendedUserEventArgs> jidsAndNames = new List<RecommendedUserEventArgs>();

                    var iq = new Iq(IqType.Get)
                    {
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqRecommendedFriendsJid,
                        From = App.User.JidBare,
                        Query = new XmppXElement(Strings.Instance.XmppElroNiaIqRecommendedFriendsXMLNS, "query")
                    };

                    // This request is built up front but gets its query child, and is sent, only
                    // when emails is not empty.
                    var colleaguesEmailIq = new Iq(IqType.Get)
                    {
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqVerifyEmailJid,
                        From = App.User.JidBare
                    };

                    // The domain list is built as in GetUsersByEmailDomains but without its blank
                    // and '@' checks. Every address and App.User.Email must contain '@'; otherwise
                    // Split(...)[1] throws, the catch logs the error and nothing is sent.
                    if (emails.Count > 0)
                    {
                        StringBuilder emailsBuilder = new StringBuilder();

                        for (int i = 0; i < emails.Count; i++)
                        {
                            emails[i] = emails[i].Split('@')[1].ToLower();
                        }

                        emails = emails.Distinct().ToList();
                        var mainDomain = App.User.Email.Split('@')[1].ToLower();
                        emails.Remove(mainDomain);

                        var n = emails.Count;
                        while (n > 1)
                        {
                            n--;
                            var k = _rng.Next(n + 1);
                            var value = emails[k];
                            emails[k] = emails[n];
                            emails[n] = value;
                        }

                        // The own domain is placed first even when no input address used it.
                        emails.Insert(0, mainDomain);

                        foreach (var email in emails)
                        {
                            if (emailsBuilder.Length == 0)
                            {
                                emailsBuilder.Append(email);
                            }
                            else emailsBuilder.Append(",").Append(email);
                        }

                        var query = new XmppXElement(Strings.Instance.XmppElroNiaIqVerifyEmailXMLNS, Strings.Instance.XmppElroNiaIqVerifyEmailElement);
                        query.SetAttributeValue("domain", emailsBuilder.ToString());
                        colleaguesEmailIq.Add(query);
                    }

                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        if (e != null && e.Iq != null && e.Iq.Type == IqType.Result)
                        {
                            // The parsed list replaces the empty list created earlier rather than
                            // being appended to it.
                            jidsAndNames = HandleFriendsFriendsIqReceived(e.Iq);
                        }

                        // emails here is the captured domain list, which holds at least the own
                        // domain whenever the input was not empty, so this matches the check that
                        // attached the colleague query.
                        if (emails.Count > 0)
                        {
                            _xmppClient.IqFilter.SendIq(colleaguesEmailIq, (s2, e2) =>
                            {
                                if (e2 != null && e2.Iq != null && e2.Iq.Type == IqType.Result)
                                {
                                    // Colleague entries are appended after the friends-of-friends
                                    // entries, which is why the friends-of-friends entries are
                                    // kept when de-duplication finds the same JID.
                                    jidsAndNames.AddRange(HandleColleaguesByEmailIqReceived(e2.Iq));
                                }

                                if (jidsAndNames.Count > 0)
                                {
                                    callback?.Invoke(this, jidsAndNames.GroupBy(x => x.RecommendedUserJid).Select(x => x.First()).ToList());
                                }
                                else
                                {
                                    callback?.Invoke(this, jidsAndNames);
                                }
                            });
                        }
                        else
                        {
                            if (jidsAndNames.Count > 0)
                            {
                                // This is the path taken when no email was given: only the
                                // friends-of-friends results are de-duplicated and returned.
                                callback?.Invoke(this, jidsAndNames.GroupBy(x => x.RecommendedUserJid).Select(x => x.First()).ToList());
                            }
                            else
                            {
                                callback?.Invoke(this, jidsAndNames);
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log($"XMPPHelper - GetRecommendedUsers ERROR: {ex.Message}");
                }
            }
        }
    }
}
