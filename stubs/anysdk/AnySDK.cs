// Stand-in for the AnySDK plugin (namespace anysdk): analytics and sign-in calls print what would be reported.
using System;
using System.Collections.Generic;

namespace anysdk
{
    public enum TaskType
    {
        Guide,
        Main,
        Branch,
        Daily,
        Other,
    }

    public class AnySDKParam
    {
        private string _text;

        public AnySDKParam(Dictionary<string, string> values)
        {
            var parts = new List<string>();
            foreach (var pair in values)
            {
                parts.Add(pair.Key + "=" + pair.Value);
            }
            _text = string.Join(" ", parts);
        }

        public AnySDKParam(string value)
        {
            _text = value;
        }

        public override string ToString()
        {
            return _text;
        }
    }

    internal static class Report
    {
        internal static void Print(string name, params object[] parts)
        {
            var line = "[analytics] " + name;
            foreach (var part in parts)
            {
                line += " " + part;
            }
            Console.WriteLine(line);
        }
    }

    public class AnySDK
    {
        private static AnySDK _instance = new AnySDK();

        public static AnySDK getInstance()
        {
            return _instance;
        }

        // The login server is never contacted, and the secret and private key are not printed.
        public void init(string appKey, string appSecret, string privateKey, string oauthLoginServer)
        {
            Report.Print("init", appKey);
        }

        public void setIsAnaylticsEnabled(bool enabled)
        {
            Report.Print("setIsAnaylticsEnabled", enabled ? "true" : "false");
        }
    }

    public class AnySDKAnalytics
    {
        private static AnySDKAnalytics _instance = new AnySDKAnalytics();

        public static AnySDKAnalytics getInstance()
        {
            return _instance;
        }

        public void startSession()
        {
            Report.Print("startSession");
        }

        public void stopSession()
        {
            Report.Print("stopSession");
        }

        public void logError(string errorId, string errorMsg)
        {
            Report.Print("logError", errorId, errorMsg);
        }

        public void logEvent(string eventId, Dictionary<string, string> content)
        {
            Report.Print("logEvent", eventId, new AnySDKParam(content));
        }

        public void logTimedEventBegin(string eventId)
        {
            Report.Print("logTimedEventBegin", eventId);
        }

        public void logTimedEventEnd(string eventId)
        {
            Report.Print("logTimedEventEnd", eventId);
        }

        public void callFuncWithParam(string functionName, AnySDKParam param)
        {
            Report.Print(functionName, param);
        }
    }

    public class AnySDKUser
    {
        private static AnySDKUser _instance = new AnySDKUser();

        public static AnySDKUser getInstance()
        {
            return _instance;
        }

        // The stand-in takes every call.
        public bool isFunctionSupported(string functionName)
        {
            return true;
        }

        public void callFuncWithParam(string functionName, AnySDKParam param)
        {
            Report.Print(functionName, param);
        }
    }
}
