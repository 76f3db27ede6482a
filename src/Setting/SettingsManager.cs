/*
 * Owns one AppSettings and one OptionSettings, created on first use of Instance. Construction
 * reads each file, decodes it with Decrypt and deserializes it through XmlHelper. Any failure
 * falls back to a freshly constructed settings object. Callers change the shared objects through
 * the AppSettings and OptionSettings properties. SaveSettings then serializes each object, encodes
 * it with Encrypt and overwrites its file in the product directory. Nothing is reloaded after
 * construction, so changes made on disk by others are not seen while the instance lives.
 */
using System;
using System.IO;
using Garlatix;
using System.Windows;

namespace lordaTra.Setting
{
    public sealed class SettingsManager
    {
        #region Variable

        /// <summary>
        /// The single shared manager, created lazily by Instance.
        /// </summary>
        private static SettingsManager _instance;

        private AppSettings _appSettings;
        private OptionSettings _opSettings;

        #endregion

        #region Public Property

        public static SettingsManager Instance
        {
            get
            {
                // The first read constructs the manager, which reads both files from disk. Later
                // reads return the same object.
                if (_instance == null)
                {
                    _instance = new SettingsManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// アプリケーション設定
        /// </summary>
        public AppSettings AppSettings
        {
            // Returns the loaded object itself; changes made through it are what SaveAppSettings
            // writes.
            get { return _appSettings; }
        }

        /// <summary>
        /// オプション設定
        /// </summary>
        public OptionSettings OptionSettings
        {
            // Returns the loaded object itself; changes made through it are what
            // SaveOptionSettings writes.
            get { return _opSettings; }
        }

        #endregion

        #region Constructor

        private SettingsManager()
        {
            // Each load returns a usable object even when its file is missing or unreadable, so
            // neither field is left null.
            _appSettings = this.LoadAppSettings();
            _opSettings = this.LoadOptionSettings();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 製品の設定ディレクトリパスを返す
        /// </summary>
        /// <returns>
        /// 設定ディレクトリパス
        /// </returns>
        public string GetProductDirectory()
        {
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // ApplicationData\garlatix\garlatix Media Transporter E model.
            // OptionSettings.GetFilePath builds the same folder on its own, so both must stay in
            // step.
            return Path.Combine(appDataPath, "garlatix", "garlatix Media Transporter E model");
        }

        /// <summary>
        /// 設定を全て保存する
        /// </summary>
        /// <returns>
        /// 正常に保存された時は true 異常が検出された時は false
        /// </returns>
        public bool SaveSettings()
        {
            // Both saves always run, even if the first fails. The result is false if either one
            // fails.
            var isSave = true;

            if (!this.SaveAppSettings())
            {
                isSave = false;
            }

            if (!this.SaveOptionSettings())
            {
                isSave = false;
            }

            return isSave;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// アプリケーション設定を保存する
        /// </summary>
        /// <returns>
        /// 正常に保存された時は true 異常が検出された時は false
        /// </returns>
        private bool SaveAppSettings()
        {
            // The file sits directly in the product directory, so dir below is that directory.
            var path = Path.Combine(this.GetProductDirectory(), AppSettings.FileName);

            try
            {
                var dir = Path.GetDirectoryName(path);
                // Creates the directory on first save; CreateDirectory also creates any missing
                // parent folders.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Checked again so a directory that still does not exist after creation reports
                // false instead of failing at the FileStream.
                if (!Directory.Exists(dir))
                {
                    return false;
                }

                // シリアライズ
                byte[] buf;
                // When serialization fails, the method returns before touching the existing file,
                // so the previous save is kept.
                if (!Garlatix.XmlHelper.Serialize(_appSettings, out buf))
                {
                    return false;
                }

                // 難読化
                var encrypted = ByteArrayObfuscationHelper.Encrypt(buf);

                // FileMode.Create replaces any existing file with the encoded bytes.
                using (var fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(encrypted, 0, encrypted.Length);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as denied access or an I/O error, is reported only as false;
                // the exception itself is dropped.
                return false;
            }

            return true;
        }

        /// <summary>
        /// オプション設定を保存する
        /// </summary>
        /// <returns>
        /// 正常に保存された時は true 異常が検出された時は false
        /// </returns>
        private bool SaveOptionSettings()
        {
            // Same steps as SaveAppSettings, applied to the option settings and their own file
            // name.
            var path = Path.Combine(this.GetProductDirectory(), OptionSettings.FileName);

            try
            {
                var dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                if (!Directory.Exists(dir))
                {
                    return false;
                }

                // シリアライズ
                byte[] buf;
                if (!Garlatix.XmlHelper.Serialize(_opSettings, out buf))
                {
                    return false;
                }

                // 難読化
                var encrypted = ByteArrayObfuscationHelper.Encrypt(buf);

                using (var fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(encrypted, 0, encrypted.Length);
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// アプリケーション設定を読み込む
        /// </summary>
        /// <returns>
        /// 読み込んだアプリケーション設定
        /// 読み込めない場合は新しく生成した設定クラスを返す
        /// </returns>
        private AppSettings LoadAppSettings()
        {
            // Reads from the same path SaveAppSettings writes to.
            var path = Path.Combine(this.GetProductDirectory(), AppSettings.FileName);
            AppSettings setting = null;

            try
            {
                var buf = new byte[] { };
                // FileMode.Open throws when the file does not exist yet, which sends a first run
                // to the catch and its defaults.
                using (var fs = new FileStream(path, FileMode.Open))
                {
                    // The buffer is sized to the whole file. The loop repeats because Read may
                    // return fewer bytes than asked for, and a read of 0 stops it early.
                    buf = new byte[fs.Length];
                    var offset = 0;
                    while (offset < buf.Length)
                    {
                        var readSize = fs.Read(buf, offset, buf.Length - offset);
                        if (readSize == 0)
                        {
                            break;
                        }

                        offset += readSize;
                    }
                }

                // Decoding happens before deserialization, which reverses the save order. A null
                // result is treated like a failed load.
                setting = Garlatix.XmlHelper.Deserialize<AppSettings>(ByteArrayObfuscationHelper.Decrypt(buf));
                if (setting == null)
                {
                    setting = new AppSettings();
                }
            }
            catch (Exception ex)
            {
                // A corrupt or unreadable file is not deleted; it is overwritten the next time
                // SaveSettings succeeds.
                setting = new AppSettings();
            }

            return setting;
        }

        /// <summary>
        /// オプション設定を読み込む
        /// </summary>
        /// <returns>
        /// 読み込んだオプション設定
        /// 読み込めない場合は新しく生成した設定クラスを返す
        /// </returns>
        private OptionSettings LoadOptionSettings()
        {
            var path = Path.Combine(this.GetProductDirectory(), OptionSettings.FileName);
            OptionSettings setting = null;

            try
            {
                var buf = new byte[] { };
                using (var fs = new FileStream(path, FileMode.Open))
                {
                    buf = new byte[fs.Length];
                    var offset = 0;
                    while (offset < buf.Length)
                    {
                        var readSize = fs.Read(buf, offset, buf.Length - offset);
                        if (readSize == 0)
                        {
                            break;
                        }

                        offset += readSize;
                    }
                }

                // Same decode-then-deserialize order as LoadAppSettings; a null result falls back
                // to defaults.
                setting = Garlatix.XmlHelper.Deserialize<OptionSettings>(ByteArrayObfuscationHelper.Decrypt(buf));
                if (setting == null)
                {
                    setting = new OptionSettings();
                }
            }
            catch (Exception ex)
            {
                // Any failure yields a default OptionSettings: 30-second timeout and interval, 3
                // retries, and an empty password.
                setting = new OptionSettings();
            }
            return setting;
        }

        #endregion
    }
}
