/*
 * Builds a file name by filling a template's bracketed placeholders from a MeasurementData record.
 * FormatFileName first does plain text swaps for type, patient names (with spaces removed), id and
 * gender. It then hands the result to ReplaceDate once per date placeholder; that placeholder
 * carries its own format in parentheses.
 */
using System;
using System.Linq;

namespace mTABLET_Print_Service.Core
{
    public static class StringFormatter
    {
        public static string FormatFileName(MeasurementData data, string fileNameTemplate)
        {
            if (data == null){
                return null; 
            }
            
            if (string.IsNullOrWhiteSpace(fileNameTemplate))
            {
                return null;
            }

            // A null field value makes Replace delete the placeholder instead of inserting text.
            string res = fileNameTemplate
                .Replace("[m_type]", data.MeasurementType)
                .Replace("[p_first_name]", data.PatientFirstName?.Replace(" ", ""))
                .Replace("[p_last_name]", data.PatientLastName?.Replace(" ", ""))
                .Replace("[p_id]", data.IdNumber)
                .Replace("[p_gender]", data.PatientGender);

            res = res
                .ReplaceDate("m_date", data.MeasurementDate)
                .ReplaceDate("m_time", data.MeasurementDate)
                .ReplaceDate("p_birth_date", data.PatientBirthDate);

            return res;
        }
        
        private static string ReplaceDate(this string template, string keyName, DateTime? dt)
        {
            // Absent placeholder or null date leaves the template untouched.
            if (!template.Contains("[" + keyName) || !dt.HasValue)
            {
                return template; 
            }

            string res = template;

            try
            {
                int start = template.IndexOf("[" + keyName);
                // The closing bracket is searched from start onward, so a "]" earlier in the
                // template is ignored; for "x_[m_date(yyyy)]" the token is "[m_date(yyyy)]" and
                // the format is "yyyy".
                int end = start + template.Substring(start).IndexOf("]") + 1;

                string toBeReplaced = template.Substring(start, end - start);
                string format = toBeReplaced.Split('(', ')')[1];
                res = template.Replace(toBeReplaced, dt.Value.ToString(format));
            } catch
            { }

            return res;
        }
    }
}
