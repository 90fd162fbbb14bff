/*
 * Tests Component1 from outside, using reflection to read its private menu and icon fields and to
 * call its private click handler. The constructor points ComSpec into the stubs directory, removes
 * POWERCFG_PLANS and sets POWERCFG_ACTIVE to a temp file that belongs to this test alone. Dispose
 * deletes that file. AssertActive compares the reported plan, the icon text and the menu's check
 * marks against one plan name. AssertSwitched also checks the balloon text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// WinForms under Mono is not thread-safe: the tests that touch Component1 never run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BatteryPlan.Tests
{
    /// <summary>
    /// Each test creates Component1 as Program.Main does, with ComSpec at the stand-in cmd and a
    /// powercfg state of its own, in which the first plan of stubs/plans is active.
    /// </summary>
    public class Component1Tests : IDisposable
    {
        /// <summary>
        /// Four directories above the test output directory; BaseDirectory ends in a separator, so
        /// each ".." climbs one level.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        static readonly string[] Plans = { "バランス", "高パフォーマンス", "省電力" };
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty file.
        /// </summary>
        readonly string active = Path.GetTempFileName();

        public Component1Tests()
        {
            Environment.SetEnvironmentVariable("ComSpec", Path.Combine(Stubs, "cmd"));
            // Setting null removes the variable, so no value from earlier carries into a test.
            Environment.SetEnvironmentVariable("POWERCFG_PLANS", null);
            Environment.SetEnvironmentVariable("POWERCFG_ACTIVE", active);
        }

        public void Dispose() => File.Delete(active);

        /// <summary>
        /// Throws NullReferenceException if no private instance field has that name.
        /// </summary>
        static T Field<T>(Component1 comp, string name) =>
            (T)typeof(Component1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(comp);

        static ToolStripItemCollection Menu(Component1 comp) => Field<ContextMenuStrip>(comp, "contextMenuStrip1").Items;

        /// <summary>
        /// Passes a null sender and a single click at 0,0.
        /// </summary>
        static void Press(Component1 comp, MouseButtons button) =>
            typeof(Component1).GetMethod("notifyIcon1_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(comp, new object[] { null, new MouseEventArgs(button, 1, 0, 0, 0) });

        /// <summary>powercfg, the icon's text and the menu's check mark all name the plan.</summary>
        static void AssertActive(Component1 comp, string plan)
        {
            Assert.Equal(plan, comp.currentPlan());
            Assert.Equal(plan, Field<NotifyIcon>(comp, "notifyIcon1").Text);
            // Separators become "-" and checked items get " *"; any other item type fails the
            // cast.
            var menu = Menu(comp).Cast<ToolStripItem>()
                .Select(i => i is ToolStripSeparator ? "-" : i.Text + (((ToolStripMenuItem)i).Checked ? " *" : ""));
            // For 省電力 the expected list is バランス, 高パフォーマンス, 省電力 *, -, 終了.
            Assert.Equal(Plans.Select(p => p == plan ? p + " *" : p).Concat(new[] { "-", "終了" }), menu);
        }

        static void AssertSwitched(Component1 comp, string plan)
        {
            AssertActive(comp, plan);
            Assert.Equal(plan + "に切替ました", Field<NotifyIcon>(comp, "notifyIcon1").BalloonTipText);
        }

        [Fact]
        public void Start_ShowsActivePlanAndListsPlans()
        {
            using (var comp = new Component1())
                AssertActive(comp, "バランス");
        }

        [Fact]
        public void LeftClick_SwitchesToNextPlan()
        {
            using (var comp = new Component1())
            {
                Press(comp, MouseButtons.Left);
                AssertSwitched(comp, "高パフォーマンス");
            }
        }

        [Fact]
        public void MenuClick_SwitchesToThatPlan()
        {
            using (var comp = new Component1())
            {
                // Index 2 is the third plan, 省電力.
                Menu(comp)[2].PerformClick();
                AssertSwitched(comp, "省電力");
            }
        }

        [Fact]
        public void Quit_EndsMessageLoopAndKeepsPlan()
        {
            using (var comp = new Component1())
            {
                EventHandler quit = null;
                // The handler removes itself before clicking 終了 (index 4), so the click happens
                // once, from inside the running loop.
                quit = (s, e) => { Application.Idle -= quit; Menu(comp)[4].PerformClick(); };
                Application.Idle += quit;
                // Returns only if the quit click ends the loop; otherwise the test hangs.
                Application.Run();
                AssertActive(comp, "バランス");
                // Nothing has been written since GetTempFileName created the file.
                Assert.Equal("", File.ReadAllText(active));
            }
        }

        [Fact]
        public void LeftClick_OnLastPlan_WrapsToFirst()
        {
            // Starts from this GUID; after one left click the plan is expected to be バランス.
            File.WriteAllText(active, "a1841308-3541-4fab-bc81-f71556f20b4a");
            using (var comp = new Component1())
            {
                Press(comp, MouseButtons.Left);
                AssertSwitched(comp, "バランス");
            }
        }

        [Fact]
        public void RightButton_SwitchesNothing()
        {
            using (var comp = new Component1())
            {
                Press(comp, MouseButtons.Right);
                AssertActive(comp, "バランス");
                Assert.Equal("", File.ReadAllText(active));
            }
        }

        [Fact]
        public void ChangePlan_WithoutGuid_RunsNothing()
        {
            using (var comp = new Component1())
            {
                // Any process started now would fail.
                Environment.SetEnvironmentVariable("ComSpec", Path.Combine(Stubs, "missing"));
                // The test passes as long as this call throws nothing.
                comp.changePlan("既存の電源設定 (* アクティブ)");
            }
        }
    }
}
