/*
 * Reads and writes a public instance property named by a string on the object's runtime type. The
 * setters first convert the given float, int or string to the property's own type with
 * Convert.ChangeType, so 3.7f written to an int property becomes 4.
 */
using System;
using System.Reflection;


namespace Assets.Scripts.Utils
{
    public class ReflectionUtil
    {
        public static Object GetPropValue(Object src, string propName)
        {
            // A name that matches no public property makes GetProperty return null, so this call
            // then throws.
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        public static void SetPropValue(Object dst, string propname, float value)
        {
            PropertyInfo prop = dst.GetType().GetProperty(propname);

            prop.SetValue(dst, Convert.ChangeType(value, prop.PropertyType), null);
        }

        public static void SetPropValue(Object dst, string propname, int value)
        {
            PropertyInfo prop = dst.GetType().GetProperty(propname);

            prop.SetValue(dst, Convert.ChangeType(value, prop.PropertyType), null);
        }

        public static void SetPropValue(Object dst, string propname, string value)
        {
            PropertyInfo prop = dst.GetType().GetProperty(propname);

            prop.SetValue(dst, Convert.ChangeType(value, prop.PropertyType), null);
        }
    }
}
