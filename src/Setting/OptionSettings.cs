/*
 * Holds communication options and a password string, serialized to XML and saved by
 * SettingsManager. The constructor's defaults apply whenever no saved file can be loaded.
 */
using Garlatix;
using System;
using System.IO;
using System.Xml.Serialization;

namespace lordaTra.Setting
{
    public class OptionSettings
    {
        [XmlElement("Password")]
        public string Password { get; set; }

        /// <summary>
        /// 通信タイムアウト値(単位：秒)
        /// </summary>
        [XmlElement("CommunicationTimeout")]
        public int CommunicationTimeout { get; set; }

        /// <summary>
        /// 通信リトライカウント数
        /// </summary>
        [XmlElement("CommunicationRetryCount")]
        public int CommunicationRetryCount { get; set; }

        /// <summary>
        /// 通信リトライインターバル(単位：秒)
        /// </summary>
        [XmlElement("CommunicationRetryInterval")]
        public int CommunicationRetryInterval { get; set; }
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OptionSettings()
        {
            // Defaults: timeout 30 seconds, retry interval 30 seconds, 3 retries. Password starts
            // empty, not null.
            this.Password = string.Empty;
            this.CommunicationTimeout = 30;
            this.CommunicationRetryInterval = 30;
            this.CommunicationRetryCount = 3;
        }

        public static string GetFilePath()
        {
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // Builds the same folder as SettingsManager.GetProductDirectory, with FileName
            // appended; the two paths must agree.
            return Path.Combine(appDataPath, "garlatix", "garlatix Media Transporter E model", OptionSettings.FileName);
        }

        public static string FileName = "OptionSettings.dat";
    }
}
