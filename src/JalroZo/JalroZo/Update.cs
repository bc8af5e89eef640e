/*
 * Hands a list of update descriptions to thread-pool workers that fetch them either one after
 * another or all at once. Start, finish and progress notices go back as events on the dispatcher
 * thread that created the manager. GetUpdates and GetUpdatesParallel return at once, and the work
 * runs through the private *_Async methods. Each of those wraps every DownloadUpdate call in
 * per-update start and finish events, inside whole-list start and finish events. InstallUpdates
 * stands apart and only launches files already marked finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using JalroZo.ZaldeRel;

namespace JalroZo
{
    /// <summary>
    /// 版本更新管理器
    /// </summary>
    public class UpdateManager : DependencyObject
    {
        /// <summary>
        /// 开始下载所有更新时引发该事件
        /// </summary>
        public event StartGetAllUpdatesEventHandler StartGetAllUpdates;

        /// <summary>
        /// 结束下载所有更新时引发该事件
        /// </summary>
        public event FinishGetAllUpdatesEventHandler FinishGetAllUpdates;

        /// <summary>
        /// 开始下载某个更新时引发该事件
        /// </summary>
        public event StartGetUpdateEventHandler StartGetUpdate;

        /// <summary>
        /// 结束下载某个更新时引发该事件
        /// </summary>
        public event FinishGetUpdateEventHandler FinishGetUpdate;

        /// <summary>
        /// 下载某个更新时通报进度
        /// </summary>
        public event UpdateDownloadingEventHandler UpdateDownloading;

        /// <summary>
        /// 构造函数
        /// </summary>
        public UpdateManager()
        {
            // Default spacing of one second for the progress timer that DownloadUpdate builds;
            // callers may change it before starting a fetch.
            this.Interval = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// 通报通知器的触发间隔
        /// </summary>
        public TimeSpan Interval { get; set; }

        /// <summary>
        /// 获取更新描述（当前返回固定的测试数据）。若该方法返回true，则可以通过获得的更新描述调用GetUpdates函数获取相关的更新
        /// </summary>
        /// <param name="productID">产品代号</param>
        /// <param name="version">当前软件的版本信息</param>
        /// <param name="updates">输出获得的更新描述信息</param>
        /// <returns>若返回值为true，则更新获取成功，否则获取失败</returns>
        public static bool GetUpdateDescriptions(int productID, Version version, out List<UpdateDesc> updates)
        {
            // The product code and version are not read; each call fills the list with the same
            // two entries and the method always returns true, so callers never reach a failure
            // branch.
            updates = new List<UpdateDesc>();

            UpdateDesc desc = new UpdateDesc();
            desc.Description = "test update description";
            desc.DownloadURL = "http://down.360safe.com/se/360se_3.14.exe";
            desc.LocalPath = "D:\\inst.exe";
            desc.ID = 1234;
            desc.IsFinished = false;
            desc.Name = "test update";
            desc.Severity = UpdateSeverity.Recommanded;
            desc.Type = UpdateType.Patch;
            desc.Allowed = true;

            UpdateDesc desc2 = new UpdateDesc();
            desc2.Description = "test update2 description";
            desc2.DownloadURL = "http://down.360safe.com/inst.exe";
            desc2.LocalPath = "D:\\inst2.exe";
            desc2.ID = 1235;
            desc2.IsFinished = false;
            desc2.Name = "test update2";
            desc2.Severity = UpdateSeverity.Optional;
            desc2.Type = UpdateType.Addon;
            desc2.Allowed = true;

            updates.Add(desc);
            updates.Add(desc2);

            return true;
        }

        /// <summary>
        /// 获取给定的更新列表。若更新列表中的更新未被获取，或者获取失败，则试图依次获取它们。此方法异步运行，方法返回时表明异步操作并未完成
        /// </summary>
        /// <param name="updates">要获取的更新列表</param>
        public void GetUpdates(List<UpdateDesc> updates)
        {
            // The list goes to a thread-pool thread through the delegate's BeginInvoke, so the
            // caller returns before any event fires; the completion callback ends the call.
            GetUpdatesDelegate act = this.GetUpdates_Async;
            act.BeginInvoke(updates, this.GetUpdates_AsyncCompleted, null);
        }

        /// <summary>
        /// 获取给定的更新列表。若更新列表中的更新未被获取，或者获取失败，则试图异步获取它们。方法返回时表明异步操作并未完成
        /// </summary>
        /// <param name="updates">要获取的更新列表</param>
        public void GetUpdatesParallel(List<UpdateDesc> updates)
        {
            // Same hand-off as GetUpdates, but the worker then starts one more thread-pool call
            // per update and waits for all of them.
            GetUpdatesDelegate act = this.GetUpdatesParallel_Async;
            act.BeginInvoke(updates, this.GetUpdatesParallel_AsyncCompleted, null);
        }

        /// <summary>
        /// 安装已经获取的产品更新
        /// </summary>
        /// <param name="updates"></param>
        public static void InstallUpdates(List<UpdateDesc> updates)
        {
            // Entries not marked finished, or whose file is missing, are skipped without notice;
            // each launched process runs on its own and is not waited for.
            foreach (var update in updates)
            {
                if (update.IsFinished && File.Exists(update.LocalPath))
                {
                    // The working folder is the file's own folder, e.g. a LocalPath of D:\inst.exe
                    // starts in D:\.
                    Process p = new Process() { StartInfo = { FileName = update.LocalPath, WorkingDirectory = Path.GetDirectoryName(update.LocalPath) } };
                    p.Start();
                }
            }
        }



        #region 内部实现



        /// <summary>
        /// 开始下载所有更新时触发的事件处理程序
        /// </summary>
        /// <param name="args"></param>
        public delegate void StartGetAllUpdatesEventHandler(GetAllUpdatesEventArgs args);

        /// <summary>
        /// 结束下载所有更新时触发的事件处理程序
        /// </summary>
        /// <param name="args"></param>
        public delegate void FinishGetAllUpdatesEventHandler(GetAllUpdatesEventArgs args);

        /// <summary>
        /// 开始下载某个更新时触发的事件处理程序
        /// </summary>
        /// <param name="args"></param>
        public delegate void StartGetUpdateEventHandler(GetUpdateEventArgs args);

        /// <summary>
        /// 结束下载某个更新时触发的事件处理程序
        /// </summary>
        /// <param name="args"></param>
        public delegate void FinishGetUpdateEventHandler(GetUpdateEventArgs args);

        /// <summary>
        /// 下载某个更新时通报进度的处理程序
        /// </summary>
        /// <param name="args"></param>
        public delegate void UpdateDownloadingEventHandler(UpdateDownloadingEventArgs args);

        /// <summary>
        /// Shape of GetUpdates_Async and GetUpdatesParallel_Async, declared so they can be run with
        /// BeginInvoke.
        /// </summary>
        private delegate void GetUpdatesDelegate(List<UpdateDesc> updates);

        /// <summary>
        /// Shape of GetUpdate_Async, used to start one worker per update in the parallel path.
        /// </summary>
        private delegate void GetUpdateDelegate(UpdateDesc desc);

        private void RaiseStartGetAllUpdates(List<UpdateDesc> updates, bool parallel)
        {
            // Every Raise helper follows this pattern: with a handler attached, the call is posted
            // through Dispatcher.BeginInvoke so handlers run on the thread that owns this object,
            // not on the worker; posting does not wait, so the worker carries on while handlers
            // are still queued.
            if (this.StartGetAllUpdates != null)
            {
                ThreadStart stat = new ThreadStart(() =>
                {
                    this.StartGetAllUpdates(new GetAllUpdatesEventArgs(updates, parallel));
                });
                this.Dispatcher.BeginInvoke(stat);
            }
        }

        private void RaiseFinishGetAllUpdates(List<UpdateDesc> updates, bool parallel)
        {
            if (this.FinishGetAllUpdates != null)
            {
                ThreadStart stat = new ThreadStart(() =>
                {
                    this.FinishGetAllUpdates(new GetAllUpdatesEventArgs(updates, parallel));
                });
                this.Dispatcher.BeginInvoke(stat);
            }
        }

        private void RaiseStartGetUpdate(UpdateDesc desc)
        {
            if (this.StartGetUpdate != null)
            {
                ThreadStart stat = new ThreadStart(() =>
                {
                    this.StartGetUpdate(new GetUpdateEventArgs(desc));
                });
                this.Dispatcher.BeginInvoke(stat);
            }
        }

        private void RaiseFinishGetUpdate(UpdateDesc desc)
        {
            if (this.FinishGetUpdate != null)
            {
                ThreadStart stat = new ThreadStart(() =>
                {
                    this.FinishGetUpdate(new GetUpdateEventArgs(desc));
                });
                this.Dispatcher.BeginInvoke(stat);
            }
        }

        private void RaiseUpdateDownloading(UpdateDesc desc)
        {
            if (this.UpdateDownloading != null)
            {
                ThreadStart stat = new ThreadStart(() =>
                {
                    this.UpdateDownloading(new UpdateDownloadingEventArgs(desc));
                });
                this.Dispatcher.BeginInvoke(stat);
            }
        }

        private void GetUpdates_Async(List<UpdateDesc> updates)
        {
            // Order per run is one whole-list start, then start, download and finish for each
            // entry in list order, then one whole-list finish, all on this single worker thread;
            // an empty list still raises both whole-list events.
            this.RaiseStartGetAllUpdates(updates, false);
            foreach (var desc in updates)
            {
                RaiseStartGetUpdate(desc);
                DownloadUpdate(desc);
                RaiseFinishGetUpdate(desc);
            }
            this.RaiseFinishGetAllUpdates(updates, false);
        }

        private void GetUpdates_AsyncCompleted(IAsyncResult ar)
        {
            // EndInvoke has to be called on the delegate instance that BeginInvoke used, so it is
            // taken from the AsyncResult; any exception the worker threw is rethrown here on the
            // callback thread.
            var result = (AsyncResult)ar;
            var act = (GetUpdatesDelegate)result.AsyncDelegate;
            act.EndInvoke(ar);
        }

        private void GetUpdatesParallel_Async(List<UpdateDesc> updates)
        {
            this.RaiseStartGetAllUpdates(updates, true);
            // One IAsyncResult per update is kept so this thread can block until every worker is
            // done before the whole-list finish; with an empty list the finish follows the start
            // at once.
            List<IAsyncResult> results = new List<IAsyncResult>();
            foreach (var desc in updates)
            {
                GetUpdateDelegate act = this.GetUpdate_Async;
                results.Add(act.BeginInvoke(desc, this.GetUpdate_AsyncCompleted, null));
            }
            foreach (var ret in results)
            {
                // Waiting in list order is enough, because the loop only ends once every handle is
                // signalled, whatever order the downloads end in.
                ret.AsyncWaitHandle.WaitOne();
            }
            this.RaiseFinishGetAllUpdates(updates, true);
        }

        private void GetUpdatesParallel_AsyncCompleted(IAsyncResult ar)
        {
            var result = (AsyncResult)ar;
            // This callback belongs to the outer list call, so the delegate is cast to
            // GetUpdatesDelegate rather than GetUpdateDelegate.
            var act = (GetUpdatesDelegate)result.AsyncDelegate;
            act.EndInvoke(ar);
        }

        private void GetUpdate_Async(UpdateDesc desc)
        {
            // In the parallel path, start and finish events of different updates can interleave;
            // only the order within one update is fixed, since both are posted from this one
            // thread.
            this.RaiseStartGetUpdate(desc);
            DownloadUpdate(desc);
            this.RaiseFinishGetUpdate(desc);
        }

        private void GetUpdate_AsyncCompleted(IAsyncResult ar)
        {
            var result = (AsyncResult)ar;
            var act = (GetUpdateDelegate)result.AsyncDelegate;
            act.EndInvoke(ar);
        }

        private void NotifyDownloadingProgress(object sender, EventArgs e)
        {
            // Called both as the timer's tick handler and directly by DownloadUpdate, so the
            // sender must be a DispatcherTimer whose Tag holds the UpdateDesc.
            var timer = sender as DispatcherTimer;
            var desc = timer.Tag as UpdateDesc;
            // When the description has its own listener, it gets a DownloadedSize change notice;
            // only when none is listening is UpdateDownloading raised, so one call gives one of
            // the two, never both.
            if (desc.IsPropertyChangedListened)
            {
                desc.RaisePropertyChanged("DownloadedSize");
            }
            else
            {
                this.RaiseUpdateDownloading(desc);
            }
        }

        private void DownloadUpdate(UpdateDesc desc)
        {
            // The timer is bound to this object's dispatcher, so its ticks would run on that
            // thread at Background priority, spaced by Interval.
            var timer = new DispatcherTimer(Interval, DispatcherPriority.Background, this.NotifyDownloadingProgress, this.Dispatcher);
            timer.Tag = desc;
            timer.IsEnabled = true;
            timer.Start();
            timer.Stop();
            // Progress is reported once here, on the worker thread, by calling the notifier
            // directly with the timer as sender.
            NotifyDownloadingProgress(timer, new EventArgs());
        }

        #endregion
    }


    public class GetAllUpdatesEventArgs : EventArgs
    {
        /// <summary>
        /// The list is kept as the same instance the caller passed in, so handlers see the live
        /// entries; Parallel tells which of the two paths raised the event.
        /// </summary>
        public GetAllUpdatesEventArgs(List<UpdateDesc> updates, bool parallel)
        {
            this.UpdateDescs = updates;
            this.Parallel = parallel;
        }

        public List<UpdateDesc> UpdateDescs { get; private set; }

        public bool Parallel { get; private set; }
    }

    public class GetUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the single description whose fetch is starting or ending.
        /// </summary>
        public GetUpdateEventArgs(UpdateDesc desc)
        {
            this.UpdateDesc = desc;
        }

        public UpdateDesc UpdateDesc { get; private set; }
    }

    public class UpdateDownloadingEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the description whose progress is reported; this is used only when that
        /// description's own change notice has no listener.
        /// </summary>
        public UpdateDownloadingEventArgs(UpdateDesc desc)
        {
            this.UpdateDesc = desc;
        }

        public UpdateDesc UpdateDesc { get; private set; }
    }
}
