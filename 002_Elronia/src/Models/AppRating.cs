/*
 * Stores whether the user has rated the app and the timestamp of the last review request as an
 * SQLite row with an auto-incremented Id; both setters raise a change notification through
 * BaseModel.
 */
using SQLite;

namespace Elronia.Models
{
    public class AppRating : BaseModel
    {
        private long _lastRequestReviewTimestamp;
        private bool _didRate;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public long LastRequestReviewTimestamp
        {
            get { return _lastRequestReviewTimestamp; }
            set
            {
                _lastRequestReviewTimestamp = value;
                OnPropertyChanged("LastRequestReviewTimestamp");
            }
        }

        public bool DidRate
        {
            get { return _didRate; }
            set
            {
                _didRate = value;
                OnPropertyChanged("DidRate");
            }
        }
    }
}
