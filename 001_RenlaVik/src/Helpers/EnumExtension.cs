using System;
using System.ComponentModel;
using System.Linq;


namespace RenlaVik.Helpers
{


    public static class EnumExtension
    {
        /// <summary>
        ///  Gets the description of a enum value. If no description is found
        ///  return the name of the enum. If there is a description, the description must
        ///  be set via the DescriptionAttribute custom attribute.
        /// </summary>
        /// <param name="GenericEnum">the Enum value</param>
        /// <returns>the description of the enum, as taken from the custom attribute DescriptionAttribute</returns>
        public static string GetDescription(this Enum GenericEnum)
        {
            // Uses the value's name, so a combined flags value or an undefined number finds no
            // member.
            var memberInfo = GenericEnum.GetType().GetMember(GenericEnum.ToString());
            // No matching member, so the plain ToString text is returned, for example a bare
            // number.
            if (memberInfo.Length <= 0) return GenericEnum.ToString();

            var attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Only the first DescriptionAttribute on the member is used.
            return attributes.Any() ? ((DescriptionAttribute)attributes.ElementAt(0)).Description : GenericEnum.ToString();
        }
    }


}
