/*
 * Extends a contact with the mutual contact linking it to the user and a location string, and
 * turns that location into a localized sentence for display. Setting Location stores the raw text
 * and then passes it to LocationPretty's private setter, which does the parsing.
 */
using System;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.Models
{
    public class RecommendedContact : ElroniaContact
    {
        #region Fields

        private ElroniaContact _mutualContact = null;
        private string _location = string.Empty;
        private string _locationPretty = string.Empty;

        #endregion
        #region Properties

        public ElroniaContact MutualContact
        {
            get
            {
                return _mutualContact;
            }

            set
            {
                _mutualContact = value;
                OnPropertyChanged("MutualContact");
            }
        }

        public string Location
        {
            get
            {
                return _location;
            }

            set
            {
                _location = value;
                OnPropertyChanged("Location");
                // Deriving here keeps LocationPretty in step with every Location assignment; it is
                // not a separate input.
                LocationPretty = value;
            }
        }

        public string LocationPretty
        {
            get
            {
                return _locationPretty;
            }

            // Expects "kind;place", e.g. "home;Central" gives AppResources.LivesNear formatted
            // with "Central", and the kind is matched case-insensitively. A null value, an unknown
            // kind, or a value with no ';' (parts[1] then throws and the exception is swallowed)
            // keeps the previous text and raises no notification.
            private set
            {
                if (value == null)
                    return;

                try
                {
                    string[] parts = value.Split(';');
                    switch (parts[0].ToLower())
                    {
                        case "work":
                            _locationPretty = String.Format(AppResources.WorksNear, parts[1]);
                            OnPropertyChanged("LocationPretty");
                            break;
                        case "home":
                            _locationPretty = String.Format(AppResources.LivesNear, parts[1]);
                            OnPropertyChanged("LocationPretty");
                            break;
                        case "school":
                            _locationPretty = String.Format(AppResources.StudiesAt, parts[1]);
                            OnPropertyChanged("LocationPretty");
                            break;
                        case "frequentlyvisited":
                            _locationPretty = String.Format(AppResources.FrequentlyVisitedAt, parts[1]);
                            OnPropertyChanged("LocationPretty");
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Resets the fields to the same values their initializers already give.
        /// </summary>
        public RecommendedContact()
        {
            _mutualContact = null;
            _location = string.Empty;
            _locationPretty = string.Empty;
        }

        #endregion
    }
}
