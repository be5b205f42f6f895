namespace CynoTecRDP
{
    /// <summary>
    /// The type letter of an .rdp option: i integer, s string, b boolean.
    /// </summary>
    public enum ConnectionOptionValueType
    {
        i,
        s,
        b
    }

    /// <summary>
    /// One option the admin adds to a connection beyond the built-in ones. The .rdp and the profile hold it as
    /// xString:vString:yString, that is key:type:value.
    /// </summary>
    public class CustomOption
    {
        public string xString { get; set; }
        public string vString { get; set; }
        public string yString { get; set; }

        /// <summary>
        /// Lets the options grid add a row.
        /// </summary>
        public CustomOption()
        {
        }

        public CustomOption(string key, string value, string type)
        {
            xString = key;
            yString = value;
            vString = type;
        }
    }
}
