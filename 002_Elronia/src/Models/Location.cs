using SQLite;

namespace Elronia.Models
{
    /// <summary>
    /// An address the user saved (home, work, ...), stored locally and on the server.
    /// </summary>
    public class Location : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        private string _baiduName = string.Empty;
        public string BaiduName
        {
            get { return _baiduName; }
            set { _baiduName = value; OnPropertyChanged(nameof(BaiduName)); }
        }

        public string Description { get; set; } = string.Empty;

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// The LocationType as a number.
        /// </summary>
        public int Type { get; set; }

        [Ignore]
        public LocationType LocType
        {
            get { return (LocationType)Type; }
        }

        public bool IsVerified { get; set; }

        public bool IsSavedOnServer { get; set; }

        public bool IsMarkedForDeletion { get; set; }
    }
}
