/*
 * Validation rules for WPF bindings, each returning a localized message or the exception's own
 * message on failure. The text rules reject null and blank input: the plain rule strips spaces,
 * and the search rule strips spaces and asterisks. The path rules check syntax with
 * Path.GetFullPath; the second also accepts empty input. The IPv4 rule uses a utility check. The
 * date rule accepts the select-all marker or a three-part date that the current culture can parse.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using System.IO;
using RalbeRo.Model;
using RalbeRo.ViewModel;

namespace RalbeRo
{
    /// <summary>
    /// Check to make sure the text string entered in a ComboBox is not empty
    /// </summary>
    public class TextEnteredRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Anything that is not a string becomes null here and fails.
            string tmpString = value as string;

            // check that input is not empty
            if (String.IsNullOrEmpty(tmpString))
            {
                return new ValidationResult(false, BaseViewModel.GetResourceString("ErrorMsg_ValidationEnterText"));
            }

            // check that input does not only contains spaces
            string tmpStrRemoveSpaces = tmpString.Replace(" ", "");
            // Only the space character is removed, so a tab or a newline counts as entered text.
            // For example, "   " fails, while "a b" passes.
            if (String.IsNullOrEmpty(tmpStrRemoveSpaces))
            {
                return new ValidationResult(false, BaseViewModel.GetResourceString("ErrorMsg_ValidationEnterText"));
            }

            return new ValidationResult(true, null);
        }       
    }

    /// <summary>
    /// Check to make sure the search text string entered in a ComboBox is not empty and does not consist only of spaces and asterisks
    /// </summary>
    public class SearchTextEnteredRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string tmpString = value as string;

            // check that input is not empty
            if (String.IsNullOrEmpty(tmpString))
            {
                return new ValidationResult(false, BaseViewModel.GetResourceString("ErrorMsg_ValidationEnterText"));
            }

            // check that input does not only contains spaces and asterisks
            string tmpStrRemoveSpaces = tmpString.Replace(" ", "").Replace("*","");
            // Removing asterisks rejects pure wildcards. For example, " * *" fails, while "a*"
            // passes.
            if (String.IsNullOrEmpty(tmpStrRemoveSpaces))
            {
                return new ValidationResult(false, BaseViewModel.GetResourceString("ErrorMsg_ValidationEnterText"));
            }

            return new ValidationResult(true, null);
        }

    }

    /// <summary>
    /// Check to make sure the file or folder path entered is valid
    /// </summary>
    public class FileFolderPathRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string tmpPath = value as string;
            bool isValid = true;
            string errorMessage = "";
            try
            {                
                // GetFullPath checks only the form of the path, not whether it exists. Null or
                // malformed input throws, and the exception text becomes the validation message.
                Path.GetFullPath(tmpPath);
            }
            catch (Exception ex)
            {
                isValid = false;
                errorMessage = ex.Message;
            }

            if (isValid)
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, errorMessage);
        }
    }

    public class FileFolderPathOrEmptyRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string tmpPath = value as string;
            // Null or empty input passes here, unlike in FileFolderPathRule, so the field can be
            // left blank.
            if ( string.IsNullOrEmpty(tmpPath) )
                return new ValidationResult(true, null);

            bool isValid = true;
            string errorMessage = "";
            try
            {
                Path.GetFullPath(tmpPath);
            }
            catch (Exception ex)
            {
                isValid = false;
                errorMessage = ex.Message;
            }

            if (isValid)
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, errorMessage);
        }
    }

    /// <summary>
    /// Check to make sure the IP address entered is a valid IP address.
    /// </summary>
    public class IPv4ValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string tmpAddress = value as string;

            if (!NorlaTor.EVLATROUtils.IsIPAddress(tmpAddress))
            {
                // All input the utility check rejects, including null, gets this single localized
                // message.
                return new ValidationResult(false, BaseViewModel.GetResourceString("ErrorMsg_EnterIpAddress"));
            }

            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Check for valid date string for FilterUserControl
    /// </summary>
    public class DateValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strDate = value as string;

            // Empty input and the select-all marker both mean "no date filter" and pass.
            if (String.IsNullOrEmpty(strDate) || strDate == Global.sSelectAllFilter)
            {
                return new ValidationResult(true, null);
            }
            
            if (strDate.Length >= 8)
            {
                // checking separators
                char separator = strDate[4];
                // The fifth character is taken as the separator, matching a four-digit year first.
                // The string must split into exactly three parts with it; for example,
                // "abcd-ef-gh" passes this step but then fails the parse.
                string[] strDateSplitted = strDate.Split(separator);
                if (strDateSplitted.Length == 3)
                {
                    DateTime result;
                    // Parsing uses the thread's current culture, not the cultureInfo argument, and
                    // any time part in the string is still accepted.
                    if (DateTime.TryParse(strDate, out result))
                    {
                        return new ValidationResult(true, null);
                    }
                }

            }

            return new ValidationResult(false, BaseViewModel.GetResourceString("DateFormat"));

        }
    }
}
