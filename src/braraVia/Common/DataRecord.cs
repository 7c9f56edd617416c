using System;
using System.Collections.Generic;
using System.Data;

namespace braraVia.Common
{
    /// <summary>Ein Datensatz: Feldname und Wert</summary>
    public class DataRecord : SortedList<string, object>
    {
        /// <summary>Kennung des Datensatzes, z. B. des Objekts, aus dem er stammt</summary>
        public long Id { get; set; }

        /// <summary>Tabelle, in die der Datensatz gehört</summary>
        public string Table { get; set; }
    }

    /// <summary>Datensätze, z. B. eines Datenlesers</summary>
    public class DataRecords : List<DataRecord>
    {
        public DataRecords() { }

        /// <summary>Liest alle Zeilen des Datenlesers</summary>
        public DataRecords(IDataReader oReader)
        {
            // This reads the reader to its end but does not close it. Id and Table stay unset.
            while (oReader.Read())
            {
                // Fields are keyed by column name and sorted by it, not kept in reader order. A
                // repeated column name keeps only its last value.
                DataRecord oRec = new DataRecord();
                for (int i = 0; i < oReader.FieldCount; i++)
                    oRec[oReader.GetName(i)] = oReader.GetValue(i);
                Add(oRec);
            }
        }
    }
}
