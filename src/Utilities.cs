/*
 * Static helpers for the UI: finding the Window that contains an element, normalizing IPv4 text,
 * checking MAC address and alphanumeric input, and creating a directory. Results come back as an
 * empty string, null or false on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace lordaTra
{
    public class Utilities
    {
        protected static Regex _macAddrformatCheckRegex = null;

        public static Window GetParentWindow(DependencyObject child)
        {
            // Climbs the visual tree one parent per recursive call until a Window is found; the
            // starting element itself is not tested, and reaching the root without a Window
            // returns null.
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            if (parent == null)
                return null;

            Window window = parent as Window;
            if (window == null)
                return GetParentWindow(parent);

            return window;
        }


        public static string ConvertIPAddressString(string ipAddressString)
        {
            string convertString = "";
            if (!string.IsNullOrEmpty(ipAddressString))
            {
                // "."分割
                string[] splitedString = ipAddressString.Split('.');

                int[] partAddr = new int[4];
                if (
                    // 要素番号が4つ存在する。
                    (splitedString.Count() == 4) &&
                    // それぞれint型に変換出来る。
                    (int.TryParse(splitedString[0], out partAddr[0])) &&
                    (int.TryParse(splitedString[1], out partAddr[1])) &&
                    (int.TryParse(splitedString[2], out partAddr[2])) &&
                    (int.TryParse(splitedString[3], out partAddr[3])) &&
                    // 変換出来た値がそれぞれ0から255に収まっている。
                    (
                        // 入力値1番目が0から255の範囲
                        ((0 <= partAddr[0]) && (partAddr[0] <= 255)) &&
                        // 入力値2番目が0から255の範囲
                        ((0 <= partAddr[1]) && (partAddr[1] <= 255)) &&
                        // 入力値3番目が0から255の範囲
                        ((0 <= partAddr[2]) && (partAddr[2] <= 255)) &&
                        // 入力値4番目が0から255の範囲
                        ((0 <= partAddr[3]) && (partAddr[3] <= 255))
                    )
                )
                {
                    // 変換出来た値から新しいIPアドレスの文字列を生成する。
                    convertString = string.Format("{0}.{1}.{2}.{3}",
                        partAddr[0], partAddr[1], partAddr[2], partAddr[3]);
                }
            }

            return convertString;
        }

        public static bool CheckMACAddrStringFormat(string str)
        {
            if (null == _macAddrformatCheckRegex)
            {
                // Built on first use and then reused. It accepts six pairs of hex digits, each
                // optionally followed by a colon, hyphen or whitespace, so "00:1A:2B:3C:4D:5E",
                // "001A2B3C4D5E", mixed separators and a trailing separator all match.
                _macAddrformatCheckRegex = new Regex("^([0-9A-F]{2}[:\\-\\s]?){6}$", RegexOptions.IgnoreCase);
            }
            return _macAddrformatCheckRegex.IsMatch(str);

        }

        /// <summary>
        /// Returns true when the directory already exists or exists after creation; any exception,
        /// such as an invalid path or missing permission, is logged to the console and gives false.
        /// </summary>
        public static bool CreateDirectorySafely(string dir)
        {
            bool result = false;
            try
            {
                if (Directory.Exists(dir))
                {
                    result = true;
                }
                else if (!Directory.Exists(dir))
                {
                    System.IO.Directory.CreateDirectory(dir);
                    result = Directory.Exists(dir);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Requires at least one character and only ASCII letters and digits, so an empty string
        /// gives false.
        /// </summary>
        public static bool IsAlphaNumber(string text)
        {
            // 半角英数字かどうかを確認
            return Regex.IsMatch(text, "^[0-9a-zA-Z]+$");
        }
    }
}
