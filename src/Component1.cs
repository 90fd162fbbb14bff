/*
 * Switches Windows power plans from a tray icon by running powercfg through the command
 * interpreter named by ComSpec and parsing its text output. planList keeps the plan lines,
 * currentPlan reads the active plan's name, and setContextMenu builds one menu entry per plan line
 * plus a quit entry. A left click on the icon and a plan menu click both call changePlan, then
 * query the active plan again to refresh the tooltip, the menu and a balloon tip. The handlers
 * rely on plList, which only the parameterless constructor fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;

namespace BatteryPlan
{
	public partial class Component1 : System.ComponentModel.Component
	{
        /// <summary>
        /// Raw lines from the plan listing that contain "GUID". Each plan item's Tag is an index
        /// into this array.
        /// </summary>
        string[] plList;
        /// <summary>
        /// Equals plList.Length at the last menu build. That value is one past the last plan index,
        /// so it never clashes with a plan item's Tag.
        /// </summary>
        int quitNum;

        public Component1 (){
            InitializeComponent();
            string curPlan = currentPlan();
            this.plList = planList();
            this.notifyIcon1.Text = curPlan;
            setContextMenu(curPlan);
        }
        private void setContextMenu(String cur) {
            contextMenuStrip1.Items.Clear();
            int i = 0 ;
            for (i = 0; i < plList.Length; i++)
            {                
                ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
                String name = getPlanName(plList[i]);
                toolStripMenuItem.Text = name;
                // This is a substring match of the active name inside each item's name, so more
                // than one item can end up checked.
                if (name.IndexOf(cur) != -1) {
                    toolStripMenuItem.Checked = true;
                }
                toolStripMenuItem.Tag = i;
                
                //イベントハンドラを追加
                toolStripMenuItem.Click += new System.EventHandler(this.contextMenuStrip_MenuClick);
                
                //メニューにToolStripMenuItemを追加
                contextMenuStrip1.Items.Add(toolStripMenuItem);
            }
            // The quit item is added last. Its Tag is saved in quitNum so the shared click
            // handler can tell it apart from the plan items.
            contextMenuStrip1.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem quitToolStripMenuItem = new ToolStripMenuItem();
            quitToolStripMenuItem.Text = "終了";
            this.quitNum = i;
            quitToolStripMenuItem.Tag = i;
            quitToolStripMenuItem.Click += new System.EventHandler(this.contextMenuStrip_MenuClick);
            contextMenuStrip1.Items.Add(quitToolStripMenuItem);

        }

        public Component1(System.ComponentModel.IContainer container)
		{
			///
			/// Windows.Forms クラス コンポジション デザイナーのサポートに必要です
			///
			container.Add(this);
			InitializeComponent();
		}
        private void notifyIcon1_Click(object sender, MouseEventArgs e)
        {
            // Only the left button cycles plans. A right click opens the context menu through the
            // icon's ContextMenuStrip.
            if (e.Button == MouseButtons.Left)
            {
                String cur = currentPlan();
                int i = 0;
                // i ends one past the last line that contains the active name. With three plans
                // and the active one at index 2, i becomes 3 and wraps to 0 below. With no match,
                // i stays 0 and the first plan is chosen.
                for (int j=0; j < plList.Length; j++) {
                    if (plList[j].IndexOf(cur) != -1) {
                        i = j + 1;
                    }
                }
                if (i > plList.Length - 1)
                {
                    i = 0;
                }
                changePlan(plList[i]);
                // The plan is read back from powercfg instead of being assumed, so a failed or
                // skipped change shows the real active plan.
                String curPlan = currentPlan();
                this.notifyIcon1.Text = curPlan;
                setContextMenu(curPlan);
                this.notifyIcon1.BalloonTipText = curPlan + "に切替ました";
                this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
                this.notifyIcon1.ShowBalloonTip(1000);
            }
        }

        private void contextMenuStrip_MenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            // Tags are boxed ints set in setContextMenu, so this unboxing cast matches them.
            if ((int)item.Tag == this.quitNum) {
                Application.Exit();
                return;
            }
            changePlan(plList[(int)item.Tag]);
            String curPlan = currentPlan();
            this.notifyIcon1.Text = curPlan;
            setContextMenu(curPlan);
            notifyIcon1.BalloonTipTitle = "BatteryPlan";
            this.notifyIcon1.BalloonTipText = curPlan + "に切替ました";
            this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
            this.notifyIcon1.ShowBalloonTip(1000);
        }

        

        public string[] planList() {
            Process process = new Process();
            process.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.Arguments = "/c" + " powercfg -l";
            process.Start();
            
            String list = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();

            List<String> rList = new List<String>(list.Split('\n'));
            // The loop walks backwards so that removing entries does not shift the indexes still
            // to be visited. Kept lines still end in the "\r" left by splitting on '\n'.
            for (int i = rList.Count - 1 ; i >= 0; i--) {
                if (rList[i].IndexOf("GUID") == -1 ) {
                    rList.Remove(rList[i]);
                }else {
                    rList[i].Replace("\n","");
                }
            }
            return rList.ToArray();

        }
        public String currentPlan() { 
            Process process = new Process();
            process.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.Arguments = "/c" + " powercfg /GETACTIVESCHEME";
            process.Start();
            
            String curPlan = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            // Given output ending in "(Balanced)", the last token "(Balanced)" becomes "Balanced".
            String[] list =  curPlan.Trim().Split(' ');
            // The last space-separated token of the trimmed output is taken as the plan name, with
            // its parentheses removed.
            return list[list.Length-1].Replace("(","").Replace(")","");
        }
        private String getPlanName(String list) {
            String[] listElem = list.Split(' ');
            // Takes the fifth single-space token. The "\r" left from the line split is removed
            // here along with the parentheses.
            return listElem[4].Replace("(","").Replace(")","").Replace("\r","");
        }

        public void changePlan(String plan) {
            String[] planList = plan.Split(' ');
            Guid planGuid;
            // The third single-space token must parse as a GUID. If it doesn't, no command runs
            // and the plan stays the same.
            if (!Guid.TryParse(planList[2], out planGuid)) {
                return;
            }
            Process process = new Process();
            process.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = false;
            process.StartInfo.CreateNoWindow = true;
            // Guid.ToString() gives the hyphenated 32-digit form as the argument to setactive.
            process.StartInfo.Arguments = "/c" + " powercfg -setactive " + planGuid.ToString();
            process.Start();
            // Waiting for exit means a currentPlan call made right after this one sees the new
            // plan.
            process.WaitForExit();
            process.Close();

        }
	}
}
