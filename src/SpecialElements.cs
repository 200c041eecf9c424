namespace DataTrek
{
    /// <summary>
    /// Indexes into MainWindow's list of special elements, by the part each image plays in the
    /// database and binary socket missions.
    /// </summary>
    public enum specialElements
    {
        networkScanner = 2,
        databaseScanner = 54,
        planetsDB = 55,
        planetsScanner = 56,
        routesDB = 57,
        routesScanner = 58,
        shipTravel = 59,
        kel1 = 60,
        kel2 = 61,
        kel3 = 62,
        planet1 = 64
    }

    /// <summary>
    /// Indexes into MainWindow's list of special elements for the text socket missions, named
    /// after their images.
    /// </summary>
    public enum SpecialElement
    {
        Ship4 = 3,
        ShipSmoke = 4,
        Panel = 5,
        PanelDial = 6,
        // The first of eight lights, one for each dial position 0..7.
        PanelLight0 = 7,
        PanelLevelers = 15,
        PanelLeveler1 = 28,
        PanelLeveler2 = 29,
        PanelLeveler3 = 30,
        PanelLeveler4 = 31
    }
}
