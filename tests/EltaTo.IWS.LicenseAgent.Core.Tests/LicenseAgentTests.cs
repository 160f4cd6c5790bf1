using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using EltaTo.AMS.ClientTools.License;
using EltaTo.AMS.ClientTools.LicenseAgentSvc;
using EltaTo.IWS.LicenseAgent.Core;
using EltaTo.SNEBS;
using Xunit;

namespace EltaTo.IWS.LicenseAgent.Core.Tests
{
    [Collection("agent")]
    public class LicenseAgentTests
    {
        private readonly AgentFixture _agent;

        public LicenseAgentTests(AgentFixture agent)
        {
            _agent = agent;
        }

        [Fact]
        public void WcfOperations_AnswerTheClientOf003()
        {
            // LicenseAgentAgent (003) as the media server and the player use it.
            string niceName = null;
            var done = new System.Threading.ManualResetEvent(false);
            var agent = new LicenseAgentAgent(_agent.WcfPort);
            agent.OnNiceNameRetrieved += (s, n) => niceName = n;
            agent.OnComplete += (s, c, e) => done.Set();
            agent.GetNiceName();
            Assert.True(done.WaitOne(20000));
            Assert.Equal("Agent under test", niceName);

            LicenseAgentContractClient client = _agent.Client();
            Assert.Equal(_agent.HttpPort, client.GetHttpPort());
            Assert.Equal(AgentFixture.HW_SERIAL, client.GetHwSerialNo());
            Assert.Equal("127.0.0.1", client.GetIWSServerAddress());
            Assert.NotEmpty(client.GetMacAddresses());
            Assert.True(Math.Abs((client.GetDateTime() - DateTime.Now).TotalMinutes) < 1);
            Assert.EndsWith("stage", client.GetUpgradeStage().FullName);

            EltaTo.AMS.ClientTools.LicenseAgentSvc.RebootSchedule schedule = client.GetRebootSettings();
            Assert.True(schedule.Enabled && schedule.Daily && schedule.Hour == 3);
            schedule.Hour = 2;
            client.SetRebootSettings(schedule);
            Assert.Equal(2, _agent.Core.Config.RebootSchedule.Hour);
            client.Close();
        }

        [Fact]
        public void LicenseFetch_RefusedByIws_AgentHoldsNoValidLicense()
        {
            LicenseAgentContractClient client = _agent.Client();
            client.RefreshLicense();
            AgentFixture.WaitFor(() => _agent.Iws.Requests.Count(r => r == "Agent_Fetch_License " + AgentFixture.HW_SERIAL) >= 2);

            Assert.Null(client.GetLicense());
            client.Close();
            Assert.Equal("Error: License does not exist.", _agent.Get("/api/license"));
            Assert.Contains("No license is available", _agent.Get("/license"));

            // On SNEBS the agent is announced without a software serial number (no licence).
            SNEBSClient peer = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_LICENSING, "TestProbe", 0);
            peer.SwSerialNo = "PROBE-SW";
            peer.Start();
            try
            {
                AgentFixture.WaitFor(() => peer.FindPeers(SNEBSConstants.SNEBS_SERVICE_ID_LICENSEAGENT).Count() > 0);
                Assert.Equal("", peer.FindPeers(SNEBSConstants.SNEBS_SERVICE_ID_LICENSEAGENT).First().SwSerialNo);
            }
            finally
            {
                peer.Stop();
            }
        }

        [Fact]
        public void HttpPages_AndApi()
        {
            Assert.Contains("SNEBS", _agent.Get("/snebs"));
            Assert.Contains(AgentFixture.HW_SERIAL, _agent.Get("/config/serial"));
            Assert.Equal(AgentFixture.HW_SERIAL, _agent.Get("/api/serial"));
            Assert.Contains("Error", _agent.Get("/api/datetime?format=%"));
            Assert.Contains("<option value=\"" + DateTime.Now.Year + "\" selected=\"selected\">", _agent.Get("/config/datetime"));

            var form = new NameValueCollection();
            form["txtNiceName"] = "Living room";
            form["lstLogFilter"] = "Warning";
            form["btnApply"] = "Apply";
            Assert.Contains("Living room", _agent.Post("/config/basic", form));
            Assert.Equal("Living room", _agent.Get("/api/nicename"));
            _agent.Core.Config.NiceName = "Agent under test";
        }

        [Fact]
        public void RebootSchedule_FromPowerPage_GivesTheRebootTime()
        {
            var form = new NameValueCollection();
            form["cbxReboot"] = "on";
            form["lstDayOfWeek"] = "Tuesday";
            form["lstHour"] = "4";
            form["lstMinute"] = "15";
            form["lstDelta"] = "10";
            form["btnApply"] = "Apply";
            _agent.Post("/power", form);

            EltaTo.IWS.LicenseAgent.RebootSchedule schedule = _agent.Core.Config.RebootSchedule;
            Assert.True(schedule.Enabled);
            Assert.False(schedule.Daily);
            Assert.Equal(DayOfWeek.Tuesday, schedule.DayOfWeek);
            Assert.False(schedule.DelayIfBusy);

            // The reboot monitor's parameters: 04:15 moved by at most 10 minutes.
            Type parameters = typeof(ServerCore).GetNestedType("RebootParameters", BindingFlags.NonPublic);
            object p = Activator.CreateInstance(parameters, schedule, TimeSpan.FromMinutes(5));
            TimeSpan at = (TimeSpan)parameters.GetProperty("RebootAt").GetValue(p);
            Assert.InRange(at, new TimeSpan(4, 5, 0), new TimeSpan(4, 25, 0));
        }
    }
}
