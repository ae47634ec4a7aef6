/*
 * Test form whose two buttons start and stop climax detection through the TwManagerClimax
 * singleton. Start builds a fixed list of five channels and hands it to StartRankChList together
 * with two callbacks. NotifyClimaxDetect shows the channels' text in a message box.
 * RankChannelDetectCallback turns the ranking result into SettingInfo rank data, saves it while
 * holding the settings mutex, and then shows a summary. Stop calls StopClimaxDetect on the same
 * instance.
 */
using static twitterAPforSV.AppData;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using static twitterAPforSV.AppConst;
using static twitterAPforSV.Model.TwManagerClimax;

namespace twitterAPforSV.ApiTest.TestView
{
    public class frmClimaxDetect : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button btnClimaxStart;
        private Button btnClimaxStop;

        public frmClimaxDetect()
        {
            InitializeComponent();
        }

        private void btnClimaxStart_Click(object sender, EventArgs e)
        {
            // 放送局を列挙
            List<ChannelDataForClimax> channelList = new List<ChannelDataForClimax>();
            // Each entry gets a fresh instance, so the list holds distinct objects even though the
            // variable is reused. Fields an entry does not set keep their defaults.
            ChannelDataForClimax chData;
            chData = new ChannelDataForClimax();
            chData.sourceID = 10;
            chData.transportStreamID = 16400;
            chData.serviceID = 151;
            chData.broadcastingStation = "ＢＳ朝日";
            chData.hashTag = "#bsasahi";
            channelList.Add(chData);

            chData = new ChannelDataForClimax();
            chData.sourceID = 11;
            chData.serviceID = 300;
            chData.broadcastingStation = "日テレプラス";
            chData.hashTag = "#ntvplus";
            channelList.Add(chData);

            chData = new ChannelDataForClimax();
            chData.sourceID = 13; // CS
            chData.networkID = 32736;
            chData.serviceID = 1024;
            chData.broadcastingStation = "ＮＨＫ総合";
            chData.hashTag = "#nhk";
            channelList.Add(chData);

            chData = new ChannelDataForClimax();
            chData.sourceID = 13; // CS
            chData.networkID = 32744;
            chData.serviceID = 1088;
            chData.broadcastingStation = "放送大学";
            chData.hashTag = "#housoudaigaku";
            channelList.Add(chData);

            chData = new ChannelDataForClimax();
            chData.sourceID = 13; // CS
            chData.networkID = 32738;
            chData.serviceID = 1040;
            chData.broadcastingStation = "日本テレビ";
            chData.hashTag = "#ntv";
            channelList.Add(chData);

            // The list is passed once and detection results come back through the two method
            // callbacks.
            TwManagerClimax.GetInstance().StartRankChList(channelList,
                                                          true,
                                                          NotifyClimaxDetect, true,
                                                          RankChannelDetectCallback);
        }

        private void btnClimaxStop_Click(object sender, EventArgs e)
        {
            TwManagerClimax.GetInstance().StopClimaxDetect();
        }

        /// <summary>
        /// Channel strings are joined with no separator, so an empty list shows an empty message
        /// box.
        /// </summary>
        public void NotifyClimaxDetect(List<ChannelDataForClimax> channelList)
        {
            var sb = new StringBuilder();
            foreach (ChannelDataForClimax ch in channelList)
            {
                sb.Append(ch.ToString());
            }

            var s = sb.ToString();
            MessageBox.Show(s);
        }

        public void RankChannelDetectCallback(ErrCode errCode,
                                              int totalTweetCnt,
                                              List<ChannelDataForClimax> channelList)
        {
            // 非同期でここに来るので、mutexをとること
            using (new SettingInfoMutex())
            {
                // The rank data is built and saved inside the same mutex scope, so the save
                // happens as one step under the lock.
                var rankChplData = new SettingInfo.RankChannelData();
                rankChplData.state = SettingInfo.ToRankState(errCode);
                rankChplData.totalTweetCnt = (ulong)totalTweetCnt;
                rankChplData.rankChList = CommonProc.GetRankingChannelList(channelList,
                                                                           UInt32.MaxValue);
                SettingInfo.GetInstance().SaveRankChannelData(rankChplData);
            }

            // This runs after the using block ends, so the mutex is already released while the
            // blocking dialog is open.
            var s = string.Format("Ranking End! errCode={0}, totalTweetCnt={1}",
                                  errCode.ToString(),
                                  totalTweetCnt);
            MessageBox.Show(s);
        }

        /// <summary>
        /// Disposes the designer container only on explicit disposal, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places two 75x23 buttons at x=12, 29 pixels apart, and attaches the start and stop click
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnClimaxStart = new Button();
            this.btnClimaxStop = new Button();
            this.SuspendLayout();
            //
            // btnClimaxStart
            //
            this.btnClimaxStart.Location = new System.Drawing.Point(12, 12);
            this.btnClimaxStart.Name = "btnClimaxStart";
            this.btnClimaxStart.Size = new System.Drawing.Size(75, 23);
            this.btnClimaxStart.TabIndex = 0;
            this.btnClimaxStart.Text = "検出開始";
            this.btnClimaxStart.UseVisualStyleBackColor = true;
            this.btnClimaxStart.Click += new EventHandler(this.btnClimaxStart_Click);
            //
            // btnClimaxStop
            //
            this.btnClimaxStop.Location = new System.Drawing.Point(12, 41);
            this.btnClimaxStop.Name = "btnClimaxStop";
            this.btnClimaxStop.Size = new System.Drawing.Size(75, 23);
            this.btnClimaxStop.TabIndex = 1;
            this.btnClimaxStop.Text = "検出停止";
            this.btnClimaxStop.UseVisualStyleBackColor = true;
            this.btnClimaxStop.Click += new EventHandler(this.btnClimaxStop_Click);
            //
            // frmClimaxDetect
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.btnClimaxStop);
            this.Controls.Add(this.btnClimaxStart);
            this.Name = "frmClimaxDetect";
            this.Text = "frmClimaxDetect";
            this.ResumeLayout(false);
        }
    }
}
