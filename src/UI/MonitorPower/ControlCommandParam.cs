namespace lordaTra.UI.MonitorPower {

    /// <summary>
    /// ControlCommand クラスメソッドの Param 値
    /// </summary>
    public enum ControlCommandParam {
        /// <summary>
        /// Clear is 0, so an unset parameter means Clear, not ON.
        /// </summary>
        Clear,      // Clear
        ON,         // prgON
        OFF,        // prgOFF
    };

}
