using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OBDAFEN.ActivationControls;
using OBDAFEN.KeyencePlc;
using Xunit;

namespace OBDAFEN.Tests
{
    public class ClientTests
    {
        internal static vmKeyenceClient WithVariables(params string[] lines)
        {
            var c = new vmKeyenceClient();
            foreach (var line in lines)
            {
                var v = new Variable(line);
                c.Variables.Add(v.Name, v);
            }
            return c;
        }

        [Fact]
        public void SetupFieldsSetTheProperties()
        {
            var c = new vmKeyenceClient();
            using (Ui.Host(c))
            {
                Ui.Get<TextBox>(c, "txtIpAddr").Text = "127.0.0.1";
                Ui.Get<TextBox>(c, "txtPort").Text = "8502";
                Ui.Get<TextBox>(c, "txtCycleTime").Text = "250";
                Ui.Get<TextBox>(c, "txtLogPath").Text = "/tmp/obdafen-setup";
                Ui.Get<TextBox>(c, "txtMaxLogLines").Text = "12";
                Assert.Equal(new object[] { "127.0.0.1", 8502, 250, "/tmp/obdafen-setup", 12 },
                    new object[] { c.IpAddr, c.PortNum, c.CycleTime, c.LogFilePath, c.MaxLogShownLines });

                Ui.Get<TextBox>(c, "txtCycleTime").Text = "-5";
                Ui.Get<TextBox>(c, "txtCycleTime").Text = "abc";
                Assert.Equal(250, c.CycleTime);
            }
        }

        [Fact]
        public void SettingsSavedByOneControlAreLoadedByAnotherOfTheSameName()
        {
            var dir = Path.Combine(Path.GetTempPath(), "obdafen-settings");
            using (var a = new vmKeyenceClient { Name = "settingsTest" })
            {
                a.IpAddr = "127.0.0.1";
                a.PortNum = 8600;
                a.CycleTime = 250;
                a.LogFilePath = dir;
                a.MaxLogShownLines = 7;
                a.AutoRecover = true;
                a.SaveSettings();
            }
            using (var b = new vmKeyenceClient { Name = "settingsTest" })
            {
                b.LoadSettings();
                Assert.Equal(new object[] { "127.0.0.1", 8600, 250, dir, 7, true },
                    new object[] { b.IpAddr, b.PortNum, b.CycleTime, b.LogFilePath, b.MaxLogShownLines, b.AutoRecover });
            }
        }

        [Fact]
        public void LogWritesTheDaysFileAndTheListKeepsMaxLines()
        {
            var dir = Path.Combine(Path.GetTempPath(), "obdafen-log-" + Guid.NewGuid().ToString("N"));
            var c = new vmKeyenceClient { Name = "logTest" };
            using (Ui.Host(c))
            {
                c.EnableLog = true;
                c.SaveToLogFile = true;
                c.LogFilePath = dir;
                c.MaxLogShownLines = 2;
                Ui.Pump(200);
                c.AddLog("a");
                c.AddLog("b");
                c.AddLog("x");
                var list = Ui.Get<ListBox>(c, "lstLog");
                Assert.True(Ui.Pump(() => list.Items.Count == 2 && list.Items[1].ToString().EndsWith("x")));
                Assert.EndsWith("b", list.Items[0].ToString());
                var file = Path.Combine(dir, "logTest_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                Assert.EndsWith("x", File.ReadAllLines(file).Last());

                // A log folder that can't be made is reported in the list, from a worker thread
                // too; the check is on, as under a debugger.
                Ui.Get<TabControl>(c, "tabControl1").SelectedTab = Ui.Get<TabPage>(c, "tabLog");
                c.LogFilePath = "";
                Ui.Pump(100);
                Control.CheckForIllegalCrossThreadCalls = true;
                try
                {
                    Exception thrown = null;
                    var worker = new Thread(() => { try { c.AddLog("y"); } catch (Exception ex) { thrown = ex; } });
                    worker.Start();
                    worker.Join();
                    Assert.Null(thrown);
                }
                finally
                {
                    Control.CheckForIllegalCrossThreadCalls = false;
                }
                Assert.True(Ui.Pump(() => list.Items.Cast<object>().Any(i => i.ToString().Contains("无法创建日志目录"))));
            }
        }

        [Fact]
        public void CollapseShrinksToTheTabHeaderAndTheAboutPageCanBeHidden()
        {
            var c = new vmKeyenceClient();
            using (Ui.Host(c))
            {
                int height = c.Height;
                var tabs = Ui.Get<TabControl>(c, "tabControl1");
                c.Collapse = true;
                Assert.Equal(tabs.GetTabRect(0).Bottom + Ui.Get<StatusStrip>(c, "statusStrip1").Height, c.Height);
                c.Collapse = false;
                Assert.Equal(height, c.Height);

                c.ShowAboutPage = false;
                Assert.True(Ui.Pump(() => !c.ShowAboutPage));
                Assert.Equal(3, tabs.TabPages.Count);
            }
        }

        [Fact]
        public void SetIsRefusedUnlessConnectedKnownAndParsableAndComesBackInSimulation()
        {
            using (var c = WithVariables("D,100,Temp,Int16,0,1"))
            {
                Assert.False(c.Set("Temp", "1"));
                Assert.Equal("网络未连接，特征值写入不成功.", c.ErrMsg);

                c.Simulate = true;
                Assert.True(c.Start());
                Assert.False(c.Set("Nope", "1"));
                Assert.Contains("Nope", c.ErrMsg);
                Assert.False(c.Set("Temp", "abc"));
                Assert.StartsWith("Temp", c.ErrMsg);

                List<Variable> changed = null;
                c.OnDataChanged += (s, e) => changed = e.ChangedVariables.ToList();
                Assert.True(c.Set("Temp", "42"));
                Assert.True(Ui.Pump(() => changed != null));
                Assert.Equal("Temp", Assert.Single(changed).Name);
                Assert.Equal("42", c.Get("Temp"));
                c.Stop();
            }
        }

        [Fact]
        public void SimulatedSetReachesOnlyItsOwnVariable()
        {
            using (var c = WithVariables("D,100,A,Int16,0,1", "D,101,B,Int16,0,1"))
            {
                c.Simulate = true;
                Assert.True(c.Start());
                Assert.True(c.Set("B", "5"));
                Assert.True(Ui.Pump(() => c.Get("B") == "5"));
                Assert.Equal("", c.Get("A"));
                c.Stop();
            }
        }

        [Fact]
        public void LineStateChangesOnStartAndStopEndsThePolling()
        {
            var c = new vmKeyenceClient { Simulate = true };
            int changes = 0;
            c.onLineStateChanged = (s, e) => changes++;
            Assert.True(c.Start());
            Assert.Equal(1, changes);
            // A signal left on the shared end event, as the monitor's exit leaves one, must not
            // let Stop return while the polling thread lives; a Dispose then would wait forever.
            Ui.Get<System.Threading.AutoResetEvent>(c, "evEndCheckChannel").Set();
            c.Stop();
            Assert.Equal(2, changes);
            Assert.False(Ui.Get<System.Threading.Thread>(c, "thCheckChannel").IsAlive);

            // Dispose returns while a Stop on the monitor thread takes the end event's signals.
            Assert.True(c.Start());
            var ev = Ui.Get<AutoResetEvent>(c, "evEndCheckChannel");
            new Thread(() => { while (ev.WaitOne(10000)) { } }) { IsBackground = true }.Start();
            Thread.Sleep(100);
            var dispose = new Thread(c.Dispose) { IsBackground = true };
            dispose.Start();
            Assert.True(dispose.Join(10000));
        }

        [Fact]
        public void UnlicensedControlSaysSoAtLoadAndActivationRefusesACode()
        {
            var c = new vmKeyenceClient();
            using (Ui.Host(c))
            {
                Assert.Equal("控件未激活（可能正在使用已超期的临时授权文件）幺半小时后将自动退出", c.ErrMsg);
                Assert.True(Ui.Get<int>(c, "_intv2reset") < 0);
                var tabs = Ui.Get<TabControl>(c, "tabControl1");
                tabs.SelectedTab = Ui.Get<TabPage>(c, "tabAbout");
                Ui.Pump(100);
                Assert.True(Ui.Get<Button>(c, "btnActivate").Visible);
            }
            using (var form = new ActivationForm())
            {
                form.Show();
                var result = Ui.Get<Label>(form, "lblResult");
                Ui.Get<Button>(form, "btnActivate").PerformClick();
                string askAgain = result.Text;
                Ui.Get<TextBox>(form, "txtCode").Text = "1234-5678";
                Ui.Get<Button>(form, "btnActivate").PerformClick();
                Assert.Contains("refused", result.Text);
                Assert.NotEqual(askAgain, result.Text);
            }
        }

        [Fact]
        public void HexDisplayTurnsTheValuesToHexAndBackAndKeepsTheNames()
        {
            var c = WithVariables("D,100,Temp,Int16,0,1");
            using (Ui.Host(c))
            {
                var grid = c.variableGrid;
                Ui.Get<TabControl>(c, "tabControl1").SelectedTab = Ui.Get<TabPage>(c, "tabTest");
                c.Simulate = true;
                c.ShowVariableContent = true;
                Assert.True(c.Start());
                Assert.True(c.Set("Temp", "42"));
                Assert.True(Ui.Pump(() => "42".Equals(grid[1, 2].Value)));
                c.Stop();
                Ui.Pump(100);
                c.ShowContentsInHex = true;
                Assert.True(Ui.Pump(() => "34 32".Equals(grid[1, 2].Value)));
                Assert.Equal(new object[] { "Name", "Temp" }, new[] { grid[0, 0].Value, grid[1, 0].Value });
                c.ShowContentsInHex = false;
                Assert.True(Ui.Pump(() => "42".Equals(grid[1, 2].Value)));
            }
        }
    }
}
