namespace lordaTra.UI.RealTime {

    /// <summary>
    /// MediaPlayer プロパティ PlayStatus 値
    /// </summary>
    public enum PlayStatus { Play, Stop}; 
}
