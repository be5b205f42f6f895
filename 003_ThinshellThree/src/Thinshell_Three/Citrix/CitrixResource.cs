using System;
using System.ComponentModel;

namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// An application or desktop that a StoreFront store publishes. Its id is the resource's title; two resources
    /// with the same id are the same resource.
    /// </summary>
    public class CitrixResource : INotifyPropertyChanged
    {
        private string _id;
        private byte[] _imageData;

        public string id
        {
            get { return _id; }
            set { _id = value; NotifyPropertyChanged("id"); }
        }
        /// <summary>
        /// The last id the auto-launch list accepted, to go back to when an edit is refused.
        /// </summary>
        public string oldId { get; set; }
        /// <summary>
        /// The ICA file that launches the resource, once it has been fetched.
        /// </summary>
        public string icaData { get; set; }
        public string icaURL { get; set; }
        public string imageURL { get; set; }
        public string iconURL { get; set; }
        public string publisherResourceId { get; set; }
        public bool showDesktopViewerToolbar { get; set; }
        public byte[] imageData
        {
            get { return _imageData; }
            set { _imageData = value; NotifyPropertyChanged("imageData"); }
        }
        public bool IsResourceAvailable { get; set; }

        public CitrixResource()
        {
        }

        public CitrixResource(string id)
        {
            _id = id;
            oldId = id;
        }

        public CitrixResource(CitrixResource other)
        {
            _id = other.id;
            oldId = other.oldId;
            icaData = other.icaData;
            icaURL = other.icaURL;
            imageURL = other.imageURL;
            iconURL = other.iconURL;
            publisherResourceId = other.publisherResourceId;
            showDesktopViewerToolbar = other.showDesktopViewerToolbar;
            _imageData = other.imageData;
            IsResourceAvailable = other.IsResourceAvailable;
        }

        public override bool Equals(object obj)
        {
            CitrixResource other = obj as CitrixResource;
            return other != null && string.Equals(_id, other.id);
        }

        public override int GetHashCode()
        {
            return _id == null ? 0 : _id.GetHashCode();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class CitrixResourceEventArgs : EventArgs
    {
        public CitrixResource resource { get; private set; }

        public CitrixResourceEventArgs(CitrixResource resource)
        {
            this.resource = resource;
        }
    }
}
