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
    /// keyString:typeString:valueString, that is key:type:value.
    /// </summary>
    public class CustomOption
    {
        public string keyString { get; set; }
        public string typeString { get; set; }
        public string valueString { get; set; }

        /// <summary>
        /// Lets the options grid add a row.
        /// </summary>
        public CustomOption()
        {
        }

        public CustomOption(string key, string value, string type)
        {
            keyString = key;
            valueString = value;
            typeString = type;
        }
    }
}
