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
    /// Indexes into MainWindow's list of special elements, by the part each image plays in the
    /// text socket missions.
    /// </summary>
    public enum SpecialElement
    {
        PanelDoorOldLock = 3,
        RoboAvatarDataSphere = 4,
        PointGhost = 5,
        DialGhost = 6,
        // The first of eight lights, one for each dial position 0..7.
        SocketEncodingButtonRight50 = 7,
        CloseupRemote = 15,
        LEDGreen0 = 28,
        LEDGreen1 = 29,
        LEDGreen2 = 30,
        LEDGreen3 = 31
    }
}
