/*
 * Defines the JSON shape of messages posted from web view scripts, plus script text that posts
 * messages of that shape back to the host. The load-tracing script reports page-paint readiness
 * under the ReadyStateCompleteEventHandler action, and the logger script sends formatted log lines
 * under logEventHandler.
 */
using Newtonsoft.Json;
using System;

namespace Brirelor.Models.WebMessage
{
    public class WebMessageHandlerBase
    {
        /// <summary>
        /// Required.Always makes Json.NET deserialization throw when "action" is absent; Data may
        /// be omitted and stays null.
        /// </summary>
        [JsonProperty(PropertyName = "action", Required = Required.Always)]
        public object Action { get; set; }

        [JsonProperty(PropertyName = "data", Required = Required.Default)]
        public object Data { get; set; }


        /// <summary>
        /// When document.readyState reaches "complete", data is 0 if paint entries already exist.
        /// Otherwise it is the poll number that first saw them: retry is incremented before
        /// setTimeout, so success on the first poll posts 1.
        /// </summary>
        [JsonIgnore]
        public static String OnLoadLoggingLogAction
        {
            get
            {
                // Polling uses a 200 ms interval and 50 as the retry cap. Because retry is
                // compared before incrementing, up to 51 polls run, roughly 10 seconds, before -1
                // is posted. The script expects window.brirelorApp.log to exist already.
                return @"document.addEventListener('readystatechange', () => {
            if (document.readyState === ""complete"") {
                let ep_entry = performance.getEntriesByType('paint');
                window.brirelorApp.log('---- EntriesByType_Paint (-): ' + JSON.stringify(performance.getEntriesByType('paint')));
                if (typeof(ep_entry) === ""object"" && ep_entry.length > 0)
                {
                    window.chrome.webview.postMessage({ action: 'ReadyStateCompleteEventHandler', data: 0});
                    window.brirelorApp.log('---- performanceJson: ' + JSON.stringify(performance));
                }
                else
                {
                    __ffPerfTrace(200, 0, 50);
                }
            }
            window.brirelorApp.log('---- ReadyStateChanged to: ' + document.readyState);
        });
        function __ffPerfTrace(timeout, retry, maxretry)
        {
                if (retry++ > maxretry )
                {
                    window.chrome.webview.postMessage({ action: 'ReadyStateCompleteEventHandler', data: -1});
                    return;
                }
                setTimeout(function() {
                    let ep_entry = performance.getEntriesByType('paint');
                    window.brirelorApp.log('---- EntriesByType_Paint (retry: '+ retry +', tm: '+ timeout +'): ' + JSON.stringify(ep_entry));
                    if (typeof(ep_entry) === ""object"" && ep_entry.length == 0)
                    {
                        __ffPerfTrace(timeout, retry, maxretry);
                    }
                    else
                    {
                        window.chrome.webview.postMessage({ action: 'ReadyStateCompleteEventHandler', data: retry });
                        window.brirelorApp.log('---- PerformanceJson: ' + JSON.stringify(performance));
                    }
                }, timeout);
        }
        ";
            }
        }
    }

    /// <summary>
    /// Both the action string in the generated script and HandlerName are "logEventHandler", so the
    /// host can route these log messages by that name.
    /// </summary>
    public class WebViewLogger : WebMessageHandlerBase
    {
        public static String HandlerName
        {
            get { return "logEventHandler"; }
        }
        /// <summary>
        /// Returns JavaScript source for a one-argument function. It prefixes each message with
        /// "InApp (time)# context # " and posts it as data. Time fields are not zero-padded, so
        /// 9:05:03.007 becomes 9:5:3:7.
        /// </summary>
        public static String GetHandlerJson(String context)
        {
            return "\r\n(msg) => {\r\n    const tt = new Date();\r\n    let strTime = ''+tt.getHours() + ':'+tt.getMinutes()+':'+ tt.getSeconds()+':'+tt.getMilliseconds();\r\n    let finalMsg = 'InApp ('+strTime+')# " + context + " # ' + msg;\r\n    let jMsg = { action: 'logEventHandler', data: finalMsg };\r\n    window.chrome.webview.postMessage(jMsg);}";
        }
    }
}
