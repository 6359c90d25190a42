/*
 * Turns failures into localized title and description pairs. A failure is identified by an
 * exception, an HRESULT (as a number or as a hex or named string), or an error code.
 * MessageFromException first maps the exception to an error code. For the catch-all code it tries
 * the HRESULT table and falls back to the error-code table only when that produced no text. Each
 * table picks a title key, a description key and their format arguments. It then looks both keys
 * up in the "VelroTor" string table for the given culture, or the current one, and fills them in
 * without ever throwing on a bad format.
 */
namespace VelroTor.Exceptions
{
    using System;
    using System.CodeDom;
    using System.Collections.Generic;
    using System.Text;
    using System.Runtime.InteropServices;

    using WDTransport;
    
    using WDUtilities;



    /// <summary>
    /// A title and description pair. When both are empty, MessageFromException takes this to mean
    /// no message was found yet.
    /// </summary>
    public class ErrorInfo
    {

        public string Title { get; set; }
        public string Description { get; set; }

        public ErrorInfo()
        {
            this.Title = String.Empty;
            this.Description = String.Empty;

        }

        public ErrorInfo(string title, string desc)
        {
            this.Title = title;
            this.Description = desc;
        }
    }

    public static class ErrorMessage
    {
        /// <summary>
        /// Formatting this value through the int overload gives "0x90000001", which selects the
        /// missing-sync-folder case.
        /// </summary>
        public const int E_SYNCFOLDERRECREATED = unchecked((int)0x90000001);

        public static ErrorString.ErrorCode GetErrorCode(Exception ex)
        {
            return WDUtilities.ErrorString.GetErrorCode(ex);
        }

        /// <summary>
        /// Formats the number as "0x" plus eight uppercase hex digits. Negative values come out in
        /// two's-complement form, so unchecked((int)0x90000001) becomes "0x90000001" and matches
        /// its case in the string overload.
        /// </summary>
        public static ErrorInfo MessageFromHresult(this int hr, string source, string dest, string cultureName = null, params object[] values)
        {
            return ErrorMessage.MessageFromHresult(
                String.Format("0x{0}", hr.ToString("X8")),
                source,
                dest,
                cultureName,
                values);
        }

        /// <summary>
        /// The hr text is prefixed with "ERROR_" and matched exactly. Named failures such as
        /// "LoginFailed" and hex strings share one switch, and hex text must be uppercase with a
        /// lowercase "0x" to match. Unmatched values fall to the generic file-error message.
        /// </summary>
        public static ErrorInfo MessageFromHresult(this string hr, string source, string dest, string cultureName = null, params object[] values)
        {
            ErrorInfo errorInfo = new ErrorInfo();

            string titleKey = String.Empty;
            object[] titleValues = new object[] { };

            string descKey = "ERROR_" + hr;

            switch (descKey)
            {
                case "ERROR_LoginFailed":
                case "ERROR_0x82000005":
                    titleKey = "SYNCED_ERROR_WITH_NAS_MSG";
                    titleValues = new object[] { ErrorMessage.GetName(source) };
                    descKey = "NOTIFICATION_SYNC_INVALID_USER";
                    break;

                case "ERROR_MinimumFWRequired":
                    titleKey = "NAS_INVALID_FIRMWARE_VERSION";
                    titleValues = new object[] { ErrorMessage.GetName(dest), ErrorMessage.GetName(source) };
                    descKey = "NOTIFICATION_INVALID_FIRMWARE_VAR_MSG";
                    // Appends the model string chosen by MirrormanHelper after the caller's
                    // values, so the description format can refer to it at the next index.
                    values = new List<object>(values)
                    {
                        MirrormanHelper.GetString("DNT_WD_MY_CLOUD_NON_MIRRORMAN_inf", "DNT_WD_MY_CLOUD_MIRRORMAN_inf"),
                    }.ToArray();
                    break;

                case "ERROR_0x90000001":
                    titleKey = "SYNCED_FOLDER_MISSING_MSG";
                    descKey = "NOTIFICATION_SYNCED_ERROR_MISSING_SYNC_FOLDER_MSG";
                    break;
                case "ERROR_FolderMissing":
                    titleKey = "SYNCED_FOLDER_MISSING_MSG";
                    descKey = "NOTIFICATION_SYNCED_ERROR_MISSING_SYNC_VOLUME_MSG";
                    break;

                case "ERROR_0x90001001":
                    titleKey = "SYNCED_ERROR_MISSING_SHARE_TITLE";
                    descKey = "NOTIFICATION_SYNCED_ERROR_MISSING_SHARE_MSG";
                    break;

                case "ERROR_DeviceMissing":
                case "ERROR_0x82000001":
                    titleKey = "SYNC_ERROR_CONNECTION_MSG";
                    descKey = "NOTIFICATION_DEVICE_NOT_FOUND";
                    break;
                case "ERROR_DiskFull":
                case "ERROR_0x82000003":
                case "ERROR_0x80070070":
                    titleKey = "SYNCED_ERROR_DISK_ALMOST_FULL_TITLE";
                    // The disk-full title is formatted with the caller's values, and the
                    // description uses them too.
                    titleValues = values;
                    descKey = "NOTIFICATION_SYNC_SHARE_IS_FULL";
                    break;
                case "ERROR_0x82000004":
                case "ERROR_0x82000006":
                    titleKey = "SYNC_ERROR_CONNECTION_MSG";
                    descKey = "NOTIFICATION_SYNC_UNABLE_TO_CONNECT_TO_DEVICE";
                    break;
                case "ERROR_0x82000007":
                    titleKey = "SYNCED_ERROR_WITH_NAS_MSG";
                    titleValues = new object[] { ErrorMessage.GetName(source) };
                    descKey = "NOTIFICATION_SYNC_FILE_IS_LOCKED";
                    // This case and the default replace the caller's values with just the source,
                    // so the description can show only the source path.
                    values = new object[] { source };
                    break;
                default:
                    titleKey = "SYNCED_ERROR_WITH_NAS_MSG";
                    titleValues = new object[] { ErrorMessage.GetName(source) };
                    descKey = "NOTIFICATION_SYNC_FILE_ERROR";
                    values = new object[] { source };
                    break;
            }

            // Title and description are formatted separately: the title with titleValues, which is
            // empty unless a case sets it, and the description with values.
            var titleFormat = ErrorMessage.GetStringFormatFromKey(titleKey, cultureName);
            errorInfo.Title = ErrorMessage.Message(titleFormat, titleValues);

            var descFormat = ErrorMessage.GetStringFormatFromKey(descKey, cultureName);
            errorInfo.Description = ErrorMessage.Message(descFormat, values);

            return errorInfo;
        }

        public static ErrorInfo MessageFromException(Exception ex, string source, string dest, string cultureName = null, params object[] values)
        {
            ErrorInfo errorInfo = new ErrorInfo();

            // A null exception is treated as the catch-all code, which skips the HRESULT lookup
            // and ends in the default branch of MessageFromErrorCode.
            var code = ex == null ?
                ErrorString.ErrorCode.ERROR_LANROREN_CATCHALLERROR
                : WDUtilities.ErrorString.GetErrorCode(ex);

            // Only for the catch-all code is the exception's HRESULT tried, because the error-code
            // table alone would give just the generic file-error text.
            if (code == ErrorString.ErrorCode.ERROR_LANROREN_CATCHALLERROR && ex != null)
            {
                int hr = Marshal.GetHRForException(ex);
                errorInfo = ErrorMessage.MessageFromHresult(hr, source, dest, cultureName, values);
            }

            // Reached when the HRESULT path was skipped and errorInfo is still empty, or when its
            // lookups gave empty text; the error-code table then decides.
            if (String.IsNullOrEmpty(errorInfo.Title) && String.IsNullOrEmpty(errorInfo.Description))
            {
                errorInfo = ErrorMessage.MessageFromErrorCode(code, source, dest, cultureName, values);
            }

            return errorInfo;
        }

        public static ErrorInfo MessageFromErrorCode(WDUtilities.ErrorString.ErrorCode eCode, string source, string dest, string cultureName = null, params object[] values)
        {
            ErrorInfo errorInfo = new ErrorInfo();

            string titleKey = String.Empty;
            object[] titleValues = new object[] { };
            string descKey = String.Empty;

            // Mirrors the HRESULT table for the same kinds of failure, so either route yields the
            // same keys.
            switch (eCode)
            {
                // ERROR_LANROREN_NAS_SYNC_ERROR = 1
                case ErrorString.ErrorCode.ERROR_LANROREN_NAS_SYNC_ERROR:
                    titleKey = "SYNC_ERROR_CONNECTION_MSG";
                    descKey = "NOTIFICATION_SYNC_UNABLE_TO_CONNECT_TO_DEVICE";
                    break;
                
                // ERROR_LANROREN_DEVICE_NOT_FOUND = 20
                case ErrorString.ErrorCode.ERROR_LANROREN_DEVICE_NOT_FOUND:
                    titleKey = "SYNC_ERROR_CONNECTION_MSG";
                    descKey = "NOTIFICATION_DEVICE_NOT_FOUND";
                    break;

                // ERROR_LANROREN_INSUFFICIENT_DEVICE_SPACE = 8
                case ErrorString.ErrorCode.ERROR_LANROREN_INSUFFICIENT_DEVICE_SPACE:
                    titleKey = "SYNCED_ERROR_DISK_ALMOST_FULL_TITLE";
                    titleValues = values;
                    descKey = "NOTIFICATION_SYNC_SHARE_IS_FULL";
                    break;

                // ERROR_LANROREN_FILE_LOCKED = 33
                case ErrorString.ErrorCode.ERROR_LANROREN_FILE_LOCKED:
                    titleKey = "SYNCED_ERROR_WITH_NAS_MSG";
                    titleValues = new object[] { ErrorMessage.GetName(source) };
                    descKey = "NOTIFICATION_SYNC_FILE_IS_LOCKED";
                    values = new object[] { source };
                    break;

                default:
                    titleKey = "SYNCED_ERROR_WITH_NAS_MSG";
                    titleValues = new object[] { ErrorMessage.GetName(source) };
                    descKey = "NOTIFICATION_SYNC_FILE_ERROR";
                    values = new object[] { source };
                    break;
            }

            var titleFormat = ErrorMessage.GetStringFormatFromKey(titleKey, cultureName);
            errorInfo.Title = ErrorMessage.Message(titleFormat, titleValues);

            var descFormat = ErrorMessage.GetStringFormatFromKey(descKey, cultureName);
            errorInfo.Description = ErrorMessage.Message(descFormat, values);

            return errorInfo;
        }

        public static string GetName(string path)
        {
            return StringUtils.GetName(path);
        }

        /// <summary>
        /// Parses the text as base-16 and asks the locale manager for that error's message in the
        /// given culture, or in the current culture when none is given. If parsing fails, the
        /// lookup throws, or the result is empty, the original text is returned unchanged.
        /// </summary>
        public static string GetStringFormatFromHResult(string hResult, string cultureName = null)
        {
            string hrText = hResult;
            try
            {
                int hr = Convert.ToInt32(hResult, 16);
                hrText = WDLocale.LocaleMgr.GetErrorMessage(
                    hr,
                    String.IsNullOrEmpty(cultureName) ? WDLocale.LocaleMgr.Instance.CultureName : cultureName
                    );
                if (String.IsNullOrEmpty(hrText))
                {
                    hrText = hResult;
                }
            }
            catch
            {
                hrText = hResult;
            }

            return hrText;
        }

        /// <summary>
        /// An empty or null culture name means the locale manager's current culture; keys are
        /// looked up in the "VelroTor" string table.
        /// </summary>
        public static string GetStringFormatFromKey(string key, string cultureName = null)
        {
            return WDLocale.LocaleMgr.Instance.LookupString(
                key,
                String.IsNullOrEmpty(cultureName) ? WDLocale.LocaleMgr.Instance.CultureName : cultureName,
                "VelroTor"
                );
        }

        /// <summary>
        /// If formatting throws, for example on a placeholder index beyond the supplied values, the
        /// unformatted string is returned. A message is therefore always produced even when keys
        /// and arguments disagree.
        /// </summary>
        private static string Message(string stringFormat, params object[] values)
        {
            string message = stringFormat;

            try
            {
                message = String.Format(stringFormat, values);
            }
            catch
            {
            }

            return message;
        }

    }
}
