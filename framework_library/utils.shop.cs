using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace framework_library
{
    public static partial class utils
    {
        /// <summary>
        /// an amount as the site shows it: two decimals with thousands grouped ("1,234.50"); withSymbol puts the currency "R " before it.
        /// A text that is not a number comes back as it is.
        /// </summary>
        public static string returnFormattedDecimal(string value, bool withSymbol = false)
        {
            decimal amount;
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out amount)
                && !decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
                return value;
            return (withSymbol ? "R " : "") + amount.ToString("#,##0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>a deep copy of a [Serializable] object</summary>
        public static object CloneObject(object source)
        {
            if (source == null) return null;
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }
    }
}
