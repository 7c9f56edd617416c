/*
 * Holds a project's creation and modification metadata plus an explanatory text. The values are
 * set only by the constructors and exposed through read-only properties. One constructor reads
 * everything from a database object through DBServer helpers. The others stamp the current user,
 * machine and time, or take values from the caller, and fill the creation side, the modification
 * side or both. Any side a constructor does not fill keeps its field initializers.
 */
namespace braraVia.StadtCAD
{

    /// <summary>
    /// Projektinformationen, Infosatz ergaenzend zur Infotabelle
    /// </summary>
    public class ProjectInfos
    {
        #region Properties

        /// <summary>
        /// Erzeugungszeitpunkt
        /// </summary>
        public System.DateTime Created
        {
            get { return _Created; }
        }

        /// <summary>
        /// Erzeuger (User Id)
        /// </summary>
        public string CreatedByUser
        {
            get { return _CreatedByUser; }
        }

        /// <summary>
        /// Erzeuger (Workstation Id)
        /// </summary>
        public string CreatedByWorkstation
        {
            get { return _CreatedByWorkstation; }
        }

        /// <summary>
        /// Aenderungszeitpunkt
        /// </summary>
        public System.DateTime Modified
        {
            get { return _Modified; }
        }

        /// <summary>
        /// Bearbeiter (User Id)
        /// </summary>
        public string ModifiedByUser
        {
            get { return _ModifiedByUser; }
        }

        /// <summary>
        /// Bearbeiter (Workstation Id)
        /// </summary>
        public string ModifiedByWorkstation
        {
            get { return _ModifiedByWorkstation; }
        }

        /// <summary>
        /// Erlaeuterungstext zum Projekt
        /// </summary>
        public string Text
        {
            get { return _Text; }
        }

        #endregion Properties

        #region Private members

        /// <summary>
        /// These initializers are the fallback for every constructor that fills only one side:
        /// strings stay empty rather than null, and dates stay at default(DateTime), 0001-01-01
        /// 00:00.
        /// </summary>
        private System.DateTime _Created = new System.DateTime();
        private string _CreatedByUser = "";
        private string _CreatedByWorkstation = "";
        private System.DateTime _Modified = new System.DateTime();
        private string _ModifiedByUser = "";
        private string _ModifiedByWorkstation = "";
        private string _Text = "";

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Bestehende Projektinfos
        /// </summary>
        public ProjectInfos(object DbObj)
        {
            // Each timestamp is requested from DBServer with two column names, FIRSTWRITE with
            // FIRSTTIME here and LASTWRITE with LASTTIME below, while user and workstation come
            // from their own single columns.
            _Created = DBServer.ToDateTime(DbObj, "FIRSTWRITE", "FIRSTTIME");
            _CreatedByUser = DBServer.ToString(DbObj, "ERZ_NAME");
            _CreatedByWorkstation = DBServer.ToString(DbObj, "ERZEUGER");
            _Modified = DBServer.ToDateTime(DbObj, "LASTWRITE", "LASTTIME");
            _ModifiedByUser = DBServer.ToString(DbObj, "BEARB_NAME");
            _ModifiedByWorkstation = DBServer.ToString(DbObj, "BEARBEITER");
            _Text = DBServer.ToString(DbObj, "INFO");
        }

        /// <summary>
        /// Neue oder zu aendernde Projektinfos
        /// </summary>
        public ProjectInfos(bool isNew)
        {
            // Only one side is stamped: with isNew true the modification fields keep their
            // defaults, with false the creation fields do, and Text stays empty either way.
            if (isNew)
            {
                _Created = System.DateTime.Now;
                _CreatedByUser = System.Environment.UserName;
                _CreatedByWorkstation = System.Environment.MachineName;
            }
            else
            {
                _Modified = System.DateTime.Now;
                _ModifiedByUser = System.Environment.UserName;
                _ModifiedByWorkstation = System.Environment.MachineName;
            }

        }

        public ProjectInfos()
        {
            // Unlike the bool constructor, this uses Today, the current date at midnight, so
            // Created carries no time of day; the modification fields and Text keep their
            // defaults.
            _Created = System.DateTime.Today;
            _CreatedByUser = System.Environment.UserName;
            _CreatedByWorkstation = System.Environment.MachineName;

        }

        /// <summary>
        /// Neue oder zu aendernde Projektinfos
        /// </summary>
        public ProjectInfos(System.DateTime New, string NewName, string NewMachine, string NewText = "", bool isNew = false)
        {
            // Because isNew defaults to false, a call with only three or four arguments fills the
            // modification side: new ProjectInfos(t, "u", "m") sets Modified to t and leaves
            // Created at default(DateTime).
            if (isNew)
            {
                _Created = New;
                _CreatedByUser = NewName;
                _CreatedByWorkstation = NewMachine;
            }
            else
            {
                _Modified = New;
                _ModifiedByUser = NewName;
                _ModifiedByWorkstation = NewMachine;
            }
            _Text = NewText;
        }

        /// <summary>
        /// Neue oder zu aendernde Projektinfos
        /// </summary>
        public ProjectInfos(System.DateTime New, string NewName, string NewMachine, System.DateTime Mod, string ModName, string ModMachine, string ModText)
        {
            // Fills every field from the arguments as given, with ModText becoming the project
            // text.
            _Created = New;
            _CreatedByUser = NewName;
            _CreatedByWorkstation = NewMachine;
            _Modified = Mod;
            _ModifiedByUser = ModName;
            _ModifiedByWorkstation = ModMachine;
            _Text = ModText;

        }

        #endregion Constructors
    }
}
