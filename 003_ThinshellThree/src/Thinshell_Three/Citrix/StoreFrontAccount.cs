namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// Represents a StoreFront account
    /// </summary>
    public class StoreFrontAccount
    {
        /// <summary>
        /// Plain data holder for one account. The wizard reads only address from it, as the
        /// selected host.
        /// </summary>
        private string _name;
        private string _id;
        private string _address;

        /// <summary>
        /// Gets or Sets name of the account
        /// </summary>
        public string name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// Gets or Sets id of the account
        /// </summary>
        public string id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// Gets or Sets the address of the account
        /// </summary>
        public string address
        {
            get { return this._address; }
            set { this._address = value; }
        }

        /// <summary>
        /// Constructor for object with default values
        /// </summary>
        public StoreFrontAccount()
        {
            // All three fields start as empty strings rather than null.
            this.id = "";
            this.name = "";
            this.address = "";
        }

        /// <summary>
        /// Constructor for object with values already entered
        /// </summary>
        /// <param name="id">id of the account</param>
        /// <param name="name">name of the account</param>
        /// <param name="address">address of the account</param>
        public StoreFrontAccount(string id, string name, string address)
        {
            // Values are stored as given; a null argument is kept as null.
            this.id = id;
            this.name = name;
            this.address = address;
        }
    }
}
