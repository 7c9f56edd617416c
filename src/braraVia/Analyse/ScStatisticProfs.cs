/*
 * Keeps statistic profiles identified by their Id string and offers add, lookup and removal by
 * that id. Adding through Add(string) never creates a second profile with the same id.
 */
using System.Linq;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.Analyse
{
    //============================================================================
    public class ScStatisticProfs : List<ScStatisticProf>
    {
        //--------------------------------------------------------------------------
        public bool Add(string ProfID)
        {
            // An existing id makes it return false and add nothing.
            if (!Exists(ProfID))
            {
                this.Add(new ScStatisticProf(ProfID));
                return true;
            }
            else return false;
        }

        //--------------------------------------------------------------------------
        public bool Exists(string ProfID)
        {
            return Find(ProfID) != null;
        }
        
        //--------------------------------------------------------------------------
        public ScStatisticProf Find(string ProfID)
        {
           // Linear search with ordinal string equality; returns null when absent.
           return this.Where(oProf => oProf.Id == ProfID).FirstOrDefault();
        }

        //--------------------------------------------------------------------------
        public  bool Remove(string ProfID)
        {
            // Removes only the first profile with that id and reports whether one was found.
            ScStatisticProf oProf = Find(ProfID);
            if (oProf != null)
            {
                Remove(oProf);
                oProf = null;
                return true;
            }
            else
                return false;
        }
    }
}
