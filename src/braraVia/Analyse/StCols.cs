namespace braraVia.Analyse
{
    //============================================================================
    /// <summary>Die Spalten der Details der Statistik (Spaltennummer ab 1, wie sie sortiert werden; 0: nicht sortiert)</summary>
    public enum StCols
    {
        /// <summary>
        /// Numbering starts at 1 so that 0 can mean "not sorted". Every later member follows on
        /// from the one before, so inserting a member shifts all column numbers after it.
        /// </summary>
        Profil_ID = 1,
        Schlüssel,
        Handle,
        TypIst,
        TypSoll,
        Typus,
        TypusSpez,
        Laenge,
        Flaeche,
        Layer,
        AnzPkte,
        GültigPoly,
        Ebene,
        Block,
        Objektname,
        SchlüsselSichtbar,
        Profil,
        Attribut,
        AreaReal,
        AnzInseln,
        AnzIdentische,
        StrIslands,
        StrIdentical
    }
}
