using System.Windows;
using System.Windows.Media;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// SessionInfoChangedEventArgs object to represent the arguemtents to the event when a LogSession is loaded from a 
    /// row file to a custom app.
    /// </summary>
    public class SessionInfoChangedEventArgs : System.EventArgs
    {
        #region Fields

        /// <summary>
        /// The name of the session.
        /// </summary>
        string sessionName;

        /// <summary>
        /// The title of the session.
        /// </summary>
        string sessionTitle;

        /// <summary>
        /// The Colour of the sessions.
        /// </summary>
        Color sessionColor;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionInfoChangedEventArgs"/> class.
        /// </summary>
        /// <param name="sessionName">Name of the session.</param>
        /// <param name="sessionTitle">Title of the session.</param>
        /// <param name="sessionColor">Colour of the session.</param>
        public SessionInfoChangedEventArgs(string sessionName, string sessionTitle, Color sessionColor)
        {
            // The values are stored as given with no null check, and the arguments cannot change
            // after construction because there are no setters.
            this.sessionName = sessionName;
            this.sessionTitle = sessionTitle;
            // Color is a value type, so this keeps a copy. Later changes to the caller's variable
            // do not reach handlers.
            this.sessionColor = sessionColor;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the session.
        /// </summary>
        /// <value>
        /// The name of the session.
        /// </value>
        public string SessionName
        {
            get { return sessionName; }
        }

        /// <summary>
        /// Gets the title of the session.
        /// </summary>
        /// <value>
        /// The title of the session.
        /// </value>
        public string SessionTitle
        {
            get { return sessionTitle; }
        }

        /// <summary>
        /// Gets the color of the session.
        /// </summary>
        /// <value>
        /// The color of the session.
        /// </value>
        public Color SessionColor
        {
            get { return sessionColor; }
        }
        #endregion
    }

    /// <summary>
    /// SessionRemovedFromPluginEventArgs.
    /// </summary>
    public class SessionRemovedFromPluginEventArgs : System.EventArgs
    {
        #region Methods

        private string sessionName;
        private bool isFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionRemovedFromPluginEventArgs"/> class.
        /// </summary>
        /// <param name="sessionname">the session Name.</param>
        /// <param name="isFile">if true if a file.</param>
        public SessionRemovedFromPluginEventArgs(string sessionname, bool isFile)
        {
            // The name is kept as passed. Handlers match on it, so it should be the same name the
            // session was added under.
            sessionName = sessionname;
            // The flag is stored unchanged for handlers to read through IsFile.
            this.isFile = isFile;
        }
        #endregion 

        #region Properties

        /// <summary>
        /// Gets the name of the session.
        /// </summary>
        /// <value>
        /// The name of the session.
        /// </value>
        public string SessionName
        {
            get { return sessionName; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="SessionRemovedFromPluginEventArgs"/> is a file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if file; otherwise, <c>false</c>.
        /// </value>
        public bool IsFile
        {
            get { return isFile; }
        }
        #endregion
    }
}
