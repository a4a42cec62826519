/*
 * Asks PlayFab to run the cloud script "getServerTime". On success it parses the result into the
 * static date and raises onDataRetrieved. On failure it raises onDataFailed. Callers should read
 * ReturnDate after the success event, because before any success it returns the default DateTime.
 */
using UnityEngine;

using PlayFab.ClientModels;
using PlayFab;
using System;

public class UseCloudScript : MonoBehaviour
{
    public enum CS_TYPE
    {
        DATE
    }

    public delegate void OnDataRetrieved();
    public static event OnDataRetrieved onDataRetrieved;

    public delegate void OnDataFailed();
    public static event OnDataFailed onDataFailed;

    private static CS_TYPE cs_type;

    private static ExecuteCloudScriptRequest request;

    private static DateTime date;

    /// <summary>
    /// DATE is the only type, so every call sends the same request.
    /// </summary>
    public static void CallCloudScript(CS_TYPE _type)
    {
        cs_type = _type;

        switch(cs_type)
        {
            case(CS_TYPE.DATE):
                request = new ExecuteCloudScriptRequest();
                request.FunctionName = "getServerTime";
                PlayFabClientAPI.ExecuteCloudScript(request, DateRetrievedSuccessfully, DateRetrievedFailed);
                break;
        }
    }

    static void DateRetrievedSuccessfully(ExecuteCloudScriptResult result)
    {
        // FunctionResult is turned into text and parsed with the current culture. A string that
        // DateTime.Parse cannot read throws, and then onDataRetrieved is not raised.
        date = DateTime.Parse(result.FunctionResult.ToString());

        if(onDataRetrieved != null)
        {
            onDataRetrieved();
        }
    }

    static void DateRetrievedFailed(PlayFabError error)
    {
        if (onDataFailed != null)
        {
            onDataFailed();
        }
    }

    public static DateTime ReturnDate()
    {
        return date;
    }

    public static void LoadCloudscript ()
    {
        CallCloudScript(CS_TYPE.DATE);
    }
}
