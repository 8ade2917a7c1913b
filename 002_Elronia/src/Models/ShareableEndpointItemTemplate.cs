/*
 * Wraps a ShareableEndpoint with a ShareableEndpointType and header text as one list entry; each
 * raises a change notification when set, and the class holds no logic of its own.
 */
using System;

namespace Elronia.Models
{
    public class ShareableEndpointItemTemplate : BaseModel
    {
        #region Fields

        private ShareableEndpoint _item = null;
        /// <summary>
        /// Not initialized, so it starts at the enum's zero value until Type is assigned.
        /// </summary>
        private ShareableEndpointType _type;
        private string _headerText = null;

        #endregion

        #region Properties

        public ShareableEndpoint Item
        {
            get
            {
                return _item;
            }
            set
            {
                _item = value;
                OnPropertyChanged("Item");
            }
        }

        public ShareableEndpointType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        public string HeaderText
        {
            get
            {
                return _headerText;
            }
            set
            {
                _headerText = value;
                OnPropertyChanged("HeaderText");
            }
        }

        #endregion
    }
}
