/*
 * Reflection and JSON helpers for objects. Property copying and comparison both match properties
 * by name and type. The JSON helpers wrap Newtonsoft serialization and conversion from JObject.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace mTABLET_Print_Service.Extensions
{
    public static class ObjectHelper
    {
        /// <summary>
        ///     Copies common public, settable properties from source object to destination object
        /// </summary>
        public static void CopyProperties<T, A>(this A destination, T source)
        {
            var sourceProperties = source.GetType().GetProperties().Where(e => e.CanRead).ToList();
            var destinationProperties = destination.GetType().GetProperties().Where(e => e.CanWrite).ToList();
            // Anonymous types compare by value, so a property matches only when name and type
            // agree. For example, int Age on the source and long Age on the destination is
            // skipped.
            foreach (var propName in sourceProperties.Select(e => new { e.PropertyType, e.Name }).Intersect(destinationProperties.Select(f => new { f.PropertyType, f.Name })).Select(e => e.Name))
            {
                var value = source.GetType().GetProperty(propName).GetValue(source, null);
                destination.GetType().GetProperty(propName).SetValue(destination, value, null);
            }
        }

        /// <summary>
        ///     Compares common public, settable properties from source object to destination object
        /// </summary>
        public static bool CompareProperties<T, A>(this A destination, T source)
        {
            var sourceProperties = source.GetType().GetProperties().Where(e => e.CanRead).ToList();
            // Only properties that are readable on the source and writable on the destination are
            // compared. A destination-only property never affects the result.
            var destinationProperties = destination.GetType().GetProperties().Where(e => e.CanWrite).ToList();
            foreach (var propName in sourceProperties.Select(e => new { e.PropertyType, e.Name }).Intersect(destinationProperties.Select(f => new { f.PropertyType, f.Name })).Select(e => e.Name))
            {
                var value = source.GetType().GetProperty(propName).GetValue(source, null);
                var oldValue = destination.GetType().GetProperty(propName).GetValue(destination, null);
                // The static Equals treats two nulls as equal and compares boxed value types by
                // value. For example, 5 and 5 match, but two distinct list instances usually do
                // not. The first mismatch returns false at once.
                if (!Equals(value, oldValue)) return false;
            }
            return true;
        }

        public static string ToJson(this object Data, bool beautify = false)
        {
            // When beautify is true, the indented JSON is prefixed with a newline, so it starts on
            // its own line.
            return (beautify ? Environment.NewLine : "") + JsonConvert.SerializeObject(Data, beautify ? Formatting.Indented : Formatting.None);
        }

        public static bool TryCastToObject<T>(this object Source, out T result) where T : class
        {
            try
            {
                // This succeeds only when Source is a JObject that converts to T. Any other input
                // throws here and ends in the catch, which returns false and sets the result to
                // null.
                result = ((Newtonsoft.Json.Linq.JObject)Source).ToObject<T>();
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }
    }
}
