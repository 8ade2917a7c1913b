/*
 * A search entry whose fields, apart from Id, are fixed by the constructor. It keeps the display
 * values and precomputes SearchableStrings, the tokens a search can match, from the title, alias,
 * jid and name words supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Elronia.Models
{
    public class SearchResultItem : BaseModel
    {
        #region Properties

        public int Id { get; set; }

        public ImageSource ImageSource { get; private set; }

        public string Title { get; private set; }

        public string Alias { get; private set; }

        public string TitleForDisplay
        {
            get
            {
                // The alias is appended in parentheses only when it differs from the title after
                // trimming, e.g. Title "Ann" and Alias " Annie " give "Ann (Annie)".
                if (string.IsNullOrWhiteSpace(Alias))
                    return Title;

                if (Title.Trim() == Alias.Trim())
                    return Title;

                return Title + " (" + Alias.Trim() + ")";
            }
        }

        public string Jid { get; private set; }

        public SearchResultItemType Type { get; private set; }

        public string[] SearchableStrings { get; private set; }

        #endregion

        #region Constructors

        public SearchResultItem(int id, ImageSource imageSource, string title, string alias, string jid, string[] displayNameSplitByWhiteSpace, 
            SearchResultItemType type)
        {
            if (string.IsNullOrWhiteSpace(title))
                title = String.Empty;

            if (string.IsNullOrWhiteSpace(alias))
                alias = String.Empty;

            Id = id;
            ImageSource = imageSource;
            Title = title;
            Alias = alias;
            Jid = jid;
            Type = type;

            // Tokens are the lowercased title words plus the whole lowercased title; the jid and
            // the supplied name words are added unchanged, and duplicates are kept. E.g. title
            // "Ann Lee", no alias and jid "u1" give ann, lee, ann lee, u1. A blank title still
            // adds one empty token.
            List<string> searchableStrings = new List<string>(title.ToLower().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            searchableStrings.Add(title.ToLower());

            if (!string.IsNullOrWhiteSpace(alias))
            {
                searchableStrings.AddRange(alias.ToLower().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                searchableStrings.Add(alias.ToLower());
            }

            if (!string.IsNullOrWhiteSpace(jid))
            {
                searchableStrings.Add(jid);
            }

            if (displayNameSplitByWhiteSpace != null && displayNameSplitByWhiteSpace.Length > 0)
            {
                searchableStrings.AddRange(displayNameSplitByWhiteSpace);
            }

            SearchableStrings = searchableStrings.ToArray();
        }

        #endregion
    }
}
