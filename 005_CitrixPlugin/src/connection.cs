/*
 * Holds the settings of one connection and prepares them for the action chosen on the command
 * line. Create starts from empty settings, edit and launch load them from the given path, and save
 * writes back to that same path. Create and edit both start with saving disabled.
 */
using System.Windows;

namespace CitrixPlugin
{
    public class connection
    {

        private string _ConnectionName;

        public string ConnectionName
        {
            get { return _ConnectionName; }
            set { _ConnectionName = value; } 
        }

        private settings _settings;

        public settings settings
        {
            get { return _settings; }
            set { _settings = value; }
        }
        private string iniPath;


        /// <summary>
        /// connection_name carries the file path passed in by MainWindow, which is kept in iniPath
        /// for save.
        /// </summary>
        public connection(string connection_name, actions action)
        {
            iniPath = connection_name;

            this.settings = new settings();

            if (action == actions.create)
                create(connection_name);
            else if (action == actions.edit)
                edit(connection_name);
            else if (action == actions.launch)
                launch(connection_name);
            else if (action == actions.delete)
                delete(connection_name);

        }

        public void delete(string connection_name)
        {

        }

        private void launch(string connection_name)
        {
            this.settings.Load(connection_name);

        }

        private void edit(string connection_name)
        {
            this.settings.Load(connection_name);
            this.settings.saveEnabled = false;
        }

        private void create(string connection_name)
        {
            this.settings = new settings();
            this.settings.saveEnabled = false;
        }

        public void save()
        {
            this.settings.write(iniPath);
        }

        /// <summary>
        /// Delegates to settings, keyed by its stored connection name rather than by iniPath.
        /// </summary>
        public string getConnectionFile()
        {
            return this.settings.getConnectionFile(this.settings.connectionName);
        }
    }

}
