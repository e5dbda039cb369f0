/*
 * Models the error payload the server returns as JSON: a wrapper holding one Error with type,
 * description, uri and an extra Data block. The string type maps to the ErrorType enum by parsing
 * its name, so GetGeneralType works only when the text exactly matches a member name. GetErrorInfo
 * flattens the whole error into one log line. CreateConnectionError builds a network error
 * locally, without any server response.
 */
using System;
using UnityEngine;

[Serializable]
public class ErrorDataJSON
{
    [Serializable]
    public class Error
    {
        [Serializable]
        public class Data
        {
            public string lockit = string.Empty;
            public int hours;
            public string reason = string.Empty;
        }

        public string type = string.Empty;
        public string description = string.Empty;
        public string uri = string.Empty;
        public Data data;

        public ErrorType generalErrorType
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for an empty or
            // unknown type string, such as a code the enum does not list.
            get { return (ErrorType)System.Enum.Parse(typeof(ErrorType), type); }
            set { type = value.ToString(); }
        }
    }

    public enum ErrorType
    {
        UNRESOLVABLE_ERROR = 0,
        UNKNOWN_ERROR = 1,
        NO_ERROR_JSON_SENT_BY_SERVER = 2,
        TASK_CANCELED = 3,
        PUBLISHING_CORRUTPED_DATA = 4,
        BAD_INPUT_PARAMS = 5,
        BAD_RESPONSE_DATA = 6,
        JSON_PARSING_EXCEPTION = 7,
        JSON_ERROR_PARSING_EXCEPTION = 8,
        NETWORK_ERROR = 9,
        FACEBOOK_PLUGIN_ERROR = 10,
        FACEBOOK_OAUTH_ERROR = 11,
        FACEBOOK_PERMISSION_DENIED_ERROR = 12,
        UNEXPECTED_SERVER_ERROR = 13,
        INTERNAL_SERVER_ERROR = 14,
        NOT_IMPLEMENTED = 15,
        RESOURCE_NOT_FOUND = 16,
        URI_NOT_FOUND = 17,
        UNAUTHORIZED = 18,
        AUTH_FAILED = 19,
        AUTH_FAILED_TO_MANY_ATTEMPTS = 20,
        INVALID_PARAMETERS = 21,
        MISSING_PARAMETERS = 22,
        ME_VALUE_REQUIRED = 23,
        FORBIDDEN = 24,
        PROFANITY_CHECK = 25,
        INVALID_GRANT_TYPE = 26,
        USER_EXISTS = 27,
        VALIDATION_ERROR = 28,
        NEW_FB_AND_USERNAME_EMPTY = 29,
        UPLOAD_ERROR = 30,
        DOWNLOAD_ERROR = 31,
        WRONG_APP_VERSION = 32,
        SERVICE_UNAVAILABLE = 33,
        SERVICE_READ_ONLY = 34,
        GATEWAY_TIMEOUT = 35,
        INVALID_PROMO_CODE = 36,
        PROMO_CODE_NOT_FOUND = 37,
        BLOCKED_USER = 38,
		IAP_VALIDATION_ERROR = 39,
        /// <summary>
        /// Members after this marker keep counting on from it: _ERRORTYPE_COUNT is 40,
        /// RESET_REQUIRED is 41, and so on up to BAD_GATEWAY at 46.
        /// </summary>
        _ERRORTYPE_COUNT,

        RESET_REQUIRED,
        MAINTENANCE_MODE,
        UPDATE_REQUIRED,
        BATTLE_ONLINE,
        RESOURCE_LOCKED,
        BAD_GATEWAY,
    };

    public Error error;

    public string GetErrorInfo()
    {
        // Requires error to be set. Data is serialized with JsonUtility, so its fields appear as a
        // nested JSON object inside the log text.
        return "[SERVER ERROR] Type: " + error.type + " || description: " + error.description + " || uri: " + error.uri + " || data:" + JsonUtility.ToJson(error.data);

    }

    public ErrorType GetGeneralType()
    {
        return error.generalErrorType;
    }

    public static ErrorDataJSON CreateConnectionError(string message)
    {
        ErrorDataJSON json = new ErrorDataJSON();
        json.error = new ErrorDataJSON.Error();
        json.error.generalErrorType = ErrorType.NETWORK_ERROR;
        json.error.type = "NETWORK_ERROR";
        json.error.description = message;
        return json;
    }
};
