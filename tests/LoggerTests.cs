/*
 * These tests run the Logger inside a host and check the JSON bodies that reach a LoggingServer.
 * The server is made reachable by pointing WebRequest.DefaultWebProxy at its port. The server
 * records each body in its posted list and also writes it to a temp file. Posted polls that list,
 * and reflection reaches the logger's private queues and send method. Dispose empties both queues
 * before quitting, so leftovers are never posted to the next test's server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The usage logger in the host's scene, posting to the logging service's stand-in through the
/// proxy that web requests follow.
/// </summary>
public class LoggerTests : IDisposable
{
    private readonly string mstr_file = Path.GetTempFileName();
    private readonly LoggingServer mobj_server;
    private Host mobj_host;

    public LoggerTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        // Port 0 is passed, and the port actually in use is then read back from Port.
        mobj_server = new LoggingServer(0, mstr_file);
        mobj_server.Start();
        // The proxy must be set before NewLogger, because the logger checks the connection when
        // the host is built.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + mobj_server.Port);
    }

    /// <summary>
    /// Drops what the logger has not sent, so that its last drain posts nothing to the next test's
    /// service, and quits, as the game does.
    /// </summary>
    public void Dispose()
    {
        ((ConcurrentQueue<LogEvent>)typeof(Logger).GetField("event_Queue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Logger.logger)).Clear();
        ((ConcurrentQueue<LogException>)typeof(Logger).GetField("exception_Queue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Logger.logger)).Clear();
        // Every test must call NewLogger, because the host it creates is the one that quits here.
        mobj_host.Run("escape");
        mobj_server.Stop();
    }

    /// <summary>
    /// The scene with a named player, its logger checked against the proxy set now.
    /// </summary>
    private Logger NewLogger()
    {
        SynchronizationContext.SetSynchronizationContext(null);
        mobj_host = new Host();
        mobj_host.Run("name Ann");
        return Logger.logger;
    }

    /// <summary>
    /// The posted bodies once there are at least that many, waiting at most the seconds.
    /// </summary>
    private List<JObject> Posted(int count, int seconds = 10)
    {
        // This polls every 100 ms, at most seconds×10 times. If fewer bodies have come in, it
        // returns what is there, and the test's own count check fails.
        for (int i = 0; i < seconds * 10 && mobj_server.posted.Count < count; i++)
        {
            Thread.Sleep(100);
        }
        // The lock is held while the bodies are copied, because more may still be arriving.
        lock (mobj_server.posted)
        {
            return mobj_server.posted.Select(JObject.Parse).ToList();
        }
    }

    [Fact]
    public void AnEventIsPostedWithTheUserAndDevice()
    {
        NewLogger().Log("shot", "6.5");
        JObject posted = Posted(1).Single();
        Assert.Equal("Ann", (string)posted["Username"]);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)posted["UniqueId"]);
        Assert.Equal("shot", (string)posted["Key"]);
        Assert.Equal("6.5", (string)posted["Value"]);
        // The file gets the same body, with Username as its first field.
        Assert.StartsWith("{\"Username\":\"Ann\"", File.ReadAllText(mstr_file));
    }

    [Fact]
    public void XmlItemsGoOutAsOneEventAndAreClearedAfter()
    {
        Logger logger = NewLogger();
        logger.AddXMLItem("inning", "1");
        logger.AddXMLItem("score", "3");
        logger.LogXML("match");
        // A second batch with no items added shows that the first LogXML cleared the list.
        logger.LogXML("empty");
        List<JObject> posted = Posted(2);
        Assert.Equal("match", (string)posted[0]["Key"]);
        Assert.Contains("<item>\n    <key>inning</key>\n    <value>1</value>\n  </item>\n  <item>\n    <key>score</key>\n    <value>3</value>", ((string)posted[0]["Value"]).Replace("\r", string.Empty));
        Assert.DoesNotContain("<item>", (string)posted[1]["Value"]);
    }

    [Fact]
    public void AnErrorGoesOutWithTheDeviceBeforeTheEvents()
    {
        Logger logger = NewLogger();
        logger.Log("shot", "6.5");
        logger.LogError("boom", "at Puck.Update");
        // The error arrives first even though it was logged after the event.
        List<JObject> posted = Posted(2);
        Assert.Equal("boom", (string)posted[0]["exceptionError"]);
        Assert.Equal("at Puck.Update", (string)posted[0]["stackTrace"]);
        Assert.Equal(SystemInfo.deviceModel, (string)posted[0]["deviceModel"]);
        Assert.Equal(SystemInfo.operatingSystem, (string)posted[0]["operationSystem"]);
        Assert.Equal(SystemInfo.processorType, (string)posted[0]["processor"]);
        Assert.Equal(SystemInfo.systemMemorySize.ToString(), (string)posted[0]["memory"]);
        Assert.Equal("shot", (string)posted[1]["Key"]);
    }

    [Fact]
    public void NothingIsLostWhileTheServiceIsUnreachable()
    {
        // Starting and then stopping a server gives a port where nothing is listening.
        LoggingServer gone = new LoggingServer(0, Path.GetTempFileName());
        gone.Start();
        gone.Stop();
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + gone.Port);
        Logger logger = NewLogger();
        Assert.False(logger.hasConnection);
        // Past the worker's first checks, which fail; then a check that passes, and a send
        // that fails.
        Thread.Sleep(1500);
        // Forcing the flag on makes the worker try to send; the send fails and the flag goes back
        // to false.
        logger.hasConnection = true;
        logger.Log("shot", "kept");
        for (int i = 0; i < 50 && logger.hasConnection; i++)
        {
            Thread.Sleep(100);
        }
        Assert.False(logger.hasConnection);

        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + mobj_server.Port);
        Assert.Empty(mobj_server.posted);
        logger.hasConnection = true;
        // Once the live server is in place, three bodies arrive in order: the failure's exception,
        // a note about the failed request, and the event that was kept.
        List<JObject> posted = Posted(3, 40);
        Assert.StartsWith("Exception Error #51: ", (string)posted[0]["exceptionError"]);
        Assert.Equal("event_log_web_request_failed", (string)posted[1]["Key"]);
        Assert.Equal("kept", (string)posted[2]["Value"]);
    }

    [Fact]
    public void PastTheCapErrorsStopAfterTheCapsMessage()
    {
        // Port 1 cannot be reached, so nothing leaves the queues during the test.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
        Logger logger = NewLogger();
        for (int i = 1; i <= 60; i++)
        {
            logger.LogError("error " + i, "stack");
        }
        ConcurrentQueue<LogException> queue = (ConcurrentQueue<LogException>)typeof(Logger).GetField("exception_Queue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logger);
        LogException[] kept = queue.ToArray();
        // Of 60 errors, the queue keeps the first 52 followed by one cap message that carries the
        // user name; errors 53 to 60 are dropped.
        Assert.Equal(53, kept.Length);
        Assert.Equal("error 52", kept[51].exceptionError);
        Assert.Equal("Max error count hit. Shutdown exception logging.", kept[52].exceptionError);
        Assert.Equal("Ann", kept[52].username);
    }

    [Fact]
    public void AFailedNoteOfAFailureIsRequeuedWithoutANoteOfItsOwn()
    {
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
        Logger logger = NewLogger();
        MethodInfo send = typeof(Logger).GetMethod("LogEvent", BindingFlags.NonPublic | BindingFlags.Instance);
        ConcurrentQueue<LogEvent> queue = (ConcurrentQueue<LogEvent>)typeof(Logger).GetField("event_Queue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logger);
        // The private send is called directly. On failure, it puts a failure note at the head of
        // the queue and the event behind it.
        send.Invoke(logger, new object[] { new LogEvent { Key = "shot", Value = "kept" } });
        LogEvent note;
        Assert.True(queue.TryDequeue(out note));
        Assert.Equal("event_log_web_request_failed", note.Key);
        // Sending the note fails too; the note goes back to the tail, and no second note is added.
        send.Invoke(logger, new object[] { note });
        Assert.Equal(new[] { "kept", note.Value }, queue.Select(e => e.Value));
    }
}
