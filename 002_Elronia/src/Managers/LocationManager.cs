using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Plugin.Geolocator.Abstractions;
using Elronia.Models;
using Elronia.ViewModels;

namespace Elronia.Managers
{
    /// <summary>
    /// The user's saved addresses (home, work, ...) as stored in the database, and the last
    /// position the geolocator reported while it listens.
    /// </summary>
    public class LocationManager : BaseViewModel
    {
        /// <summary>
        /// One address for each kind of LocationType other than Unknown.
        /// </summary>
        private const int MAX_LOCATIONS_COUNT = 5;

        static LocationManager _instance = new LocationManager();

        public static LocationManager Instance { get { return _instance; } }

        ObservableCollection<Location> _locations;
        Position _lastKnownPosition;

        private LocationManager()
        {
        }

        /// <summary>
        /// Loaded from the database on first use. Adding or removing an address updates the
        /// counts bound by the pages.
        /// </summary>
        public ObservableCollection<Location> Locations
        {
            get
            {
                if (_locations == null)
                {
                    _locations = new ObservableCollection<Location>();
                    try
                    {
                        if (App.ElroniaDB != null)
                        {
                            foreach (Location location in App.ElroniaDB.GetLocations())
                            {
                                _locations.Add(location);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("LocationManager - Locations ERROR: " + ex.Message);
                    }
                    _locations.CollectionChanged += OnLocationsChanged;
                }
                return _locations;
            }
        }

        public int LocationCount { get { return Locations.Count; } }

        public string LocationCountString { get { return LocationCount.ToString(); } }

        public int MaxLocationsCount { get { return MAX_LOCATIONS_COUNT; } }

        /// <summary>
        /// Null while the geolocator is not listening.
        /// </summary>
        public Position LastKnownPosition
        {
            get { return _lastKnownPosition; }
            set
            {
                _lastKnownPosition = value;
                OnPropertyChanged(nameof(LastKnownPosition));
            }
        }

        public void PositionChanged(object sender, PositionEventArgs e)
        {
            LastKnownPosition = e.Position;
        }

        public void PositionError(object sender, PositionErrorEventArgs e)
        {
            LogManager.Instance.Log("LocationManager - PositionError: " + e.Error);
        }

        void OnLocationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(LocationCount));
            OnPropertyChanged(nameof(LocationCountString));
        }
    }
}
