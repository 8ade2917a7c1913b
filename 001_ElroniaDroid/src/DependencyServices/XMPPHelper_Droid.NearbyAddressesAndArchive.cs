/*
 * Sends custom XMPP IQ requests to the server and turns the replies into app models for callers:
 * recommended users nearby, sharing or clearing the user's location, a QR login hash, saved
 * addresses, and archived chat messages. Most public methods follow the same path. They check that
 * `_state` is Online, build an `Iq` sent from `App.User.JidBare` to a service JID taken from
 * `Strings.Instance`, and pass it to `_xmppClient.IqFilter.SendIq`. A lambda then parses the reply
 * and invokes the caller's callback. Two private parsers turn friends-of-friends and
 * colleague-by-email query results into `RecommendedUserEventArgs` lists. Failures are logged
 * through `LogManager` and never rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Matrix;
using Matrix.Jep;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Version;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Xamarin.Forms;
using Plugin.Geolocator.Abstractions;
using System.Linq;
using Xamarin.Essentials;
using System.Net.Http;
using ZXing.Mobile;
using Matrix.Xmpp.VCard;
using Elronia.Droid.DependencyServices;
using Acr.UserDialogs;
using Matrix.Xmpp.Avatar;
using Matrix.Xmpp.MessageDeliveryReceipts;
using ZXing.Net.Mobile.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.CurrentActivity;
using static Android.Content.ClipData;
using ContentPage = Xamarin.Forms.ContentPage;
using Environment = System.Environment;

namespace Elronia.Droid.DependencyServices
{
    public partial class XMPPHelper_Droid: IXMPPHelper
    {
  
        /// <summary>
        /// Asks the recommended-friends service for nearby users and/or neighbours, optionally
        /// around a position, and hands the parsed list to the callback. When the client is not
        /// Online, nothing is sent and the callback is not called. If it is Online, the callback
        /// receives a list on every reply, possibly empty.
        /// </summary>
        public void GetPeopleNearby(Position location, bool requestPeopleNearby, bool requestNeighbors,         EventHandler<List<RecommendedUserEventArgs>> callback)
        {
            if (_state == XMPPState.Online)
            {

               

                try
                {
                    // A Get IQ whose id is the current timestamp, with an empty query element in
                    // the recommended-friends namespace that the following steps fill.
                    var iq = new Iq()
                    {
                        Type = IqType.Get,
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqRecommendedFriendsJid,
                        From = App.User.JidBare,
                        Query = new XmppXElement(Strings.Instance.XmppElroNiaIqRecommendedFriendsXMLNS, "query"),
                    };

                    // The request flags are empty child elements. Both may be present. If neither
                    // is, the query carries only the optional coordinates.
                    if (requestPeopleNearby)
                    {
                        iq.Query.Add(new XElement(XName.Get("peoplenearby")));
                    }

                    if (requestNeighbors)
                    {
                        iq.Query.Add(new XElement(XName.Get("neighbors")));
                    }
                    
                    // A null location sends no coordinates. Latitude and longitude are written
                    // with the default `ToString`, so the decimal separator follows the current
                    // culture.
                    if(location!=null)
                    {

                        var latElement = new XElement(XName.Get("lat"));
                        latElement.Value = location.Latitude.ToString();

                        var lngElement = new XElement(XName.Get("lng"));
                        lngElement.Value = location.Longitude.ToString();

                        iq.Query.Add(latElement);
                        iq.Query.Add(lngElement);
                       
                    }
               


                    // Runs when the reply arrives. The list is created before the try, so the
                    // callback below always gets a list even if parsing throws part way through.
                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        List<RecommendedUserEventArgs> recommendedUserList = new List<RecommendedUserEventArgs>();
                        try
                        {
                            // A missing reply or any type other than Result leaves the list empty.
                            if (e.Iq != null && e.Iq.Type == IqType.Result)
                            {

                                XmppXElement queryInResult = e.Iq.Query;
                                if (queryInResult != null)
                                {
                                    // Walks the query's children one by one, starting at
                                    // `FirstElement` and moving by `NextNode`. Each child is one
                                    // recommended user described by its attributes.
                                    XElement recommendedEntryElement = queryInResult.FirstElement;
                                    // The device position is read once and reused for every
                                    // entry's distance.
                                    Position postionForDistanceCalc = LocationManager.Instance.LastKnownPosition;

                                    while (recommendedEntryElement != null)
                                    {
                                        // Entries without a non-blank `recommendedFriendPhone` are
                                        // skipped, because the JID is built from that phone
                                        // number.
                                        var recommendedUserPhoneNumber = recommendedEntryElement.Attribute("recommendedFriendPhone")?.Value;
                                        if (!string.IsNullOrWhiteSpace(recommendedUserPhoneNumber)) //valid number
                                        {
                                            var avatarUrl = recommendedEntryElement.Attribute("avatarurl")?.Value;

                                            var recommendedUserDisplayName = recommendedEntryElement.Attribute("name")?.Value;
                                           
                                            string recommendedUserLocation = recommendedEntryElement.Attribute("location")?.Value;


                                            var latitude = recommendedEntryElement.Attribute("lat")?.Value;
                                            var longitude = recommendedEntryElement.Attribute("lng")?.Value;

                                            // A distance is computed only when the server sent no
                                            // location text, both coordinates are present and a
                                            // local position is known. The number is then stored
                                            // as text in place of the location.
                                            if (string.IsNullOrWhiteSpace(recommendedUserLocation) && !string.IsNullOrWhiteSpace(latitude) && !string.IsNullOrWhiteSpace(longitude) && postionForDistanceCalc != null)
                                            {
                                                recommendedUserLocation = Elronia.Utils.DistanceBetweenPoints(postionForDistanceCalc.Latitude, postionForDistanceCalc.Longitude, Double.Parse(latitude), Double.Parse(longitude)).ToString();
                                            }

                                            // The JID is built as phone@domain. A missing or blank
                                            // name falls back to the phone number, so phone
                                            // 5551234 with no name shows as "5551234" with JID
                                            // "5551234@" plus the domain.
                                            recommendedUserList.Add(new RecommendedUserEventArgs()
                                            {
                                                RecommendedUserJid = $"{recommendedUserPhoneNumber}@{Strings.Instance.ElroniaDomainName}",
                                                RecommendedUserAvatarUrl = avatarUrl,
                                                RecommendedUserDisplayName = string.IsNullOrWhiteSpace(recommendedUserDisplayName) ? recommendedUserPhoneNumber : recommendedUserDisplayName,
                                                RecommendedUserLocation = recommendedUserLocation
                                            });
                                        }

                                        // Moves to the next sibling. The loop ends when `NextNode`
                                        // is null after the last entry.
                                        recommendedEntryElement = (XElement)recommendedEntryElement.NextNode;

                                    }
                                  
                                }
                            }

                        }
                        catch (Exception ex) 
                        { 
                            // Entries added before the exception stay in the list and are still
                            // delivered below.
                            LogManager.Instance.Log( "XMPPHelper - GetPeopleNearby callback ERROR: " + ex.Message);

                        }
                        // Invoked outside the try/catch, so a parse error still reports the
                        // partial or empty result.
                        callback?.Invoke(this, recommendedUserList);


                    });
                }
                catch (Exception iqException)
                {
                  
                    // Errors raised while building or sending the IQ are only logged, and the
                    // callback is not called in that case.
                    LogManager.Instance.Log( "XMPPHelper - GetPeopleNearby ERROR: " + iqException.Message);
                    
                }
            }
        }
        /// <summary>
        /// Parses a friends-of-friends query result into recommended users, each linked to the
        /// mutual friend through whom it was found. It returns an empty list when the query is
        /// missing. If `iq` is null, the exception is caught here and an empty list is returned. If
        /// parsing fails mid-way, the entries read so far are returned.
        /// </summary>
        private List<RecommendedUserEventArgs> HandleFriendsFriendsIqReceived(Iq iq)
        {//parse the query iq to get the friends of friends


            List<RecommendedUserEventArgs> recommendedUserList=new List<RecommendedUserEventArgs>();

            try
            {
                XmppXElement queryInResult = iq.Query;
                if (queryInResult != null)
                {
                    XElement recommendedEntryElement = queryInResult.FirstElement;
                    while (recommendedEntryElement != null)
                    {
                        var mutualUserPhoneNumber = recommendedEntryElement.Attribute("mutualFriendPhone")?.Value;
                        var recommendedUserPhoneNumber = recommendedEntryElement.Attribute("recommendedFriendPhone")?.Value;
                        var avatarUrl = recommendedEntryElement.Attribute("avatarurl")?.Value;
                       
                        var recommendedUserDisplayName = recommendedEntryElement.Attribute("name")?.Value;

                        // An entry is kept only when both the mutual friend's phone and the
                        // recommended user's phone are non-blank.
                        bool IsValidMutualUser = !string.IsNullOrWhiteSpace(mutualUserPhoneNumber);
                       
                        if (!string.IsNullOrWhiteSpace(recommendedUserPhoneNumber) && IsValidMutualUser)
                        {
                            // Both JIDs are built as phone@domain, and the display name falls back
                            // to the recommended user's phone number.
                            recommendedUserList.Add(new RecommendedUserEventArgs()
                            {
                                MutualFriendJid = $"{mutualUserPhoneNumber}@{Strings.Instance.ElroniaDomainName}",
                                RecommendedUserJid = $"{recommendedUserPhoneNumber}@{Strings.Instance.ElroniaDomainName}",
                                RecommendedUserAvatarUrl = avatarUrl,
                                RecommendedUserDisplayName = string.IsNullOrWhiteSpace(recommendedUserDisplayName)? recommendedUserPhoneNumber : recommendedUserDisplayName
                            });
                        }

                        // Advances through siblings the same way as the nearby-users parser.
                        recommendedEntryElement = (XElement)recommendedEntryElement.NextNode;

                    }


                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log( "XMPPHelper - HandleFriendsFriendsIqReceived ERROR: " + ex.Message);
            }

            return recommendedUserList;
        }
        /// <summary>
        /// Parses a colleagues-by-email query result. Unlike the phone-based parsers, it reads the
        /// JID directly from a `jid` attribute and also carries the email. It returns an empty or
        /// partial list on a missing query or on an error.
        /// </summary>
        private List<RecommendedUserEventArgs> HandleColleaguesByEmailIqReceived(Iq iq)
        {
            
            List<RecommendedUserEventArgs> recommendedUserList=new List<RecommendedUserEventArgs>();


            try
            {
                XmppXElement queryInResult = iq.Query;
                if (queryInResult != null)
                {
                    XElement recommendedEntryElement = queryInResult.FirstElement;
                    while (recommendedEntryElement != null)
                    {
                       

                        var userJid = recommendedEntryElement.Attribute("jid")?.Value;
                        var userAvatarUrl = recommendedEntryElement.Attribute("avatarurl")?.Value;
                        var userName = recommendedEntryElement.Attribute("name")?.Value;
                        var userEmail = recommendedEntryElement.Attribute("email")?.Value;

                        // Requires `jid` and `name` to be present; an empty string passes this
                        // null check. The user's own entry is dropped by an exact, case-sensitive
                        // comparison with the bare JID.
                        if (userJid != null && userName!=null && userJid!=App.User.JidBare)
                        {
                            recommendedUserList.Add(new RecommendedUserEventArgs()
                            {
                                RecommendedUserJid = userJid,
                                RecommendedUserAvatarUrl = userAvatarUrl,
                                RecommendedUserDisplayName = userName,
                                RecommendedUserEmail = userEmail
                            });

                        }

                        recommendedEntryElement = (XElement)recommendedEntryElement.NextNode;

                    }


                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log( "XMPPHelper - HandleColleaguesByEmailIqReceived ERROR: " + ex.Message);
            }

            return recommendedUserList;
        }
        /// <summary>
        /// Publishes the user's position to the recommended-friends service, or withdraws it.
        /// Nothing is sent when the client is not Online.
        /// </summary>
        public void UpdateMessagePeopleNearbyLocation(Position position, EventHandler<bool> callback)
        {
            if (_state == XMPPState.Online)
            {
                

                try
                {
                    var iq = new Iq()
                    {
                        Type = IqType.Set,
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqRecommendedFriendsJid,
                        From = App.User.JidBare,
                        Query = new XmppXElement(Strings.Instance.XmppElroNiaIqRecommendedFriendsXMLNS, "query"),
                    };


                    // A null position sends an empty `clear` element instead of coordinates.
                    // Otherwise lat and lng are written with culture-dependent `ToString`.
                    if (position == null)
                    {
                        iq.Query.Add(new XElement(XName.Get("clear")));
                    }
                    else
                    {
                        var latElement = new XElement(XName.Get("lat"));
                        latElement.Value = position.Latitude.ToString();

                        var lngElement = new XElement(XName.Get("lng"));
                        lngElement.Value = position.Longitude.ToString();



                        iq.Query.Add(latElement);
                        iq.Query.Add(lngElement);
                    }



                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {

                        try
                        {
                            // True is reported on any reply, including an error reply, because
                            // `e.Iq.Type` is never checked.
                            bool result = true;
                            callback?.Invoke(this, result);
                        }
                        catch (Exception ex) { 
                            LogManager.Instance.Log("XMPPHelper - UpdateMessagePeopleNearbyLocation callback ERROR: " + ex.Message);

                        }
                        


                    });
                }
                catch (Exception iqException)
                {

                    // Build or send failures are logged, and the callback is not called.
                    LogManager.Instance.Log( "XMPPHelper - UpdateMessagePeopleNearbyLocation ERROR: " + iqException.Message);

                }
            }
        }


        /// <summary>
        /// Sends a scanned QR login hash to the QR login service in a Set IQ. Nothing happens when
        /// the client is not Online.
        /// </summary>
        public void SubmitQRLoginHashToServer(string qrHash, EventHandler<bool> callback)
        {
            try
            {
                if (_state == XMPPState.Online)
                {
                   

                    var iq = new Iq
                    {
                        Type = IqType.Set,
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqQRLoginJid,
                        From = App.User.JidBare
                    };



                    // The hash element is added directly under the IQ, with no query wrapper, and
                    // its tag name comes from `Strings`.
                    var hashElement = new XmppXElement(XName.Get(Strings.Instance.XmppTagQRHash))
                    {
                        Value = qrHash
                    };

                    iq.Add(hashElement);




                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        try
                        {
                            // Reports true on any reply, whatever its type.
                            callback?.Invoke(this, true);
                        }
                        catch (Exception ex) { LogManager.Instance.Log("XMPPHelper - SubmitQRLoginHashToServer callback ERROR: " + ex.Message); }
                    });
                }
            }
            catch (Exception iqException)
            {
                LogManager.Instance.Log( "XMPPHelper - SubmitQRLoginHashToServer ERROR: " + iqException.Message);
            }
        }
      
        /// <summary>
        /// Fetches the user's saved addresses with a Get IQ that has no payload, addressed to the
        /// addresses service. The callback is called only when the reply is parsed without an
        /// exception.
        /// </summary>
        public void GetAddresses(EventHandler<List<Elronia.Models.Location>> callback)
        {
            try
            {
                if (_state == XMPPState.Online)
                {
                  



                    var iq = new Iq
                    {
                        Type = IqType.Get,
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqAddressesJid,
                        From = App.User.JidBare
                    };




                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        try
                        {
                            // Any non-Result reply gives an empty list.
                            var retVal = new List<Elronia.Models.Location>();

                            if (e.Iq.Type == IqType.Result)
                            {
                                // Each child of the reply's query is one address, and that
                                // address's fields are its own child elements.
                                for (XElement locationElement = e.Iq.Query.FirstElement; locationElement != null; locationElement = (XElement)locationElement.NextNode)
                                {
                                    // The first field node is cast to `XElement`, and the inner
                                    // loop advances through the field siblings.
                                    XElement locationField = (XElement)locationElement.FirstNode;
                                    Elronia.Models.Location newLocation = new Elronia.Models.Location();

                                    while (locationField != null)
                                    {
                                        string fieldName = locationField.Name.LocalName;

                                        // Fields are matched by local name so namespaces are
                                        // ignored. Unknown field names are skipped.
                                        switch (fieldName)
                                        {
                                            case "lat":
                                                // `Double.Parse` uses the current culture, the same
                                                // as the formatting `AddAddress` uses when it writes
                                                // these values.
                                                newLocation.Latitude = Double.Parse(locationField.Value);
                                                break;
                                            case "lng":
                                                newLocation.Longitude = Double.Parse(locationField.Value);
                                                break;
                                            case "type":
                                                // The text is parsed as a `LocationType` member name
                                                // (`Enum.Parse` also accepts a numeric string) and
                                                // stored as an int. An unrecognised name throws, the
                                                // exception is caught below, and no callback runs
                                                // for that reply.
                                                newLocation.Type = (int)(LocationType)Enum.Parse(typeof(LocationType), locationField.Value);
                                                break;
                                            case "desc":
                                                newLocation.Description = locationField.Value;
                                                break;
                                            case "servicedesc":
                                                // `servicedesc` is read back into the same property
                                                // that `AddAddress` sends as `servicedesc`.
                                                newLocation.BaiduName = locationField.Value;
                                                break;
                                            default:
                                                break;
                                        }

                                        locationField = (XElement)locationField.NextNode;
                                    }


                                    // Every address built from this reply is marked as stored on
                                    // the server.
                                    newLocation.IsSavedOnServer = true;
                                    retVal.Add(newLocation);
                                    
                                }

                            }

                            callback?.Invoke(this, retVal);
                        }
                        catch (Exception ex) { LogManager.Instance.Log("XMPPHelper - GetAddresses callback ERROR: " + ex.Message); }
                    });
                }
            }
            catch (Exception iqException)
            {
                LogManager.Instance.Log( "XMPPHelper - GetAddresses ERROR: " + iqException.Message);
            }
        }

        /// <summary>
        /// Saves one address through a Set IQ carrying an `add` element with lat, lng, type, desc
        /// and servicedesc. The callback gets true only for a Result reply.
        /// </summary>
        public void AddAddress(Elronia.Models.Location location, EventHandler<bool> callback)
        {
            try
            {
                if (_state == XMPPState.Online)
                {
                   

                    var iq = new Iq
                    {
                        Type = IqType.Set,
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqAddressesJid,
                        From = App.User.JidBare
                    };


                    var addElement = new XmppXElement(XName.Get("add"));

                    // Coordinates are rounded to five decimals, so 31.2304164 is sent as
                    // "31.23042". `RemoveAddress` uses the same format, so a later removal sends
                    // matching values.
                    var latElement = new XmppXElement(XName.Get("lat"))
                    {
                        Value = $"{location.Latitude:0.00000}"
                    };

                    var lngElement = new XmppXElement(XName.Get("lng"))
                    {
                        Value = $"{location.Longitude:0.00000}"
                    };

                    // The type is sent as the enum member name, which `GetAddresses` parses back.
                    // `Enum.GetName` returns null for a value with no named member.
                    var typeElement = new XmppXElement(XName.Get("type"))
                    {
                        Value = Enum.GetName(typeof(LocationType), location.LocType)
                    };


                    var descElement = new XmppXElement(XName.Get("desc"))
                    {
                        Value = location.Description
                    };

                    var serviceDescElement = new XmppXElement(XName.Get("servicedesc"))
                    {
                        Value = location.BaiduName
                    };


                    addElement.Add(latElement);
                    addElement.Add(lngElement);
                    addElement.Add(typeElement);
                    addElement.Add(descElement);
                    addElement.Add(serviceDescElement);

                    // The `add` element sits directly under the IQ, with no query wrapper.
                    iq.Add(addElement);


                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        try
                        {
                            // A reply of type Error reports false.
                            callback?.Invoke(this, e.Iq.Type == IqType.Result);
                        }
                        catch (Exception ex) { LogManager.Instance.Log("XMPPHelper - AddAddress callback ERROR: " + ex.Message); }
                    });
                }
            }
            catch (Exception iqException)
            {
                LogManager.Instance.Log( "XMPPHelper - AddAddress ERROR: " + iqException.Message);
            }
        }

        /// <summary>
        /// Deletes a saved address. The server is told which one by lat, lng and type only. The
        /// description fields are not sent.
        /// </summary>
        public void RemoveAddress(Elronia.Models.Location location, EventHandler<bool> callback)
        {
            try
            {
                if (_state == XMPPState.Online)
                {
                  

                    var iq = new Iq
                    {
                        Type = IqType.Set,
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqAddressesJid,
                        From = App.User.JidBare
                    };


                    var removeElement = new XmppXElement(XName.Get("remove"));

                    // Uses the same five-decimal rounding as `AddAddress`, so the coordinates
                    // match what was stored.
                    var latElement = new XmppXElement(XName.Get("lat"))
                    {
                        Value = $"{location.Latitude:0.00000}"
                    };

                    var lngElement = new XmppXElement(XName.Get("lng"))
                    {
                        Value = $"{location.Longitude:0.00000}"
                    };

                    var typeElement = new XmppXElement(XName.Get("type"))
                    {
                        Value = Enum.GetName(typeof(LocationType), location.LocType)
                    };

                    removeElement.Add(latElement);
                    removeElement.Add(lngElement);
                    removeElement.Add(typeElement);


                    iq.Add(removeElement);


                    _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                    {
                        try
                        {
                            // True only for a Result reply.
                            callback?.Invoke(this, e.Iq.Type == IqType.Result);
                        }
                        catch (Exception ex) { LogManager.Instance.Log("XMPPHelper - RemoveAddress callback ERROR: " + ex.Message); }
                    });
                }
            }
            catch (Exception iqException)
            {
                LogManager.Instance.Log( "XMPPHelper - RemoveAddress ERROR: " + iqException.Message);
            }
        }


        /// <summary>
        /// Requests up to `maxMessagesToReturn` archived messages, optionally filtered by chat
        /// partner and by start and end times. The parsed messages go to the callback, ordered as
        /// they appear in the reply.
        /// </summary>
        public void GetArchivedMessage(string friendJidBare, string startTime, string endTime, EventHandler<List<ChatMessage>> callback,
            int maxMessagesToReturn = 15)
        {

            // The only method here that answers when offline: it immediately delivers an empty
            // list and sends nothing.
            if (_state != XMPPState.Online)
            {
                callback?.Invoke(this, new List<ChatMessage>());
                return;
            }

            try
            {
                // The type and id are set as raw attributes. No `to` is set, so under XMPP rules
                // the user's own server handles the request. The id comes from the chat message ID
                // generator, not from the timestamp.
                var iq = new Iq();
                iq.SetAttribute("type", "get");
                iq.SetAttribute("id", Elronia.Utils.GenerateChatMessageID());


                // The retrieve element's namespace and name come from `Strings`.
                XmppXElement retrieveElement = new XmppXElement(Strings.Instance.XmppElroNiaIqRetrieveXMLNS, Strings.Instance.XmppElroniaIqRetrieveElement);
                // Each filter attribute is left out when its value is blank.
                if (!string.IsNullOrWhiteSpace(friendJidBare))
                {
                    retrieveElement.SetAttributeValue(XName.Get("with"), friendJidBare);
                }

                if (!string.IsNullOrWhiteSpace(startTime))
                {
                    retrieveElement.SetAttributeValue(XName.Get("start"), startTime);
                }

                if (!string.IsNullOrWhiteSpace(endTime))
                {
                    retrieveElement.SetAttributeValue(XName.Get("end"), endTime);
                }

                //below is for the page mechanism
                XmppXElement setElement = new XmppXElement("http://jabber.org/protocol/rsm", "set");

                // The Result Set Management page size.
                XmppXElement maxElement = new XmppXElement("max");
                maxElement.SetValue(maxMessagesToReturn.ToString());

                // An empty `before` element asks, under Result Set Management, for the last page,
                // which holds the most recent items.
                XmppXElement beforeElement = new XmppXElement("before");

                setElement.Add(maxElement);
                setElement.Add(beforeElement);

                // The paging `set` element is nested inside the retrieve element.
                retrieveElement.Add(setElement);


                iq.Add(retrieveElement);



                _xmppClient.IqFilter.SendIq(iq, (s, e) =>
                {
                    List<ChatMessage> chatMessageRetrievedFromServer = new List<ChatMessage>();
                    try
                    {
                        if (e.Iq != null)
                        {
                            // The first child of the reply is the chat element that holds the
                            // messages.
                            XElement chatElement = e.Iq.Elements().FirstOrDefault();

                            // The user's own bare JID is taken from the reply's `to` attribute by
                            // cutting off the resource, so "user@domain/res" becomes
                            // "user@domain".
                            string elroNiaJidFromResult = e.Iq.Attribute("to")?.Value.Split('/')[0];

                            // The chat partner's JID comes from the `with` attribute of the chat
                            // element.
                            var elroNiaPalJidFullFromResult = chatElement.Attribute("with")?.Value;

                            int entryCount = chatElement.Elements().Count();
                            if (entryCount > 0)
                            {
                                var messageElements = chatElement.Elements();

                                foreach (var messageElement in messageElements)
                                {

                                    // The paging `set` element returned among the messages is not
                                    // a message and is skipped.
                                    if (messageElement.Name.LocalName.Equals("set"))
                                        continue;

                                    // Messages whose subject equals the delete marker are left out
                                    // of the result.
                                    var message_subject = messageElement.Elements().Where(x => x.Name.LocalName == "subject").FirstOrDefault()?.Value;
                                    if (message_subject == Elronia.Strings.Instance.XmppSubjectDelete)
                                        continue;


                                    // The element name gives the direction: elements named `from`
                                    // are received messages, and every other name is treated as a
                                    // sent message.
                                    bool isMessageReceived = messageElement.Name.LocalName.Equals("from");

                                    //if the message is received from palJid, set from jid to palJid, and to jid to elronia Jid. 
                                    //if the message is sent (both online and offline), set from jid to elronia, and to jid to palJid;
                                    var fromJid = isMessageReceived ? elroNiaPalJidFullFromResult : elroNiaJidFromResult;
                                    // Received messages run from the partner to the user, and sent
                                    // messages run the other way.
                                    var toJid = isMessageReceived ? elroNiaJidFromResult : elroNiaPalJidFullFromResult;

                                    // A missing body or time element throws here. The exception is
                                    // caught below, and the messages collected up to that point
                                    // are still delivered.
                                    var messageBody = messageElement.Elements().Where(x => x.Name.LocalName == "body").FirstOrDefault().Value;
                                    var time = messageElement.Elements().Where(x => x.Name.LocalName == "time").FirstOrDefault().Value;


                                    // The full, bare and resource JID fields all hold the same
                                    // string. The user part is the text before '@', so
                                    // "5551234@domain" gives "5551234". The archive time string
                                    // serves both as the timestamp and as the message id.
                                    var newChatMessage = new ChatMessage
                                    {
                                        id = 0,
                                        FromJidFull = fromJid,
                                        FromJidBare = fromJid,
                                        FromJidUser = fromJid.Split('@')[0],
                                        FromJidResource = fromJid,

                                        ToJidFull = toJid,
                                        ToJidBare = toJid,
                                        ToJidUser = toJid.Split('@')[0],

                                        Message = messageBody,
                                        Subject = message_subject,

                                        TimeStamp = time,
                                        XmppMessageId = time,
                                        MessageReceived = isMessageReceived,
                                        MessageSent = !isMessageReceived,
                                        IsGroupChatMessage = false,
                                        IsEmail=false,
                                        GroupChatDisplayName =string.Empty,
                                        AvatarUrl = string.Empty,
                                        PeopleNearbyJid=string.Empty,
                                        ThreadId=string.Empty

                                };

                                    // Sent messages are marked as delivered after one attempt.
                                    if (!isMessageReceived)
                                    {
                                        newChatMessage.TotalSendAttempts = 1;
                                        newChatMessage.NetworkState = NetworkState.Delivered;
                                    }


                                    chatMessageRetrievedFromServer.Add(newChatMessage);

                                }


                            }
                        }

                    }
                    catch (Exception archivedException)
                    {
                        LogManager.Instance.Log("XMPPHelper - RequestArchivedMessage callback ERROR: " + archivedException.Message);
                    }

                    // Always invoked for a reply, with whatever was collected before any error.
                    callback?.Invoke(this, chatMessageRetrievedFromServer);

                });
            }
            catch (Exception ex) { 
                // The full exception is logged here, not just its message. The callback is not
                // called on this path.
                LogManager.Instance.Log("XMPPHelper - RequestArchivedMessage Error : " + ex);
               
            }

        }
    }
}
