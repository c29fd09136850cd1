using System;
using System.Globalization;

namespace HTSHelper
{
    /// <summary>
    /// Small parsing, formatting and file name helpers shared by the console, the window and the
    /// file reader and writer.
    /// </summary>
    static class G
    {
        public static int ParseInt(string Str)
        {
            return ParseInt(Str, 0);
        }

        public static int ParseInt(string Str, int Default)
        {
            int Value;
            return ParseInt(Str, out Value) ? Value : Default;
        }

        public static bool ParseInt(string Str, out int Value)
        {
            return int.TryParse(Str, NumberStyles.Integer, CultureInfo.InvariantCulture, out Value);
        }

        public static double ParseDouble(string Str, double Default)
        {
            double Value;
            return ParseDouble(Str, out Value) ? Value : Default;
        }

        /// <summary>
        /// Always reads a '.' as the decimal point, whatever the current culture.
        /// </summary>
        public static bool ParseDouble(string Str, out double Value)
        {
            return double.TryParse(Str, NumberStyles.Float, CultureInfo.InvariantCulture, out Value);
        }

        /// <summary>
        /// A number format with Precision decimals: 2 gives "0.00".
        /// </summary>
        public static string NumFormat(int Precision)
        {
            return Precision > 0 ? "0." + new string('0', Precision) : "0";
        }

        /// <summary>
        /// The position of the dot that starts the extension in the last path part, or -1.
        /// </summary>
        static int ExtensionDot(string FileName)
        {
            int Dot = FileName.LastIndexOf('.');
            return Dot > FileName.LastIndexOfAny("/\\".ToCharArray()) ? Dot : -1;
        }

        /// <summary>
        /// The extension without its dot, as written, or "" when there is none.
        /// </summary>
        public static string FileExtension(string FileName)
        {
            int Dot = ExtensionDot(FileName);
            return Dot < 0 ? "" : FileName.Substring(Dot + 1);
        }

        /// <summary>
        /// The path with its extension removed and its folder kept: "data/run1.mtx" gives
        /// "data/run1".
        /// </summary>
        public static string FileNameWithoutExtension(string FileName)
        {
            int Dot = ExtensionDot(FileName);
            return Dot < 0 ? FileName : FileName.Substring(0, Dot);
        }
    }
}
