using System;
using System.Windows;
using System.Windows.Controls;

namespace Thinshell_Three
{
    /// <summary>
    /// Edit group user dialog used to edit existing users
    /// </summary>
    public partial class EditUserDialog : Window
    {
        /// <summary>
        /// Custom Routed Event
        /// </summary>
        public static readonly RoutedEvent GroupUserEditEvent = EventManager.RegisterRoutedEvent("GroupEditUser", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditUserDialog));
        
        /// <summary>
        /// Allow the application to subscribe to CustomRouteEvents 
        /// </summary>
        public event RoutedEventHandler GroupEditUser
        {
            // Handlers attach to the bubbling routed event registered above.
            add { AddHandler(GroupUserEditEvent, value); }
            remove { RemoveHandler(GroupUserEditEvent, value); }
        }

        /// <summary>
        /// Stores the original name of the user
        /// </summary>
        public string originalName { get; set; }

        /// <summary>
        /// Stores the new edited name of the user
        /// </summary>
        public string newName { get; set; }

        /// <summary>
        /// Default constructor for the class
        /// </summary>
        public EditUserDialog()
        {
            // With no current name, originalName stays null. OK then compares against an empty
            // string.
            InitializeComponent();
            originalName = null;
        }

        /// <summary>
        /// Constructor which takes a string for the current name
        /// </summary>
        /// <param name="currentName">Currnent name</param>
        public EditUserDialog(string currentName)
        {
            InitializeComponent();
            originalName = currentName;

            // The box starts with the current name, so OK without editing counts as unchanged.
            NameTextBox.Text = currentName;
        }

        /// <summary>
        /// Closes the edit group user dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset, so ShowDialog returns false.
            Close();
        }

        /// <summary>
        /// If the user name is valid and changed, stores the new name and confirms the dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // A name is accepted only if it is non-blank after trimming and differs from the
            // original ignoring case. For example, "bob " against "Bob" counts as unchanged.
            // Otherwise the dialog closes with newName left as it was and no true result.
            if (NameTextBox != null && NameTextBox.Text.Trim() != "" && NameTextBox.Text.Trim().ToLower() != (this.originalName ?? "").ToLower())
            {
                //Store the new name
                newName = NameTextBox.Text.Trim();
                this.DialogResult = true;
            }
            Close();
        }
    }
}
