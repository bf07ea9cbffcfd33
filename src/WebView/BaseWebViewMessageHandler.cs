/*
 * Connects a WebView2 page to the host in both directions. InjectScript registers a
 * document-creation script that defines an internal object and window.brirelorApp, whose stubs
 * post {functionName, args} messages. OnWebMessageReceived matches the name against methods
 * collected by reflection in the constructor, and ProcessWebMessage invokes the match with
 * JSON-decoded arguments. Page actions raise .NET events, read or write IWebViewStorage, or store
 * a callback name in Callbacks. The host answers later through the RespondTo methods, which run
 * callbackName(json) in the page, so a subscribe for an action must come before its RespondTo call
 * can succeed.
 */
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.Models;
using Brirelor.Services;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Brirelor.Common.Abstractions;

namespace Brirelor.WebView
{
    /// <summary>
    /// Bridges one WebView2 page to the app: injects window.brirelorApp and the internal helpers,
    /// dispatches page calls by reflection on attributed methods, and pushes subscribed events back
    /// through named JavaScript callbacks.
    /// </summary>
    public abstract class BaseWebViewMessageHandler : IWebViewMessageHandler
    {
        /// <summary>
        /// These are the action names the page passes to subscribe. The Do* names, get_data and
        /// do_set_data are handled at once; the Subscribe* names are stored as keys in Callbacks.
        /// </summary>
        protected const string ReadyStateComplete = "ready_state_complete";
        protected const string GetData = "get_data";
        protected const string DoSetData = "do_set_data";
        protected const string DoCloseWindow = "do_close_window";
        protected const string DoHideWindow = "do_hide_window";
        protected const string DoOpenTestNC = "do_open_test_nc";
        protected const string DoShowWidget = "do_show_widget";
        protected const string DoOpenPreferences = "do_open_preferences";
        protected const string DoOpenBrirelorApp = "do_open_brirelor_app";
        protected const string SubscribeCloseEvent = "subscribe_close_event";
        protected const string SubscribeMicNCState = "subscribe_mic_nc_state";
        protected const string SubscribeSpeakerNCState = "subscribe_speaker_nc_state";
        protected const string SubscribeMicCallStart = "subscribe_mic_call_start";
        protected const string SubscribeSpeakerCallStart = "subscribe_speaker_call_start";
        protected const string SubscribeMicCallEnd = "subscribe_mic_call_end";
        protected const string SubscribeSpeakerCallEnd = "subscribe_speaker_call_end";

        public event EventHandler HideWindowRequested;
        public event EventHandler CloseWindowRequested;
        public event EventHandler<AudioDeviceKind> ActiveCallsInfoRequested;
        public event EventHandler MouseEntered;
        public event EventHandler MouseLeft;
        /// <summary>
        /// Carries the paint-wait result from the injected script. It is 0 when paint entries
        /// existed at once, 1 to 51 for the poll that found them, and -1 when polling gave up; it
        /// is also 0 when the argument cannot be converted.
        /// </summary>
        public event EventHandler<int> ReadyStateCompleted;
        public event EventHandler OpenTestNCRequested;
        public event EventHandler ShowWidgetRequested;
        public event EventHandler OpenPreferencesRequested;
        public event EventHandler OpenBrirelorAppRequested;

        private readonly ILogger _logger;
        /// <summary>
        /// Resolved from the container when the handler is constructed; GetDataFromApp reads
        /// through this instance.
        /// </summary>
        private readonly IWebViewStorage _webViewStorage = ServiceContainer.Instance.Resolve<IWebViewStorage>();
        private readonly WebView2 _webView;
        private readonly string _dataToInject;
        /// <summary>
        /// Copied into the page as brirelorApp.actions; the base class itself does not check
        /// actions against it.
        /// </summary>
        private readonly List<string> _supportedActions;
        /// <summary>
        /// Raw JavaScript snippets that are appended after both objects in the injected script.
        /// </summary>
        private readonly List<string> _eventListeners;

        /// <summary>
        /// Filled once by the constructor. Each method named here becomes a window.brirelorApp
        /// function, and its name is matched case-insensitively on dispatch.
        /// </summary>
        private List<MethodInfo> _brirelorAppMethodInfos = new List<MethodInfo>();
        /// <summary>
        /// Same role for the internal object. Dispatch searches this list first, so an internal
        /// name wins over a brirelorApp name that differs only in case.
        /// </summary>
        private List<MethodInfo> _internalMethodInfos = new List<MethodInfo>();

        /// <summary>
        /// Maps a subscribed action to the JavaScript function name the page gave. There is one
        /// entry per action, and it can only be replaced after unsubscribe because Add rejects a
        /// duplicate key.
        /// </summary>
        protected Dictionary<string, string> Callbacks = new Dictionary<string, string>();

        /// <summary>
        /// Accepts a dotted chain of JavaScript identifiers, such as handlers.onClose or $cb_1.
        /// Anything with brackets, parentheses, spaces or quotes, such as foo() or a['b'], fails,
        /// so the built script is always a single call of the form name(json).
        /// </summary>
        private static readonly Regex CallbackNamePattern =
            new Regex(@"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$", RegexOptions.CultureInvariant);

        private static bool IsValidCallbackName(string callback)
        {
            return !string.IsNullOrEmpty(callback) && CallbackNamePattern.IsMatch(callback);
        }

        /// <summary>
        /// Once the document completes, reports readiness through internal.readyStateComplete: 0 if
        /// paint entries already exist, otherwise it polls every 200 ms. Traced: the first poll
        /// runs with retry 1, and a call entered with retry 51 fails 51 &gt; 50 and reports -1. At
        /// most 51 polls, about 10.2 seconds, are made before giving up.
        /// </summary>
        [JsonIgnore]
        protected const string ReadyStateEventListener = @"document.addEventListener('readystatechange', () => {
            if (document.readyState === ""complete"") {
                let ep_entry = performance.getEntriesByType('paint');
                window.brirelorApp.log('---- EntriesByType_Paint (-): ' + JSON.stringify(performance.getEntriesByType('paint')));
                if (typeof(ep_entry) === ""object"" && ep_entry.length > 0)
                {
                    internal.readyStateComplete(0);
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
                    internal.readyStateComplete(-1);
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
                        internal.readyStateComplete(retry);
                        window.brirelorApp.log('---- PerformanceJson: ' + JSON.stringify(performance));
                    }
                }, timeout);
        }
        ";

        /// <summary>
        /// These protected raisers let subclasses fire the mouse events from their own internal
        /// functions.
        /// </summary>
        protected void OnMouseEntered()
        {
            MouseEntered?.Invoke(this, EventArgs.Empty);
        }

        protected void OnMouseLeft()
        {
            MouseLeft?.Invoke(this, EventArgs.Empty);
        }

        private void OnHideWindowRequested()
        {
            HideWindowRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnCloseWindowRequested()
        {
            CloseWindowRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnActiveCallsInfoRequested(AudioDeviceKind audioDeviceKind)
        {
            ActiveCallsInfoRequested?.Invoke(this, audioDeviceKind);
        }

        private void OnOpenTestNCRequested()
        {
            OpenTestNCRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnShowWidgetRequested()
        {
            ShowWidgetRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnOpenPreferencesRequested()
        {
            OpenPreferencesRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnOpenBrirelorAppRequested()
        {
            OpenBrirelorAppRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Expects data as JSON with a key field and answers once to the given callback with action
        /// get_data and the stored key and value. A parse or storage failure is only logged, and in
        /// that case this method never calls the page's callback.
        /// </summary>
        protected void GetDataFromApp(string data, string callback)
        {
            try
            {
                var eventData = JsonConvert.DeserializeObject<WebViewDataFromApp>(data);
                var value = _webViewStorage.Get(eventData.Key);

                RespondToOneTimeActionEvent(GetData, "success", callback, new GetDataEventResponseData { Key = eventData.Key, Value = value });
            }
            catch (Exception e)
            {
                _logger.LogError(e);
            }
        }

        /// <summary>
        /// Expects JSON with key and value fields and writes them through to storage. It sends no
        /// reply, so the page gets neither confirmation nor error.
        /// </summary>
        protected void SetDataToApp(string data)
        {
            try
            {
                var webViewStorage = ServiceContainer.Instance.Resolve<IWebViewStorage>();
                var eventData = JsonConvert.DeserializeObject<WebViewDataToApp>(data);
                webViewStorage.Set(eventData.Key, eventData.Value);
            }
            catch (Exception e)
            {
                _logger.LogError(e);
            }
        }

        /// <summary>
        /// Answers a request whose callback arrived with the request rather than from Callbacks.
        /// Returns false only when the name fails CallbackNamePattern; true means the script was
        /// handed to ExecuteScriptAsync without awaiting, not that it ran.
        /// </summary>
        protected bool RespondToOneTimeActionEvent(string actionName, string result, string callback, WebViewResponseData data)
        {
            if (!IsValidCallbackName(callback))
            {
                _logger.LogError($"Callback for {actionName} is not a valid function name");

                return false;
            }

            var response = new Response
            {
                Action = actionName,
                Result = result,
                Data = data
            };

            // Data is declared as the empty base type, but Json.NET writes the properties of the
            // runtime subclass, so the page sees action, result and a data object such as key and
            // value.
            var jsonResponse = JsonConvert.SerializeObject(response, Formatting.Indented);
            var script = callback + "(" + jsonResponse + ")";
            _webView.ExecuteScriptAsync(script);
            return true;
        }
        /// <summary>
        /// Pushes an event to the callback stored by subscribe. Returns false when the page has not
        /// subscribed to the action or has unsubscribed, or when the stored name is not a valid
        /// function name; stored names are only checked here.
        /// </summary>
        protected bool RespondToMultiTimeActionEvent(string actionName, string result, WebViewResponseData data)
        {
            if (!Callbacks.ContainsKey(actionName))
            {
                _logger.LogError($"Callback for {actionName} is not available");

                return false;
            }

            var response = new Response
            {
                Action = actionName,
                Result = result,
                Data = data
            };

            var jsonResponse = JsonConvert.SerializeObject(response, Formatting.Indented);
            var callback = Callbacks[actionName];
            if (!IsValidCallbackName(callback))
            {
                _logger.LogError($"Callback for {actionName} is not a valid function name");

                return false;
            }

            var script = callback + "(" + jsonResponse + ")";
            _webView.ExecuteScriptAsync(script);
            return true;
        }

        /// <summary>
        /// Scans the runtime type, so subclass methods carrying the attributes are exposed to the
        /// page too; a method with both attributes counts only as a brirelorApp function.
        /// </summary>
        public BaseWebViewMessageHandler(WebView2 webView, string dataToInject, List<string> supportedActions, List<string> eventListeners)
        {
            _logger = LogWrapper.GetLogger(nameof(BaseWebViewMessageHandler));
            _webView = webView;
            _dataToInject = dataToInject;
            _supportedActions = supportedActions;
            _eventListeners = eventListeners;

            var methodInfos = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
                BindingFlags.NonPublic);

            foreach (var methodInfo in methodInfos)
            {
                if (Attribute.IsDefined(methodInfo, typeof(WebViewFunctionAttribute)))
                {
                    _brirelorAppMethodInfos.Add(methodInfo);
                }
                else if (Attribute.IsDefined(methodInfo, typeof(WebViewInternalFunctionAttribute)))
                {
                    _internalMethodInfos.Add(methodInfo);
                }
            }
        }

        /// <summary>
        /// Each RespondTo method passes on the multi-time result, so false tells the caller the
        /// page is not listening for that event.
        /// </summary>
        public bool RespondToCloseEvent()
        {
            return RespondToMultiTimeActionEvent(SubscribeCloseEvent, "success", new SubscribeCloseEventResponseData { DoAction = true });
        }

        public bool RespondToMicNCStateChangedEvent(bool state)
        {
            return RespondToMultiTimeActionEvent(SubscribeMicNCState, "success", new SubscribeMicNCStateResponseData { MicNcState = state });
        }

        public bool RespondToSpeakerNCStateChangedEvent(bool state)
        {
            return RespondToMultiTimeActionEvent(SubscribeSpeakerNCState, "success", new SubscribeSpeakerNCStateResponseData { SpeakerNcState = state });
        }

        public bool RespondToMicCallStartEvent(string displayName, bool isFirstCall)
        {
            return RespondToMultiTimeActionEvent(SubscribeMicCallStart, "success", new SubscribeMicCallStartResponseData { AppName = displayName, IsFirst = isFirstCall });
        }

        public bool RespondToSpeakerCallStartEvent(string displayName, bool isFirstCall)
        {
            return RespondToMultiTimeActionEvent(SubscribeSpeakerCallStart, "success", new SubscribeSpeakerCallStartResponseData { AppName = displayName, IsFirst = isFirstCall });
        }

        public bool RespondToMicCallEndEvent(string displayName)
        {
            return RespondToMultiTimeActionEvent(SubscribeMicCallEnd, "success", new SubscribeMicCallEndResponseData { AppName = displayName });
        }

        public bool RespondToSpeakerCallEndEvent(string displayName)
        {
            return RespondToMultiTimeActionEvent(SubscribeSpeakerCallEnd, "success", new SubscribeSpeakerCallEndResponseData { AppName = displayName });
        }

        /// <summary>
        /// Needs CoreWebView2 to be initialized. The script is registered for documents created
        /// afterwards, so it applies from the next navigation on. Each call also adds another
        /// WebMessageReceived handler, so calling this twice makes each page message dispatch
        /// twice.
        /// </summary>
        public async Task InjectScript()
        {
            var script = new StringBuilder();
            script.AppendLine(@"console.log('Injecting window.brirelorApp');");
            // sendMessage stringifies each argument separately, so every argument reaches
            // ProcessWebMessage as its own JSON text. The key names come from WebViewMessage's
            // JsonProperty attributes, so both sides use the same keys.
            script.AppendLine(@"internal = { sendMessage: (functionName, args) => window.chrome.webview.postMessage({ "
                + $"{WebViewMessage.GetJsonPropertyName(nameof(WebViewMessage.FunctionName))}: functionName, " +
                $"{WebViewMessage.GetJsonPropertyName(nameof(WebViewMessage.Args))}: args.map((x) => JSON.stringify(x))" +
            "})");
            script.AppendLine(",");
            script.AppendLine($"{InternalFunctionsStringBuilder()}");
            script.AppendLine("};");

            script.AppendLine("window.brirelorApp = {");
            script.AppendLine("  data: ");
            // Inserted verbatim as a JavaScript expression. It must be valid script, such as a
            // JSON object, or the whole injected script fails to parse.
            script.AppendLine(_dataToInject + ",");
            script.AppendLine("");
            script.AppendLine($"{BrirelorAppFunctionsStringBuilder()}");
            script.AppendLine($"{ConstructSupportedActionsString(_supportedActions)}");
            script.AppendLine("};");

            // Listeners go after both objects because they call internal and window.brirelorApp.
            script.AppendLine($"{EventListenersStringBuilder()}");

            _webView.WebMessageReceived += OnWebMessageReceived;

            await _webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script.ToString());
        }

        /// <summary>
        /// Exposed to the page as brirelorApp.log. Like every exposed function, it needs exactly
        /// the declared argument count, because ProcessWebMessage drops calls whose argument count
        /// differs.
        /// </summary>
        [WebViewFunction]
        public void log(string msg)
        {
            _logger.LogInfo(msg);
        }

        /// <summary>
        /// Page entry point for every action. The page must pass all three arguments, with null
        /// where a callback or data is not used, and actions not handled below fall through to
        /// Callbacks.
        /// </summary>
        [WebViewFunction]
        public void subscribe(string action, string callback, string data)
        {
            try
            {
                // Do* actions only raise the matching event and return, so no callback is stored
                // for them.
                if (action == DoHideWindow)
                {
                    OnHideWindowRequested();
                    return;
                }

                if (action == DoCloseWindow)
                {
                    OnCloseWindowRequested();
                    return;
                }

                if (action == DoOpenTestNC)
                {
                    OnOpenTestNCRequested();
                    return;
                }

                if (action == DoShowWidget)
                {
                    OnShowWidgetRequested();
                    return;
                }

                if (action == DoOpenPreferences)
                {
                    OnOpenPreferencesRequested();
                    return;
                }

                if (action == DoOpenBrirelorApp)
                {
                    OnOpenBrirelorAppRequested();
                    return;
                }

                if (action == DoSetData)
                {
                    SetDataToApp(data);
                    return;
                }

                if (action == GetData)
                {
                    GetDataFromApp(data, callback);
                    return;
                }

                // Any other action is stored, including names no responder uses. A second
                // subscribe for the same action throws in Add, is logged by the catch below, and
                // keeps the first callback.
                Callbacks.Add(action, callback);
                // Raised after the callback is stored, so a handler that answers at once through
                // RespondToMicCallStartEvent or RespondToSpeakerCallStartEvent already finds it.
                if (action == SubscribeMicCallStart)
                {
                    OnActiveCallsInfoRequested(AudioDeviceKind.Microphone);
                }
                else if (action == SubscribeSpeakerCallStart)
                {
                    OnActiveCallsInfoRequested(AudioDeviceKind.Speaker);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Error in webview function `subscribe`. Action: {action}, Data: {data}.");
            }
        }

        [WebViewFunction]
        public void unsubscribe(string action)
        {
            try
            {
                // Removing an action that was never subscribed just returns false; only a null
                // action throws and is logged.
                Callbacks.Remove(action);
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Error in webview function `unsubscribe`. Action: {action}.");
            }
        }

        /// <summary>
        /// Called from the injected ready-state script as internal.readyStateComplete.
        /// </summary>
        [WebViewInternalFunction]
        public void readyStateComplete(string data)
        {
            int retryCount = 0;
            try
            {
                // A value Convert.ToInt32 cannot parse is logged and reported as 0, which reads
                // the same as immediate success.
                retryCount = Convert.ToInt32(data);
            }
            catch
            {
                _logger.LogError($"Unable to cast {data} to Int32.");
            }

            ReadyStateCompleted?.Invoke(this, retryCount);
        }

        /// <summary>
        /// Names go verbatim between single quotes, each with a trailing comma. For example,
        /// get_data yields actions: [ 'get_data', ], which JavaScript accepts.
        /// </summary>
        private string ConstructSupportedActionsString(List<string> supportedActions)
        {
            StringBuilder actionStringBuilder = new StringBuilder();
            actionStringBuilder.AppendLine("actions: [");
            foreach (var action in supportedActions)
            {
                actionStringBuilder.AppendLine("'" + action + "',");
            }

            actionStringBuilder.AppendLine("],");
            return actionStringBuilder.ToString();
        }

        /// <summary>
        /// Each method becomes name: function () {...} followed by a comma; the trailing comma is
        /// valid inside the object literal.
        /// </summary>
        private string BrirelorAppFunctionsStringBuilder()
        {
            var sb = new StringBuilder();
            foreach (var methodInfo in _brirelorAppMethodInfos)
            {
                sb.Append(ConstructJsonFunction(methodInfo));
                sb.AppendLine(",");
            }

            return sb.ToString();
        }

        private string InternalFunctionsStringBuilder()
        {
            var sb = new StringBuilder();
            foreach (var methodInfo in _internalMethodInfos)
            {
                sb.Append(ConstructJsonFunction(methodInfo));
                sb.AppendLine(",");
            }

            return sb.ToString();
        }

        private string EventListenersStringBuilder()
        {
            var eventListenersSb = new StringBuilder();

            foreach (var eventListener in _eventListeners)
            {
                eventListenersSb.AppendLine(eventListener);
            }

            return eventListenersSb.ToString();
        }

        /// <summary>
        /// The stub forwards whatever arguments the caller passed. For example, log('hi') posts
        /// functionName log and args containing the JSON text "hi".
        /// </summary>
        private string ConstructJsonFunction(MethodInfo methodInfo)
        {
            return $"{methodInfo.Name}: function () {{ internal.sendMessage('{methodInfo.Name}', [...arguments])}}";
        }

        /// <summary>
        /// Unknown names are ignored silently. Malformed JSON, a missing args array, or an
        /// exception thrown by the invoked method all end in the catch below and are only logged.
        /// </summary>
        private void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var wm = JsonConvert.DeserializeObject<WebViewMessage>(e.WebMessageAsJson);

                var supportedInternalFunction = _internalMethodInfos.Find(mi =>
                            mi.Name.Equals(wm.FunctionName, StringComparison.OrdinalIgnoreCase));

                if (supportedInternalFunction != null)
                {
                    ProcessWebMessage(wm, supportedInternalFunction);
                    return;
                }

                var supportedBrirelorAppFunction = _brirelorAppMethodInfos.Find(mi =>
                            mi.Name.Equals(wm.FunctionName, StringComparison.OrdinalIgnoreCase));

                if (supportedBrirelorAppFunction != null)
                {
                    ProcessWebMessage(wm, supportedBrirelorAppFunction);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(OnWebMessageReceived)}(). WebMessageAsJson: {e.WebMessageAsJson}.");
            }
        }

        private void ProcessWebMessage(WebViewMessage webViewMessage, MethodInfo methodInfo)
        {
            // The parameter count must match exactly. Each argument is then decoded separately
            // into its parameter's type, for example 1.5 into a double for mouseEnter.
            var parameters = methodInfo.GetParameters();

            if (parameters.Length != webViewMessage.Args.Length)
            {
                return;
            }

            var methodArgs = new List<object>();
            for (var i = 0; i < parameters.Length; i++)
            {
                var parameterType = parameters[i].ParameterType;
                var arg = webViewMessage.Args[i];

                methodArgs.Add(JsonConvert.DeserializeObject(arg, parameterType));
            }

            // Invokes on this instance, so methods declared in a subclass run against the subclass
            // object.
            methodInfo.Invoke(this, methodArgs.ToArray());
        }

        private class WebViewMessage
        {
            [JsonProperty("functionName")]
            public string FunctionName { get; set; }

            [JsonProperty("args")]
            public string[] Args { get; set; }

            /// <summary>
            /// Reads the JsonProperty name, for example functionName for FunctionName, so the
            /// injected sendMessage uses the keys Json.NET expects. A property without the
            /// attribute would throw here.
            /// </summary>
            public static string GetJsonPropertyName(string propertyName)
            {
                return typeof(WebViewMessage).GetProperty(propertyName).GetCustomAttribute<JsonPropertyAttribute>().PropertyName;
            }
        }

        private class WebViewDataFromApp
        {
            [JsonProperty("key")]
            public string Key { get; set; }
        }

        private class WebViewDataToApp
        {
            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }
        private class Response
        {
            [JsonProperty("action")]
            public string Action { get; set; }

            [JsonProperty("result")]
            public string Result { get; set; }

            [JsonProperty("data")]
            public WebViewResponseData Data { get; set; }
        }

        /// <summary>
        /// Empty base class so Response.Data can carry any of the payload classes below.
        /// </summary>
        protected class WebViewResponseData
        {
        }

        private class GetDataEventResponseData : WebViewResponseData
        {
            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }

        private class SubscribeCloseEventResponseData : WebViewResponseData
        {
            [JsonProperty("doAction")]
            public bool DoAction { get; set; }
        }

        private class SubscribeMicNCStateResponseData : WebViewResponseData
        {
            /// <summary>
            /// Payload keys mix snake_case and camelCase as the attributes set them, and the page
            /// reads exactly these names.
            /// </summary>
            [JsonProperty("mic_nc_state")]
            public bool MicNcState { get; set; }
        }

        private class SubscribeSpeakerNCStateResponseData : WebViewResponseData
        {
            [JsonProperty("speaker_nc_state")]
            public bool SpeakerNcState { get; set; }
        }

        private class SubscribeMicCallStartResponseData : WebViewResponseData
        {
            [JsonProperty("app_name")]
            public string AppName { get; set; }

            [JsonProperty("is_first")]
            public bool IsFirst { get; set; }
        }

        private class SubscribeSpeakerCallStartResponseData : WebViewResponseData
        {
            [JsonProperty("app_name")]
            public string AppName { get; set; }

            [JsonProperty("is_first")]
            public bool IsFirst { get; set; }
        }

        private class SubscribeMicCallEndResponseData : WebViewResponseData
        {
            [JsonProperty("app_name")]
            public string AppName { get; set; }
        }

        private class SubscribeSpeakerCallEndResponseData : WebViewResponseData
        {
            [JsonProperty("app_name")]
            public string AppName { get; set; }
        }
    }
}
