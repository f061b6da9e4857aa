using UnityEngine;
using System;
using System.Collections;
using System.Net;
using System.IO;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;
using System.Threading;

/// <summary>
/// Singleton that queues usage events and exceptions on the main thread and posts them as JSON from
/// a background worker thread.
/// </summary>
public class Logger : MonoBehaviour {

    #region Constructor

    public static Logger logger;
    /// <summary>
    /// Tick count (100 ns units) after which the worker re-checks connectivity; zero forces a check
    /// on the first loop pass.
    /// </summary>
    private long nextCheck = 0;
    private const int CHECK_NETWORK_INTERVAL = 60;
    private const int CHECK_QUEUE_INTERVAL = 1000;
    private const int MAX_ERROR_COUNT = 50;

    #region Fields

    private BackgroundWorker bkgWorker;
    /// <summary>
    /// Event and exception payloads go to separate endpoints; both are posted with HTTP POST and a
    /// 20 second timeout.
    /// </summary>
    private const string POST_EVENT = "http://services.gamelogging.example/logging/event/";
    private const string POST_EXCEP = "http://services.gamelogging.example/logging/exception/";
    /// <summary>
    /// Filled from the main thread and drained from the worker thread, so both are concurrent
    /// queues.
    /// </summary>
    private ConcurrentQueue<LogEvent> event_Queue;
    private ConcurrentQueue<LogException> exception_Queue;
    /// <summary>
    /// Parallel lists: entry i of xmlKey pairs with entry i of xmlValue, so both must always be
    /// added to together.
    /// </summary>
    private List<string> xmlKey;
    private List<string> xmlValue;

    #endregion

    #endregion

    #region Properties

    public bool hasException { get; set; }
    public bool hasConnection { get; set; }
    public bool cancelAsync { get; set; }
    public bool pendingData { get; set; }
    public string errorMsg { get; set; }

    #endregion

    #region Unity Methods

    private void Awake()
    {
        try
        {
            // Don't destroy on load.
            if (logger == null)
            {
                // The first instance survives scene loads and becomes the shared logger; any later
                // copy destroys itself.
                DontDestroyOnLoad(this.gameObject);
                logger = this;
            }
            else if (logger != null)
            {
                // The queues and worker below are still created on the duplicate before it is
                // destroyed.
                Destroy(this.gameObject);
            }

            // Initialize the queues.
            event_Queue = new ConcurrentQueue<LogEvent>();
            exception_Queue = new ConcurrentQueue<LogException>();
            xmlKey = new List<string>();
            xmlValue = new List<string>();

            // Initialize Background Worker.
            bkgWorker = new BackgroundWorker();
            // Cancellation is signalled through the cancelAsync flag rather than the worker's own
            // cancellation property.
            bkgWorker.WorkerSupportsCancellation = true;
            bkgWorker.WorkerReportsProgress = false;
            bkgWorker.DoWork += BkgWorker_DoWork;
            // The worker checks the internet connection first, off the main thread.
            bkgWorker.RunWorkerAsync();
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Background Worker DoWork Event Handle.
    /// </summary>
    private void BkgWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        try
        {
            // Check internet connection.
            hasConnection = CheckConnection("http://www.google.com");

            // Exceptions are sent before events, and each send is followed by a half-second pause
            // to space requests out.
            while (!cancelAsync)
            {
                try
                {
                    // Check if there are any events or exceptions to be logged.
                    if (event_Queue.Count > 0 || exception_Queue.Count > 0)
                    {
                        // Check if there is an internet connection.
						if(hasConnection)
						{
							// Send exception if any first.
							if (exception_Queue.Count > 0)
							{
                                // A failed send re-enqueues the item at the back and clears
                                // hasConnection, so the next pass waits 30 seconds.
                                exception_Queue.TryDequeue(out LogException logException);
                                LogException(logException);
                            }
                            else
							{
                                event_Queue.TryDequeue(out LogEvent logEvent);
                                LogEvent(logEvent);
                                // Still set while events are queued, a failed send's among them.
                                pendingData = !event_Queue.IsEmpty;
                            }
						
							Thread.Sleep(500);
						}
						else
						{
							// Sleep 30 seconds before checking network.
							Thread.Sleep(30000);
						}
                    }
					else
					{
						// While waiting for a new event, sleep for 1 second.
                    	Thread.Sleep(CHECK_QUEUE_INTERVAL);
					}

					if ( DateTime.Now.Ticks > nextCheck )
					{
						nextCheck = DateTime.Now.Ticks + TimeSpan.TicksPerSecond * CHECK_NETWORK_INTERVAL;
						hasConnection = CheckConnection("http://www.google.com");
					}
                }
                catch (System.Exception ex)
                {
                    // A failed pass keeps only the message; the loop goes on.
                    errorMsg = ex.Message;
                }
            }

            // Submit pending events or exceptions at close of application.
            while ((event_Queue.Count > 0 || exception_Queue.Count > 0) && hasConnection)
            {
				// Send exception if any first.
				if (exception_Queue.Count > 0)
				{
                    exception_Queue.TryDequeue(out LogException logException);
                    LogException(logException);
                }
                else
				{
                    event_Queue.TryDequeue(out LogEvent logEvent);
                    LogEvent(logEvent);
                }
				
				Thread.Sleep(500);
            }
        }
        catch (System.Exception ex)
        {
            errorMsg = ex.Message;
        }
    }

	#endregion
	
    #region Methods

    /// <summary>
    /// Writes a log event in the client database.
    /// </summary>
    /// <param name="key">Log key name.</param>
    /// <param name="value">Log value string.</param>
    public void Log(string key, string value)
    {
        // Stamps the event with the current user identity at enqueue time, not at send time.
        LogEvent logEvent = new LogEvent();
        try
        {
            logEvent.Username = AndroidUser.username;
            logEvent.UniqueId = AndroidUser.uniqueID;
            logEvent.Key = key;
            logEvent.Value = value;

            event_Queue.Enqueue(logEvent);
            pendingData = true;
        }
        catch (Exception ex)
        {
            errorMsg = ex.Message;
        }
    }

    /// <summary>
    /// Adds Key and Value to xml list.
    /// </summary>
    /// <param name="key">XML element Name.</param>
    /// <param name="value">XML element value.</param>
    public void AddXMLItem(string key, string value)
    {
        // Items accumulate until the next LogXML call serialises and clears them.
        try
        {
            xmlKey.Add(key);
            xmlValue.Add(value);
        }
        catch (Exception ex)
        {
            errorMsg = ex.Message;
        }
    }

    /// <summary>
    /// Creates an xml string and enqueues the Log.
    /// </summary>
    /// <param name="key">Log key name.</param>
    public void LogXML(string key)
    {
        // Builds one event whose value is an XML document of the form data/item/key,value from all
        // pending items.
        LogEvent logEvent = new LogEvent();
        try
        {
            logEvent.Username = AndroidUser.username;
            logEvent.UniqueId = AndroidUser.uniqueID;
            logEvent.Key = key;

            // Create XML file.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.NewLineOnAttributes = true;
            xmlWriterSettings.Encoding = System.Text.Encoding.UTF8;

            var sb = new System.Text.StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(sb, xmlWriterSettings))
            {
                xmlWriter.WriteStartDocument();
                
                xmlWriter.WriteStartElement("data");

                for(int i = 0; i < xmlKey.Count; i++)
                {
                    xmlWriter.WriteStartElement("item");
                    xmlWriter.WriteElementString("key",xmlKey[i]);
                    xmlWriter.WriteElementString("value",xmlValue[i]);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndDocument();

                xmlWriter.Flush();
                xmlWriter.Close();
            }
            logEvent.Value = sb.ToString();

            event_Queue.Enqueue(logEvent);

            // Reached only if the event was enqueued; on failure the pending items are kept for
            // the next call.
            xmlKey.Clear();
            xmlValue.Clear();
        }
        catch (Exception ex)
        {
            errorMsg = ex.Message;
        }
    }

    /// <summary>
    /// Logs user errors to the database.
    /// </summary>
    /// <param name="errorMsg">Error message.</param>
    /// <param name="stackTrace">Exception stack trace.</param>
    public void LogError(string errorMsg, string stackTrace)
    {
        LogException logException = new LogException();
        try
        {
            // Exceptions carry device details in addition to the user identity that events carry.
            logException.username = AndroidUser.username;
            logException.uniqueId = AndroidUser.uniqueID;
            logException.deviceModel = AndroidUser.model;
            logException.operationSystem = AndroidUser.os;
            logException.processor = AndroidUser.processor;
            logException.memory = AndroidUser.memory;
            logException.exceptionError = errorMsg;
            logException.stackTrace = stackTrace;

            // Stop recording exceptions after hitting the maximum allowable errors.
            if (exception_Queue.Count > MAX_ERROR_COUNT && hasException == false)
            {
                hasException = true;
                exception_Queue.Enqueue(logException);

                // The cap's message goes in a LogException of its own, so the error above keeps
                // its message.
                exception_Queue.Enqueue(new LogException
                {
                    username = logException.username,
                    uniqueId = logException.uniqueId,
                    deviceModel = logException.deviceModel,
                    operationSystem = logException.operationSystem,
                    processor = logException.processor,
                    memory = logException.memory,
                    exceptionError = "Max error count hit. Shutdown exception logging.",
                    stackTrace = stackTrace
                });
            }

            if (hasException == false)
            {
                exception_Queue.Enqueue(logException);
            }
        }
        catch (Exception ex)
        {
            errorMsg = ex.Message;
        }
    }

    /// <summary>
    /// Log exception in database.
    /// </summary>
    /// <param name="logException">Exception Log.</param>
    private bool LogException(LogException logException)
    {
        // Returns false on a non-OK status or on any exception; in both cases hasConnection is
        // cleared.
        string jsonRequest = string.Empty;
        try
        {
            jsonRequest = JsonConvert.SerializeObject(logException);

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonRequest);

            Debug.Log("Sent JSON: " + jsonRequest);

            WebRequest request = WebRequest.Create(POST_EXCEP);
            request.ContentType = "application/json";
            request.ContentLength = bytes.Length;
            request.Method = "POST";
            request.Timeout = 20000;


            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            using (System.Net.WebResponse response = request.GetResponse())
            {
                // A non-OK status drops the exception without requeueing it, and only logs an
                // event about it.
                if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK)
                {
                    hasConnection = false;
                    Log("log_exception_bad_web_request", ((HttpWebResponse)response).StatusDescription);
                    return false;
                }
            }
        }
        catch (System.Exception ex)
        {
            Log("event_exception_web_request_failed",ex.Message);
            // Requeued at the back, so exception order is not preserved across retries.
            exception_Queue.Enqueue(logException);
            hasConnection = false;
            errorMsg = ex.Message;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Log event in database.
    /// </summary>
    /// <param name="logEvent">Contains the key and value to log.</param>
    private bool LogEvent(LogEvent logEvent)
    {
        string jsonRequest = string.Empty;
        try
        {
            jsonRequest = JsonConvert.SerializeObject(logEvent);

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonRequest);

            WebRequest request = WebRequest.Create(POST_EVENT);
            request.ContentType = "application/json";
            request.ContentLength = bytes.Length;
            request.Method = "POST";
            request.Timeout = 20000;


            using (System.IO.Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            using (WebResponse response = request.GetResponse())
            {
                if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK)
                {
                    hasConnection = false;
                    Log("log_event_bad_web_request", ((HttpWebResponse)response).StatusDescription);
                    return false;
                }
            }
        }
        catch (System.Exception ex)
        {
            // A failed note of a failure is requeued alone, so notes do not nest in one another.
            if (logEvent.Key != "event_log_web_request_failed")
            {
                Log("event_log_web_request_failed", ex.Message + ". Failed request: key = " + logEvent.Key + " value = " + logEvent.Value);
            }
            // Each failed event send also queues an exception, which counts toward the
            // 50-exception cap in LogError.
            LogError("Exception Error #51: " + ex.Message, ex.StackTrace);
            // Requeued at the back, so event order is not preserved across retries.
            event_Queue.Enqueue(logEvent);
            hasConnection = false;
            errorMsg = ex.Message;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Check url internet connection.
    /// </summary>
    /// <param name="URL">Address of webpage to access.</param>
    /// <returns>True if a connection is established.</returns>
    public bool CheckConnection(String URL)
    {
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            // Five seconds, so a connectivity check blocks the worker at most about that long
            // before the request times out.
            request.Timeout = 5000;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            using (System.Net.WebResponse response = request.GetResponse())
            {
                if (((HttpWebResponse)response).StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }
        }
        catch (System.Exception ex)
        {
            errorMsg = ex.Message;
            return false;
        }
        // Reached when the response status is anything other than OK.
        return false;
    }

    /// <summary>
    /// Destroy Background Worker on destroy.
    /// </summary>
    private void OnDestroy()
    {
        // Only sets the flag; the worker then drains any remaining queues if a connection is
        // known.
        cancelAsync = true;
    }

    /// <summary>
    /// Destroy Background Worker on quit.
    /// </summary>
    private void OnApplicationQuit()
    {
        cancelAsync = true;
        bkgWorker.CancelAsync();
    }

    #endregion

}
