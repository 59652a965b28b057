/*
 * Checks AgentConnection against a joined pair of in-process connection ends: the test holds the
 * agent end, records each message sent to it in _received, and records each AgentEvent in _events.
 * Each test calls AgentConnection's methods and compares both lists with what it expects. The
 * stub's SendMessageAsync raises RequestReceived before it returns, so the lists are complete once
 * a call returns and no test awaits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DryFireAgentConnection;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Xunit;

public class AgentConnectionTests
{
    private readonly List<ValueSet> _received = new List<ValueSet>();
    private readonly List<AgentEventArgs> _events = new List<AgentEventArgs>();
    private readonly AppServiceConnection _agentEnd;
    private readonly AgentConnection _agent;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts with empty lists and a fresh
    /// pair of ends.
    /// </summary>
    public AgentConnectionTests()
    {
        var (pageEnd, agentEnd) = AppServiceConnection.CreatePair();
        _agentEnd = agentEnd;
        _agentEnd.RequestReceived += (sender, args) => _received.Add(args.Request.Message);
        _agent = new AgentConnection(pageEnd);
        _agent.AgentEvent += (sender, e) => _events.Add(e);
    }

    private static ValueSet Message(String key, object value, int cnx)
    {
        return new ValueSet { { key, value }, { "cnx", cnx } };
    }

    private void AssertEvents(params (int, String)[] expected)
    {
        // Events are compared as (connection, data) tuples, in the order they were raised.
        Assert.Equal(expected, _events.ConvertAll(e => (e.GetConnection(), e.GetData())));
    }

    [Fact]
    public void ConnectSendsClientData()
    {
        // With a null connection Connect is expected to return -1; with one it sends cnx 0 even
        // though no agent connection id has been set.
        Assert.Equal(-1, new AgentConnection(null).Connect("host:5000"));

        Assert.Equal(0, _agent.Connect("host:5000"));
        Assert.Equal(new[] { Message("client", "host:5000", 0) }, _received);
    }

    [Fact]
    public void SendSendsTextAndSavebinBytes()
    {
        Assert.Equal(-1, new AgentConnection(null).Send("hi"));
        // With a connection but no id set, Send is expected to return -2 and send nothing.
        Assert.Equal(-2, _agent.Send("hi"));
        Assert.Empty(_received);

        _agent.SetAgentConnectionId(3);
        Assert.Equal(0, _agent.Send("hi"));
        // The savebin prefix is expected to go under "bin" as ASCII bytes, where é has no code and
        // becomes ?, giving "savebin:a?".
        Assert.Equal(0, _agent.Send("savebin:aé"));
        Assert.Equal(new[] { Message("msg", "hi", 3), Message("bin", Encoding.ASCII.GetBytes("savebin:a?"), 3) }, _received);
    }

    [Fact]
    public void CloseSwingAndLoadFileSendTheirKeys()
    {
        _agent.SetAgentConnectionId(5);
        _agent.CloseConnection();
        _agent.SetSwingPort("COM4");
        _agent.LoadFile("drill.json");
        Assert.Equal(new[] { Message("close", "5", 5), Message("swing", "COM4", 5), Message("loadfile", "drill.json", 5) }, _received);
    }

    [Fact]
    public void SetConnectionKeepsOnlyTheFirst()
    {
        var (secondPageEnd, secondAgentEnd) = AppServiceConnection.CreatePair();
        var secondReceived = new List<ValueSet>();
        secondAgentEnd.RequestReceived += (sender, args) => secondReceived.Add(args.Request.Message);
        // A second SetConnection is expected to be ignored: Connect still reaches the first agent
        // end, and a message on the second end raises no event.
        _agent.SetConnection(secondPageEnd);

        _agent.Connect("host:5000");
        secondAgentEnd.SendMessageAsync(Message("rx", "ignored", 1));
        Assert.Single(_received);
        Assert.Empty(secondReceived);
        Assert.Empty(_events);
    }

    [Fact]
    public void AgentMessagesWithRxRaiseAgentEvent()
    {
        _agentEnd.SendMessageAsync(Message("rx", "hello", 7));
        // A message without "cnx" is expected to give connection 0; one without "rx" gives no
        // event.
        _agentEnd.SendMessageAsync(new ValueSet { { "rx", "no cnx" } });
        _agentEnd.SendMessageAsync(Message("other", "dropped", 7));
        AssertEvents((7, "hello"), (0, "no cnx"));
    }

    [Fact]
    public void LocalCommandsRaiseAgentEvent()
    {
        _agent.SetAgentConnectionId(4);
        _agent.BluetoothScan();
        _agent.GunMotionEvent("up");
        _agent.StartSimPluginDetection("on");
        _agent.GetSaveFilename("a.txt");
        _agent.ShotSound("2");
        _agent.sendProjection("p");
        // The first three events are expected with connection 0 despite id 4, and none of these
        // calls reaches the agent end.
        AssertEvents((0, "!ble"), (0, "!gm up"), (0, "!simplugon"), (4, "!getfile:a.txt"), (4, "!shot:2"), (4, "!proj:p"));
        Assert.Empty(_received);
    }
}
