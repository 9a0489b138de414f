using System;
using System.Linq.Expressions;


namespace torneTec.HostCoreServer.SignalChainAutomation
{
    /// <summary>
    /// This class provides methods to convert values from on type onto another (e.g. string to DataModelElementType).
    /// </summary>
    internal class TypeConverter
    {
        /// <summary>
        /// Tries to to convert the specified value to enum value which can be assigned to a enum typed property.
        /// </summary>
        /// <param name="enumType">The enum type of the property.</param>
        /// <param name="value">The value to assign.</param>
        /// <param name="enumValue">The value to assign translated to its enum equivalent.</param>
        /// <returns><c>true</c> if the value could be converted; otherwise, <c>false</c>.</returns>
        internal static bool TryConvertToEnumValue(Type enumType, object value, out object enumValue)
        {
            enumValue = null;
            // value must not be null.
            Type valueType = value.GetType();

            Type underlyingType = Enum.GetUnderlyingType(enumType);

            if (valueType == underlyingType)
            {
                // GetName gives null for undefined numbers, including flag combinations, so those
                // return false.
                string valueStr = Enum.GetName(enumType, value);
                if (valueStr != null)
                {
                    enumValue = Enum.Parse(enumType, valueStr);
                    return true;
                }
                
            }
            else if (valueType == typeof(string))
            {
                // Try implicit conversion from string to enum.
                try
                {
                    // throws if value is empty or null ...
                    enumValue = Enum.Parse(enumType, (string)value);
                    // Enum.Parse also accepts numeric and comma-separated text. IsDefined rejects
                    // results such as "42" that have no single named member.
                    return Enum.IsDefined(enumType, enumValue);
                }
                catch (Exception)
                {
                   return false; 
                }
            }
            else
            {
                object convertedValue;
                string convertedValueStr;
                try
                {
                    // Other types are converted to the underlying type. For example, long 2 gives
                    // int 2, double 2.7 rounds to 3 and 2.5 to 2. Overflow or an unconvertible
                    // type lands in the catch.
                    convertedValue = Convert.ChangeType(value, underlyingType);
                    convertedValueStr = Enum.GetName(enumType, convertedValue);
                    if (convertedValueStr != null)
                    {
                        enumValue = Enum.Parse(enumType, convertedValueStr);
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }
    } 

}
