using System;
using System.IO;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

// Every test drives the static link mutex and radio events of WavePort: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A modem stand-in on a free port, and a WavePort initialised on it with a configuration
/// from the test's output folder (where each module's default configuration is copied).</summary>
public sealed class StandIn : IDisposable
{
    public readonly ModemStandIn Modem = new ModemStandIn();
    public readonly WavePort Port = new WavePort();

    public StandIn(string config = "wavetalk.xml")
    {
        Modem.Start(0);
        Assert.True(Port.Init(OutputFile(config), "127.0.0.1", Modem.Port));
    }

    public static string OutputFile(string name)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
    }

    /// <summary>A module's interop getter or setter: draft in and out, error text on failure.</summary>
    public delegate bool Job(string address, string repeater, ref string draft, ref string error);

    /// <summary>Runs a job that must succeed and returns the draft it hands back.</summary>
    public static System.Xml.XmlElement Ok(Job job, string address, string draft = null)
    {
        string error = null;
        Assert.True(job(address, null, ref draft, ref error), error);
        return Xml(draft);
    }

    /// <summary>Runs a job that must fail and returns its error text.</summary>
    public static string Fails(Job job, string address, string draft = null)
    {
        string error = null;
        Assert.False(job(address, null, ref draft, ref error));
        return error;
    }

    /// <summary>A draft element, as a caller builds one.</summary>
    public static System.Xml.XmlElement Xml(string draft)
    {
        var doc = new System.Xml.XmlDocument();
        doc.LoadXml(draft);
        return doc.DocumentElement;
    }

    public void Dispose()
    {
        Port.Close();
        Modem.Stop();
    }
}
