/*
 * Returns the text of the first DescriptionAttribute on an enum member, or the member's name when
 * it has none. Null throws ArgumentNullException, and the value must be a named member because its
 * field is looked up by ToString().
 */
using System;
using System.ComponentModel;

namespace torvelia.Client.ToolbarUi.Utilities {
    public class EnumHelper {
        public static string GetEnumDescription(Enum value) {
            if (value == null) {
                throw new ArgumentNullException("value");
            }

            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes.Length == 0) {
                return value.ToString();
            } else {
                return attributes[0].Description;
            }
        }
    }
}
