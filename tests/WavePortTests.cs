using System;
using System.Threading;
using Renvetra;
using Renvetra.StandIn;
using Xunit;

public class WavePortTests
{
    [Fact]
    public void InitWritesStartupParametersAndCloseThenInitAgainStillDeliversAlarms()
    {
        using (var s = new StandIn())
        {
            Assert.Equal(new byte[] { 0x4C, 0x04 }, s.Modem.RadioParams[2]);
            Assert.Equal(new byte[] { 0x14 }, s.Modem.RadioParams[12]);
            var talk = s.Modem.Add(new WaveTalkModule("011500000002"));
            s.Port.Close();
            Assert.False(s.Port.IsOpen());
            Assert.True(s.Port.Init(StandIn.OutputFile("wavetalk.xml"), "127.0.0.1", s.Modem.Port));
            IRenvetraEvent got = null;
            s.Port.Alarm += (sender, e) => got = e;
            Thread.Sleep(300);
            s.Modem.PushAlarm(talk.Address);
            for (int i = 0; i < 50 && got == null; i++)
                Thread.Sleep(100);
            Assert.NotNull(got);
        }
    }
}

public class WavePortConfigTests
{
    const string Config = "<config>"
        + "<byte offset=\"1A\" id=\"Foo\" size=\"2\" type=\"\"/>"
        + "<byte offset=\"20\" id=\"Flags\" size=\"1\" type=\"Bits\"><bit id=\"A\" offset=\"0\"/><bit id=\"B\" offset=\"1\"/></byte>"
        + "<get id=\"GetFoo\"><receive prefix=\"90\"><p offset=\"1A\"/><p offset=\"20\"/></receive></get>"
        + "<set id=\"SetFoo\"><receive prefix=\"91\"><p offset=\"1A\"/><p offset=\"20\"/></receive></set>"
        + "</config>";

    [Fact]
    public void ConfigurationDrivenSetThenGetReadsBack()
    {
        string path = StandIn.OutputFile("generic-test.xml");
        System.IO.File.WriteAllText(path, Config);
        using (var s = new StandIn())
        {
            var module = s.Modem.Add(new RemoteModule("011500000009"));
            Assert.True(s.Port.SwitchConfiguration("generic-test.xml"));
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<Foo Foo=\"1280\" A=\"True\" B=\"False\"/>");
            System.Xml.XmlElement draft = doc.DocumentElement;
            Assert.True(s.Port.Set(module.Address, null, "SetFoo", ref draft), draft.OuterXml);
            Assert.Equal(new byte[] { 0x05, 0x00 }, module.Parameters[0x1A]);
            doc.LoadXml("<Foo/>");
            draft = doc.DocumentElement;
            Assert.True(s.Port.Get(module.Address, null, "GetFoo", ref draft), draft.OuterXml);
            Assert.Equal("1280", draft.GetAttribute("Foo"));
            Assert.Equal("True", draft.GetAttribute("A"));
            Assert.Equal("False", draft.GetAttribute("B"));
            Assert.True(s.Port.SwitchConfiguration("wavetalk.xml"));
            Assert.True(s.Port.SwitchConfiguration(path));
            Assert.Equal(path, new Uri(s.Port.doc.BaseURI).LocalPath);
        }
    }
}
