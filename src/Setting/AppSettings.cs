/*
 * Holds the application's window layout (window position and sizes, plus pane heights and widths
 * for several windows) as nullable values serialized to XML, and an IsAdmin flag that is not
 * serialized. Every nullable value starts as null, so null means "nothing saved yet" and can be
 * told apart from a stored zero. The constructor reads the flag from the registry, so each new
 * instance, loaded or default, carries it. SettingsManager loads and saves this class under
 * FileName.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Xml.Serialization;

namespace lordaTra.Setting
{
    public class AppSettings
    {
        #region Public Property

        /// <summary>
        /// 管理権限の有無
        /// </summary>
        [XmlIgnore]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// 上部ウィンドウ位置座標
        /// </summary>
        [XmlElement("WindowPosition")]
        public Nullable<Point> WindowPosition { get; set; }

        #region RealtimeWindow

        /// <summary>
        /// Size and pane dimensions for the realtime window; each stays null until a value is
        /// stored.
        /// </summary>
        [XmlElement("RealtimeWindowSize")]
        public Nullable<Size> RealTimeWindowSize { get; set; }
        [XmlElement("RT_TopAreaHeight")]
        public Nullable<double> RT_TopAreaHeight { get; set; }
        [XmlElement("RT_BottomAreaHeight")]
        public Nullable<double> RT_BottomAreaHeight { get; set; }
        [XmlElement("RT_ChildTopAreaHeight")]
        public Nullable<double> RT_ChildTopAreaHeight { get; set; }
        [XmlElement("RT_ChildBottomAreaHeight")]
        public Nullable<double> RT_ChildBottomAreaHeight { get; set; }
        [XmlElement("RT_ChildLeftAreaWidth")]
        public Nullable<double> RT_ChildLeftAreaWidth { get; set; }
        [XmlElement("RT_ChildRightAreaWidth")]
        public Nullable<double> RT_ChildRightAreaWidth { get; set; }

        #endregion

        #region MonitorWindow

        /// <summary>
        /// Size and pane dimensions for the monitor window; null until stored.
        /// </summary>
        [XmlElement("MonitorWindowSize")]
        public Nullable<Size> MonitorWindowSize { get; set; }
        [XmlElement("MO_ChildTopAreaHeight")]
        public Nullable<double> MO_ChildTopAreaHeight { get; set; }
        [XmlElement("MO_ChildBottomAreaHeight")]
        public Nullable<double> MO_ChildBottomAreaHeight { get; set; }
        [XmlElement("MO_ChildLeftAreaWidth")]
        public Nullable<double> MO_ChildLeftAreaWidth { get; set; }
        [XmlElement("MO_ChildRightAreaWidth")]
        public Nullable<double> MO_ChildRightAreaWidth { get; set; }

        #endregion

        #region ManagementWindow

        /// <summary>
        /// Size and pane heights for the management window; null until stored.
        /// </summary>
        [XmlElement("ManagementWindowSize")]
        public Nullable<Size> ManagementWindowSize { get; set; }
        [XmlElement("MA_DEV_TopAreaHeight")]
        public Nullable<double> MA_DEV_TopAreaHeight { get; set; }
        [XmlElement("MA_DEV_BottomAreaHeight")]
        public Nullable<double> MA_DEV_BottomAreaHeight { get; set; }

        #endregion

        #region AddGroupWindow

        [XmlElement("AddGroupWindowSize")]
        public Nullable<Size> AddGroupWindowSize { get; set; }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AppSettings()
        {
            // Only the position and the window sizes are set here; the double? pane values are
            // already null by default.
            this.WindowPosition = null;
            this.RealTimeWindowSize = null;
            this.MonitorWindowSize = null;
            this.ManagementWindowSize = null;
            this.AddGroupWindowSize = null;

            // The registry read runs on every construction, including the fallback instances
            // SettingsManager builds when loading fails.
            this.LoadAthority();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 管理者権限を確認する
        /// </summary>
        private void LoadAthority()
        {
            // Any failure during the lookup, from registry access to a missing value, ends in the
            // catch and leaves IsAdmin false.
            try
            {
                byte AuthorityFlag = 0;
                string keyPath = @"SOFTWARE\GARLATIX\garlatix Media Transporter E model";
                string keyName = @"Administrator";
                // Opens the 64-bit view of HKEY_LOCAL_MACHINE, so a 32-bit process reads the same
                // key a 64-bit one would.
                var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (rootKey != null)
                {
                    // OpenSubKey returns null when the key is absent; AuthorityFlag then stays 0
                    // and the result is false.
                    var dataKey = rootKey.OpenSubKey(keyPath);
                    if (dataKey != null)
                    {
                        // Only the first byte of the stored value counts. If the value is missing,
                        // GetValue gives null and the cast and index throw into the catch.
                        AuthorityFlag = ((byte[])dataKey.GetValue(keyName))[0];
                        dataKey.Close();
                    }

                    rootKey.Close();
                }
                // Only a first byte of exactly 1 grants admin; 0, 2 or any other value gives
                // false.
                this.IsAdmin = (AuthorityFlag == 1) ? true : false;
            }
            catch (Exception e)
            {
                // The error is only written to the console and the flag falls back to false.
                System.Console.WriteLine(e.Message);
                this.IsAdmin = false;
            }
        }
        #endregion

        /// <summary>
        /// Joined with SettingsManager.GetProductDirectory to form the full save and load path.
        /// </summary>
        public static string FileName = "AppSettings.dat";
    }
}
