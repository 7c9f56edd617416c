/*
 * Pairs a project name with its display position in a list of recent projects; both are fixed at
 * construction and read through get-only properties.
 */
namespace braraVia.StadtCAD
{
    /// <summary>
    /// Projektliste
    /// </summary>
    public class RecentProject
    {
        #region Properties

        /// <summary>
        /// Projektname
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }


        /// <summary>
        /// Anzeigeposition
        /// </summary>
        public int Position
        {
            get { return _Position; }
        }

        #endregion Properties

        #region Private members

        private string _Name = "";
        private int _Position = 0;

        #endregion Private members

        #region Constructors

        public RecentProject(int nPosition, string sName)
        {
            // Trim strips surrounding whitespace, so "  Plan A " is stored as "Plan A"; a null
            // name throws NullReferenceException here, while the position is stored as passed.
            _Name = sName.Trim();
            _Position = nPosition;
        }

        #endregion Constructors
    }
}
