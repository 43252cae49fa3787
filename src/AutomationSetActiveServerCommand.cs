/*
 * Sets ServerConfig's active server from the driver's request and replies SET_ACTIVE_SERVER
 * followed by Success or Failure; a message of any other shape keeps the current server and
 * reports Failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;

public class AutomationSetActiveServerCommand : IAutomationServerResponse
{
    public new const string Name = "SET_ACTIVE_SERVER";

    public AutomationSetActiveServerCommand(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
        :base(calculator, callback, message){}

    public static IAutomationServerResponse factory(CoordinatesCalculator calculator, ExecutionCallback callback, string message) 
    { 
        return new AutomationSetActiveServerCommand(calculator, callback, message);
    }

    public override IEnumerator Execute()
    {
        string value = Name + ":Failure";
        string[] tokens = message.Split(new char[] { ':' });

        // Three tokens, as in "SET_ACTIVE_SERVER:h:s", give host h and slice s; a host that itself
        // contains ':' splits into more tokens and fails.
        if (tokens.Length == 3)
        {
            string host = tokens[1];
            string slice = tokens[2];
            ServerConfig.SliceServer server = new ServerConfig.SliceServer(slice, host);
            ServerConfig.activeServer = server;
            value = Name + ":Success";
        }
        else if (tokens.Length == 2 && tokens[1] == "Production")
        {
            ServerList serverList = new ServerList();
            ServerConfig.Server server = serverList.Servers[0];
            ServerConfig.activeServer = server;
            value = Name + ":Success";
        }

        if (callback != null)
        {
            callback(value);
        }
        yield return null;
    }
}
