using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using FenbeRex.AgentWorker.Visitors;
using Microsoft.Win32;
using Xunit;

namespace FenbeRex.Tests
{
    [Collection("Worker")]
    public class InventoryTests
    {
        private readonly WorkerFixture m_Worker;

        public InventoryTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }


        [Fact]
        public void AnInventoryRequestPostsThisMachinesInventoryWithTheRegistryValuesItNames()
        {
            // The key name is unique on each run so leftovers cannot collide; the finally block
            // deletes the whole tree.
            string szKey = @"Software\FenbeRexInventoryTest" + Guid.NewGuid().ToString("N");
            using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(szKey))
            using (RegistryKey oSubKey = oKey.CreateSubKey("Sub"))
            {
                oKey.SetValue("Owner", "inventory test");
                oSubKey.SetValue("Color", "blue");
            }
            try
            {
                // The items follow "Reg" and are separated by ';': a full key (its values are
                // reported), an empty item, a value path with the HKCU short form, and a value
                // that does not exist and must not appear.
                m_Worker.QueuedRequests.Enqueue(string.Format(@"InventoryReg;HKEY_CURRENT_USER\{0};;HKCU\{0}\Sub\Color;HKCU\{0}\NoSuchValue", szKey));

                int iPost = -1;
                Assert.True(WorkerFixture.WaitFor(() =>
                {
                    lock (m_Worker.Server.Requests) { iPost = m_Worker.Server.Requests.FindIndex(r => r.StartsWith("POST /agentinventory?deflate=1")); }
                    return iPost >= 0;
                }, 120000));
                string szXml;
                lock (m_Worker.Server.Requests) { szXml = ZlibBody.Text(m_Worker.Server.Bodies[iPost]); }

                Assert.Contains("<machineName>" + Environment.MachineName + "</machineName>", szXml);
                Assert.Contains("<osPlatform>", szXml);
                Assert.Contains("<diskDrive><diskName>", szXml);
                Assert.Contains("<tcpipAdapter>", szXml);
                Assert.Contains(string.Format(@"<regName>HKEY_CURRENT_USER\{0}\Owner</regName><regValue>inventory test</regValue>", szKey), szXml);
                Assert.Contains(string.Format(@"<regName>HKCU\{0}\Sub\Color</regName><regValue>blue</regValue>", szKey), szXml);
                Assert.DoesNotContain("NoSuchValue", szXml);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(szKey, false);
            }
        }

        private static Dictionary<int, string> ParseInventoryData(string a_szData)
        {
            InventoryRequestVisitor oVisitor = new InventoryRequestVisitor();
            oVisitor.AgentData = a_szData;
            // ParseServerParameters is non-public, so it is called through reflection; it returns
            // true on a parse.
            Assert.True((bool)typeof(InventoryRequestVisitor).GetMethod("ParseServerParameters", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(oVisitor, null));
            return oVisitor.ServerParameterDictionary;
        }

        [Fact]
        public void TheRegistryListIsReadOnlyAfterRegAndSkipsEmptyAndRepeatedKeys()
        {
            // The empty item and the repeated HKLM\A are dropped. Keys are numbered from 0 in
            // first-seen order.
            Dictionary<int, string> oKeys = ParseInventoryData(@"Reg;HKLM\A;;HKLM\B;HKLM\A;");
            Assert.Equal(new[] { 0, 1 }, oKeys.Keys);
            Assert.Equal(@"HKLM\A", oKeys[0]);
            Assert.Equal(@"HKLM\B", oKeys[1]);

            // Without the leading Reg item no keys are read, including a lone "Reg" with nothing
            // after it.
            Assert.Empty(ParseInventoryData("Reg"));
            Assert.Empty(ParseInventoryData(@"Key;HKLM\A"));
            Assert.Empty(ParseInventoryData(""));
        }
    }
}
