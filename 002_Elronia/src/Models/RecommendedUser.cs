/*
 * Extends a contact with a single Description line that explains why the person is recommended.
 * MutualContact, Email and Location each overwrite Description when given a usable value, so
 * whichever of them was assigned last wins. Location accepts either "kind;place" or a bare number
 * read as a distance, which FormatDistanceDescription rounds into a localized range.
 */
using System;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.Models
{
    public class RecommendedUser : ElroniaContact
    {
        #region Fields

        private ElroniaContact _mutualContact = null;
        private string _email = string.Empty;
        private string _description = string.Empty;
        private string _location = string.Empty;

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

                // A null mutual contact keeps the existing Description.
                if (value != null)
                {
                    Description = "You both know " + value.DisplayName;
                }
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                _email = value;
                OnPropertyChanged("Email");

                // A blank email keeps the existing Description.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    Description = value;
                }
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

                if (!string.IsNullOrWhiteSpace(value))
                {
                    try
                    {
                        // The first segment picks the phrase and the second is the place, e.g.
                        // "school;Hillside" formats AppResources.StudiesAt with "Hillside". A
                        // named kind without ';' throws on parts[1], and the catch keeps the
                        // existing Description.
                        string[] parts = value.Split(';');
                        switch (parts[0].ToLower())
                        {
                            case "work":
                                Description = String.Format(AppResources.WorksNear, parts[1]);
                                break;
                            case "home":
                                Description = String.Format(AppResources.LivesNear, parts[1]);
                                break;
                            case "school":
                                Description = String.Format(AppResources.StudiesAt, parts[1]);
                                break;
                            case "frequentlyvisited":
                                Description = String.Format(AppResources.FrequentlyVisitedAt, parts[1]);
                                break;
                            case "other":
                                Description = String.Format(AppResources.LocatedNear, parts[1]);
                                break;
                            // Any other first segment is tried as a number, e.g. "350" goes to
                            // FormatDistanceDescription; text that is not a number shows "?".
                            default:
                                double distance;
                                if (double.TryParse(parts[0], out distance))
                                {
                                    FormatDistanceDescription(distance);
                                }
                                else
                                {
                                    Description = "?";
                                }
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            private set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        #endregion

        #region Constructors

        public RecommendedUser()
        {
            _mutualContact = null;
            _email = string.Empty;
            _description = string.Empty;
            _location = string.Empty;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rounds the distance up to the next 100 and picks a band. 0 gives the 100-meter text, 100
        /// to 900 is shown in meters, 1000 to 99900 is converted to whole kilometers rounded up
        /// again, and anything larger gives the over-100-km text.
        /// </summary>
        private void FormatDistanceDescription(double distance)
        {
            try
            {
                // Examples: 250 gives Ceiling(2.5)=3, so 300 meters. 1234 gives 1300, then
                // Ceiling(1.3)=2 kilometers. 99950 gives 100000, which falls to the last band.
                int distanceToRound = (int)Math.Ceiling(distance / 100.0) * 100;

                if (distanceToRound == 0)
                {
                    Description = String.Format(AppResources.DistanceWithinMeters, "100");
                }
                else if (distanceToRound > 0 && distanceToRound < 1000)
                {
                    Description = String.Format(AppResources.DistanceWithinMeters, distanceToRound);
                }
                else if (distanceToRound >= 1000 && distanceToRound < 100000)
                {
                    distanceToRound = (int)Math.Ceiling(distanceToRound / 1000.0);

                    Description = String.Format(AppResources.DistanceWithinKilometers, distanceToRound);
                }
                else
                {
                    Description = String.Format(AppResources.DistanceMoreThanKilometers, "100");
                }
            }
            catch (Exception)
            {
                // Any exception while formatting sets the placeholder "??" in place of the
                // previous text.
                Description = "??";
            }
        }

        #endregion
    }
}
