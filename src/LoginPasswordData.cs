using System;
using UnityEngine;

/// <summary>
/// Body of the init (login) request, built with JsonUtility; the field names are the JSON keys the
/// server reads. An empty name asks the server for a new account.
/// </summary>
[Serializable]
public class LoginPasswordData
{
    public string name = string.Empty;
    public string email = string.Empty;
    public string password = string.Empty;

    public static string GetLoginPasswordDataJSON(string name, string email, string password)
    {
        return JsonUtility.ToJson(new LoginPasswordData
        {
            name = name,
            email = email,
            password = password
        });
    }
}
