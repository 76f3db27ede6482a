/*
 * Queues SxRpc requests to network nodes through one SxsScheduler and turns the scheduler's job
 * state changes into CommandResponse notifications. Each public operation looks up the NodeInfo
 * from the device's MAC address through DeviceManager, builds one or more SxRpcJobs and adds them,
 * usually as a chain, then returns before any reply. Replies come back through
 * Scheduler_OnJobStateChangeEvent, which sends Passed jobs to Scheduler_OnCompleteJob and Failed
 * jobs to Scheduler_OnFailedJob. Node lists and node status arrive instead through handlers
 * attached to the request or to the job itself. The events are not buffered, so a handler attached
 * after a command is issued can miss that command's result.
 */
using MvdsRpc;
using MvdsRpc.Scheduler;
using MvdsRpc.SxRpc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lordaTra.Data
{
    public class TransferManager
    {
        #region Properties

        public SxsScheduler Scheduler => _scheduler;

        /// <summary>
        /// Created and started in the constructor and never replaced afterwards.
        /// </summary>
        private SxsScheduler _scheduler;

        public InformationPacketListener InfoPacketListener
        {
            get => _infoPacketListener;
            set
            {
                // Only the first listener is accepted and later assignments are ignored, so the
                // packet handler is attached once.
                if (_infoPacketListener != null) return;

                _infoPacketListener = value;
                _infoPacketListener.informationPacketReceiveEvent += OnInformationPacketReceived;
            }
        }

        private static TransferManager _instance;
        private InformationPacketListener _infoPacketListener;

        public static TransferManager Instance
        {
            get
            {
                // Created lazily on first access. The constructor is public as well, and every
                // instance starts its own scheduler.
                if (_instance == null)
                {
                    _instance = new TransferManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Job列に表示する優先度。
        /// </summary>
        private const int CHECK_JOB_PRIORITY = 1;

        #endregion Properties

        #region Event

        /// <summary>
        /// Single channel for command results. GetNodeList and GetNodeStatus results use the
        /// derived argument types, and failures of both also come through here.
        /// </summary>
        public EventHandler<CommandResponseEventArgs> CommandResponse;
        /// <summary>
        /// Receives only the results of GetNodeList_for_RealTime, passed on unchanged.
        /// </summary>
        public EventHandler<UpdateNodeInformationEventArgs> GetNodeListResponse;

        #endregion

        public TransferManager()
        {
            _scheduler = new SxsScheduler();
            _scheduler.OnJobStateChangeEvent += Scheduler_OnJobStateChangeEvent;

            // MaxThreadNum is already 1 here: field initializers run before the constructor body,
            // even though the field is declared further down.
            _scheduler.StartProcess(MaxThreadNum);
        }

        public void Dispose()
        {
            // Detaches the packet handler, so the listener stops updating DeviceManager's master
            // node list through this instance.
            if (_infoPacketListener != null)
            {
                _infoPacketListener.informationPacketReceiveEvent -= OnInformationPacketReceived;
            }
        }

        private int MaxThreadNum = 1;

        public void UpdateSettings(int timeout, int retryInterval, int retryCount)
        {
            _scheduler.CommunicationRetryInterval = retryInterval;
            _scheduler.CommunicationRetryCount = retryCount;
            // The same timeout value is passed as both arguments of the request default.
            SxRpcRequest.SetDefaultTimeout(timeout, timeout);
        }

        public bool IsAuthorizationRequired(NodeInfo node)
        {
            // Any AuthStatus other than Enable or Disable counts as not yet known, e.g. Unknown,
            // so authorization is required.
            var isAuthStateKnown = new[]
            {
                AuthStatus.Enable,
                AuthStatus.Disable
            }.Contains(node.AuthStatus);

            return !isAuthStateKnown;
        }

        /// <summary>
        /// 送信機/受信機の認証を実行。
        /// </summary>
        /// <param name="device">認証するデバイス。</param>
        /// <param name="password">Web GUIの認証を行うパスワード。</param>
        public void Authorization(Device device, string password)
        {
            var node = DeviceManager.Instance.GetNodeInfo(device.MACAddress);
            // An unknown MAC returns silently, with no job and no event.
            if (node == null) return;
            var jobs = new List<SxsJob>();

            if (!IsAuthorizationRequired(node))
            {
                // 認証が不要な場合は、Completeを通知して終了する
                RaiseCommandResponse(node, SxRpcCommand.BasicAuthorization, TransferStatus.Complete);
                return;
            }

            // Stored on the shared NodeInfo before the request is built from it. Resetting to
            // Unknown keeps IsAuthorizationRequired true for this node until something sets Enable
            // or Disable.
            node.AuthPassword = password;
            node.AuthStatus = AuthStatus.Unknown;

            // Web GUIの認証を行う
            var authReq = new BasicAuthorization(node);
            // Uses priority 10, not CHECK_JOB_PRIORITY. Success reaches CommandResponse as
            // BasicAuthorization Complete through the default branch, and rejection arrives
            // through the scheduler's AuthFailed code.
            var authJob = new SxRpcJob(10, authReq)
            {
                IsSystemJob = true
            };

            jobs.Add(authJob);
            _scheduler.AddChainedNewJobs(jobs.ToArray());
        }

        /// <summary>
        /// 送信機/受信機にMonitor ON要求を通知する
        /// </summary>
        /// <param name="device"></param>
        public void MonitorPowerON(Device device)
        {
            var node = DeviceManager.Instance.GetNodeInfo(device.MACAddress);
            if (node == null) return;

            // Both ON and OFF go through the same check-then-act chain, and their outcome is
            // reported under the CECControl command id.
            CECControl(node, MvdsRpc.SxRpc.CECControl.Subcommand.ON);
        }

        public void MonitorPowerOFF(Device device)
        {
            var node = DeviceManager.Instance.GetNodeInfo(device.MACAddress);
            if (node == null) return;

            CECControl(node, MvdsRpc.SxRpc.CECControl.Subcommand.OFF);
        }

        /// <summary>
        /// Monitor ON/OFF の通知処理 To 送/受信機
        /// </summary>
        private void CECControl(NodeInfo node, CECControl.Subcommand command)
        {
            // Monitorが起動しているか確認する
            var chainJob = new List<SxRpcJob>();

            // The status check comes first in the chain. Its command id is
            // GetMonitorControlStatus, which is how Scheduler_OnCompleteJob routes it to
            // OnGetLatestNodeStatusJobComplete.
            var getNodeStatus = new GetLatestNodeStatus(node);
            var checkJob = new SxRpcJob(CHECK_JOB_PRIORITY, getNodeStatus);
            chainJob.Add(checkJob);

            // Second in the chain. When the check finds no connected monitor,
            // OnGetLatestNodeStatusJobComplete cancels the check job and raises
            // ErrMonitorUnconnected.
            var reqCECControl = new CECControl(node, command);
            var actionJob = new SxRpcJob(CHECK_JOB_PRIORITY, reqCECControl);
            chainJob.Add(actionJob);

            _scheduler.AddChainedNewJobs(chainJob.ToArray());
        }

        /// <summary>
        /// Finds the given job by Id in a snapshot of the scheduler's job list and returns the
        /// entry right after it, or null when the job is absent or last. For example, with jobs [A,
        /// B, C], B gives C and C gives null. The failure handlers use it to find the job chained
        /// behind a failed check, so they depend on chained jobs being adjacent in JobList.
        /// </summary>
        private SxsJob GetNextJob(SxsJob job)
        {
            var jobList = _scheduler.JobList.ToList();
            var myJob = jobList.FirstOrDefault(j => j.Id == job.Id);
            if (myJob != null)
            {
                var myIndex = jobList.IndexOf(myJob);
                var nextIndex = myIndex + 1;
                if (jobList.Count - 1 >= nextIndex)
                {
                    return jobList[nextIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// Node情報取得ジョブの失敗処理を行う。
        /// </summary>
        /// <param name="job">対象のジョブ。</param>
        private void OnGetNodeStatusJobFailed(NodeInfo node, SxsJob job)
        {
            var nextJob = GetNextJob(job);
            if (nextJob != null)
            {
                // 続くジョブが[MonitorOn/Off] If CEC ? なら [MonitorOn/Off] 失敗エラーを発生させる
                // ↑ Monitor状態取得ジョブとそれに続くMonitorOn/Offジョブは混雑時にNode情報取得に失敗するケースがあるためです。
                // こちらのジョブだけ失敗しても、Device間の同期タイミングで情報は正常化される。

                // Jobの成否は Scheduler_OnFailedJob > Completeになるが、各ジョブではそれをComplete以外
                // に置き換えることでここで失敗情報を上位に伝搬している
                if (nextJob is SxRpcJob sxrpc)
                {
                    // The following job must also point back to this one through RelatedJob. A job
                    // that merely comes next without that link falls through to the status error.
                    if (nextJob.RelatedJob != null && nextJob.RelatedJob.Id == job.Id)
                    {
                        if (sxrpc.Request.CommandId == SxRpcCommand.MonitorPowerSet ||
                            sxrpc.Request.CommandId == SxRpcCommand.MonitorControl)
                        {
                            // A MonitorPowerSet follow-up and a MonitorControl follow-up are both
                            // reported as a MonitorPowerSet error. No GetNodeStatus error is
                            // raised in that case.
                            RaiseCommandResponse(node, SxRpcCommand.MonitorPowerSet, TransferStatus.Error);
                            return;
                        }
                    }
                }
            }

            // Default path: a GetNodeStatus response with Error and no INI data.
            RaiseGetNodeStatusResponse(node, TransferStatus.Error);
        }

        private void OnGetLatestNodeStatusJobFailed(NodeInfo node, SxsJob job)
        {
            var nextJob = GetNextJob(job);
            if (nextJob != null)
            {
                // 続くジョブが[MonitorOn/Off] If CEC ? なら [MonitorOn/Off] 失敗エラーを発生させる
                // ↑ Monitor状態取得ジョブとそれに続くMonitorOn/Offジョブは混雑時にNode情報取得に失敗するケースがあるためです。
                // こちらのジョブだけ失敗しても、Device間の同期タイミングで情報は正常化される。

                // Jobの成否は Scheduler_OnFailedJob > Completeになるが、各ジョブではそれをComplete以外
                // に置き換えることでここで失敗情報を上位に伝搬している
                if (nextJob is SxRpcJob sxrpc)
                {
                    // Unlike the GetNodeStatus case, there is no RelatedJob check here: any
                    // SxRpcJob directly after this one whose request is CECControl takes the
                    // error.
                    if (sxrpc.Request.CommandId == SxRpcCommand.CECControl)
                    {
                        RaiseCommandResponse(node, SxRpcCommand.CECControl, TransferStatus.Error);
                        return;
                    }
                }
            }

            // エラー処理
            RaiseCommandResponse(node, SxRpcCommand.GetMonitorControlStatus, TransferStatus.Error);
        }

        /// <summary>
        /// Reads the INI returned by GetLatestNodeStatus. When the Monitor Status section's Link
        /// Status starts with "Connected", it raises nothing and leaves the chain alone. A missing
        /// section or a value such as "Disconnected" cancels the check job and reports
        /// ErrMonitorUnconnected. A missing Link Status key returns without any response.
        /// </summary>
        private void OnGetLatestNodeStatusJobComplete(NodeInfo node, GetLatestNodeStatus getNodeStatusReq, SxsJob job)
        {
            void NoMonitorConnected()
            {
                _scheduler.CancelJob(job);
                // Getしたら常にPassedが来て、_scheduler.OnCompleteJobで処理されてしまうので、ここでError通知を追加する
                RaiseCommandResponse(node, SxRpcCommand.CECControl, TransferStatus.ErrMonitorUnconnected);
            }

            // --- [Monitor Status] section ---
            var monitorStatusStection = getNodeStatusReq.NodeStatus.Sections
                .FirstOrDefault(section => section.Key == "Monitor Status");

            // A missing section shows up as a null Value in the pair that was found.
            if (monitorStatusStection.Value == null)
            {
                Console.WriteLine("Monitor Section Not Found");
                NoMonitorConnected();
                return;
            }

            // --- [Link Status] in [Monitor Status] section ---
            string linkStatusVal = monitorStatusStection.Value.FirstOrDefault(inikey => inikey.Key == "Link Status").Value;

            if (linkStatusVal == null)
            {
                Console.WriteLine("Monitor Status Not Found");
                // なんだかよくわからないから処理中止
                return;
            }

            // 設定値がConnectedになってない場合はエラー出力して破棄
            if (!linkStatusVal.StartsWith("Connected"))
            {
                NoMonitorConnected();
                return;
            }
        }

        /// <summary>
        /// デバイスの時刻同期を行う。
        /// </summary>
        public void StartTimeSync(Device device)
        {
            var node = DeviceManager.Instance.GetNodeInfo(device.MACAddress);
            if (node == null) return;

            var chainJob = new List<SxsJob>();

            // This GetNodeStatus job has no OnGetNodeStatusCompleted attached, so its success
            // reaches CommandResponse through Scheduler_OnCompleteJob's default branch as a plain
            // GetNodeStatus Complete.
            chainJob.Add(new SxRpcJob(CHECK_JOB_PRIORITY, new GetNodeStatus(node)));

            // SetSystemTime.IsSupport chooses, per node, which time request follows. Either one
            // runs at CHECK_JOB_PRIORITY + 1, which is 2.
            if (SetSystemTime.IsSupport(node))
            {
                chainJob.Add(new SxRpcJob(CHECK_JOB_PRIORITY + 1, new SetSystemTime(node)));
            }
            else
            {
                chainJob.Add(new SxRpcJob(CHECK_JOB_PRIORITY + 1, new SetTimeInfoPacket(node)));
            }

            _scheduler.AddChainedNewJobs(chainJob.ToArray());
        }

        /// <summary>
        /// 送受信機に送信機を登録/解除する。
        /// </summary>
        /// <param name="rx">送信機に設定する受信機情報。</param>
        /// <param name="macAddress">受信機が参照する送信機。</param>
        public bool SetNode(Device rx, string macAddress)
        {
            MacAddress tx = null;
            var node = DeviceManager.Instance.GetNodeInfo(rx.MACAddress);
            // False means nothing was queued: the receiver is unknown or the transmitter MAC text
            // fails to parse. True only means the job was queued; the result comes later through
            // CommandResponse.
            if (node == null || !MacAddress.TryParse(macAddress, out tx)) return false;

            var pairingJob = new List<SxRpcJob>();

            // ペアリング
            var setNodeJob = new SxRpcJob(CHECK_JOB_PRIORITY, new SetNodeSource(node, tx));
            pairingJob.Add(setNodeJob);

            // TransferManager.Instance.RaiseCommandResponseの通知を受け取りたいので直接追加
            _scheduler.AddChainedNewJobs(pairingJob.ToArray());
            return true;
        }

        /// <summary>
        /// 送受信機に送信を削除する。
        /// </summary>
        /// <param name="rx">対象のデバイス。</param>
        public bool DeleteNode(Device rx)
        {
            var node = DeviceManager.Instance.GetNodeInfo(rx.MACAddress);
            // True only means the DeleteNode job was queued; its outcome arrives as a
            // CommandResponse.
            if (node == null) return false;

            var deleteJob = new List<SxRpcJob>();

            // 送信機を削除する
            var deleteNodeJob = new SxRpcJob(CHECK_JOB_PRIORITY, new DeleteNode(node));
            deleteJob.Add(deleteNodeJob);

            _scheduler.AddChainedNewJobs(deleteJob.ToArray());

            return true;
        }

        /// <summary>
        /// ネットワークのノード情報を取得。
        /// </summary>
        /// <param name="device">ノードリストを取得する対象のデバイス。</param>
        public bool GetNodeList(Device device)
        {
            var node = DeviceManager.Instance.GetNodeInfo(device.MACAddress);
            // Unknown or offline nodes are refused without queuing anything.
            if (node == null || !node.Routing.IsOnline) return false;
            var jobs = new List<SxRpcJob>();
            var getNodeList = new GetNodeList(node);
            // The list is delivered only through this request event, because both the Passed
            // dispatch and Scheduler_OnCompleteJob skip GetNodeList. A failure still produces an
            // Error list response with a null list.
            getNodeList.UpdateNodeInformationEvent += OnGetNodeListCompleted;
            var nodeListJob = new SxRpcJob(CHECK_JOB_PRIORITY, getNodeList);
            jobs.Add(nodeListJob);

            _scheduler.AddChainedNewJobs(jobs.ToArray());
            return true;
        }

        public void GetNodeList_for_RealTime(Device device)
        {
            var node = DeviceManager.Instance.GetNodeInfo(device.MACAddress);
            if (node == null || !node.Routing.IsOnline) return;
            var getNodeList = new GetNodeList(node);
            getNodeList.UpdateNodeInformationEvent += OnGetNodeListCompleted_RealTime;
            var nodeListJob = new SxRpcJob(CHECK_JOB_PRIORITY, getNodeList);
            // Runs without retries and is added as a standalone job, not a chain. A list goes to
            // GetNodeListResponse, while a failure is still reported on CommandResponse as an
            // Error list response.
            nodeListJob.RetryLimit = 0;

            _scheduler.AddNewJob(nodeListJob);
        }

        /// <summary>
        /// ネットワークのノードステータスを取得。
        /// </summary>
        /// <param name="device">ステータスを取得する対象のデバイス</param>
        public bool GetNodeStatus(Device device)
        {
            // Uses the scheduler's current CommunicationRetryCount, which UpdateSettings sets.
            return GetNodeStatus(device, _scheduler.CommunicationRetryCount);
        }

        /// <summary>
        /// ネットワークのノードステータスを取得 (リトライなし)。
        /// </summary>
        /// <param name="device">ステータスを取得する対象のデバイス</param>
        public bool GetNodeStatus_FromProperty(Device device)
        {
            bool TryDeviceProperty()
            {
                // 処理完了時取得ならトライは1回
                return GetNodeStatus(device, 0);
            }

            // These states count as finished; any other state is treated as a request still
            // pending.
            bool CompletedJob(SxsJobState state)
            {
                if ((state == SxsJobState.Completed) ||
                    (state == SxsJobState.Passed) ||
                    (state == SxsJobState.Failed) ||
                    (state == SxsJobState.Aborted) ||
                    (state == SxsJobState.Fatal))
                    return true;
                else
                    return false;
            }

            // If a pending GetNodeStatus for the same device is found, no job is added and that
            // job's later response serves this caller too.
            foreach (var item in _scheduler.JobList.ToArray())
            {
                if (item is SxRpcJob job)
                {
                    // The MAC match uses a plain string comparison of MacAddr.ToString() with
                    // device.MACAddress, so both must use the same format and case.
                    if (job.Request.CommandId == SxRpcCommand.GetNodeStatus)
                    {
                        //  処理が完了したタスクはスルー
                        if (!CompletedJob(job.State))
                        {
                            // ノードステータス取得中
                            // MACアドレスが同じか？
                            if (string.Compare(job.Request.Node.MacAddr.ToString(), device.MACAddress) == 0)
                            {
                                // 実行中した"GetNodeStatus"に任せる
                                return true;
                            }
                        }
                    }
                }
            }

            // No pending request was found, so one is queued with a retry count of 0.
            return TryDeviceProperty();
        }

        /// <summary>
        /// ネットワークのノードステータスを取得。
        /// </summary>
        /// <param name="device">ステータスを取得する対象のデバイス</param>
        /// <param name="retryCount">内包のSxRpcJobのリトライ回数</param>
        private bool GetNodeStatus(Device device, int retryCount)
        {
            var node = DeviceManager.Instance.GetNodeInfo(device?.MACAddress);
            if (node == null) return false;

            var getNodeStatus = new GetNodeStatus(node);
            var nodeStatusJob = new SxRpcJob(CHECK_JOB_PRIORITY, getNodeStatus);
            // The job's own completion event reports the status together with its INI data,
            // whatever the result code is.
            nodeStatusJob.OnJobCompleteEvent += OnGetNodeStatusCompleted;
            nodeStatusJob.RetryLimit = retryCount; // XMLのetc.xml/retry_countに依存しなくなる
            _scheduler.AddNewJob(nodeStatusJob);

            return true;
        }

        /// <summary>
        /// イベント通知を行う
        /// </summary>
        /// <param name="node"></param>
        /// <param name="command"></param>
        /// <param name="result"></param>
        private void RaiseCommandResponse(NodeInfo node, SxRpcCommand command, TransferStatus result)
        {
            CommandResponse?.Invoke(this, new CommandResponseEventArgs(node, command, result));
        }

        private void RaiseGetNodeListResponse(NodeInfo node, TransferStatus result, NodeInfo[] nodeList)
        {
            CommandResponse?.Invoke(this, new GetNodeListResponseArgs(node, SxRpcCommand.GetNodeList, result, nodeList));
        }

        /// <summary>
        /// ini defaults to null, so failure paths can raise a status response without data.
        /// </summary>
        private void RaiseGetNodeStatusResponse(NodeInfo node, TransferStatus result, IniReader ini = null)
        {
            CommandResponse?.Invoke(this, new GetNodeStatusResponseEventArgs(node, SxRpcCommand.GetNodeStatus, result, ini));
        }


        /// <summary>
        /// Resolves the NodeInfo held by DeviceManager from the request's MAC instead of using the
        /// request's own node object.
        /// </summary>
        private NodeInfo GetNodeInfo(MacAddress mac) => DeviceManager.Instance.GetNodeInfo(mac.ToString());

        private void Scheduler_OnCompleteJob(SxsJob job)
        {
            // Aborted jobs produce no notification.
            if (job.State == SxsJobState.Aborted) return;

            if (job is SxRpcJob sxJob)
            {
                var node = GetNodeInfo(sxJob.Request.Node.MacAddr);
                // Jobs for nodes that DeviceManager no longer knows are dropped silently.
                if (node == null) return;

                switch (sxJob.Request.CommandId)
                {
                    case SxRpcCommand.GetNodeList:
                        // Scheduler_OnCompleteJobの処理は不要のため破棄
                        break;

                    case SxRpcCommand.GetMonitorControlStatus:
                        // The cast holds because, in this class, GetMonitorControlStatus jobs come
                        // from the GetLatestNodeStatus request built in CECControl.
                        OnGetLatestNodeStatusJobComplete(node, (GetLatestNodeStatus)sxJob.Request, sxJob);
                        break;

                    default:
                        // Every other command, including chained status, time and pairing jobs,
                        // reports a plain Complete under its own command id.
                        RaiseCommandResponse(node, sxJob.Request.CommandId, TransferStatus.Complete);
                        break;
                }
            }
        }

        /// <summary>
        /// ジョブ失敗処理を監視登録する
        /// </summary>
        /// <param name="job"></param>
        /// <param name="code"></param>
        private void Scheduler_OnFailedJob(SxsJob job, MvdsRpc.SxRpcResultCode code)
        {
            if (job is SxRpcJob sxJob)
            {
                var node = GetNodeInfo(sxJob.Request.Node.MacAddr);
                if (node == null) return;

                switch (sxJob.Request.CommandId)
                {
                    case SxRpcCommand.GetMonitorControlStatus:
                        OnGetLatestNodeStatusJobFailed(node, job);
                        break;

                    case SxRpcCommand.GetNodeStatus:
                        OnGetNodeStatusJobFailed(node, job);
                        break;

                    case SxRpcCommand.GetNodeList:
                        // Failure is reported with a null node array, so list handlers must accept
                        // null.
                        RaiseGetNodeListResponse(node, TransferStatus.Error, null);
                        break;

                    default:
                        RaiseCommandResponse(node, sxJob.Request.CommandId, TransferStatus.Error);
                        break;
                }
            }
        }

        /// <summary>
        /// 情報パケット受信時にマスターノードリストを更新します。
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">コンテキスト</param>
        private void OnInformationPacketReceived(object sender, InformationPacketEventArgs e)
        {
            // Each information packet updates DeviceManager's master node list directly; no
            // CommandResponse is raised.
            DeviceManager.Instance.UpdateMasterNodeList(e.InformationPacketData);
        }

        /// <summary>
        /// スケジューラを監視する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Scheduler_OnJobStateChangeEvent(object sender, SxrpcSchedulerEventArgs e)
        {
            var code = e.Code;

            // Logs every SxRpcJob state change to the console before dispatching it.
            if (e.Job is SxRpcJob rpcJob)
                Console.WriteLine($"---{rpcJob.Request.CommandId}:{code}---");

            switch (code)
            {
                case SxrpcSchedulerEventCode.Passed:
                    // A passed GetNodeList job is not forwarded from here; its list reaches
                    // subscribers only through the request's UpdateNodeInformationEvent handler.
                    if (e.Job is SxRpcJob passedJob && passedJob.Request.CommandId == SxRpcCommand.GetNodeList)
                    {
                        // GetNodeListはPassされても結果を公開しないとダメだから、CompleteでもPassでも通知する
                        break;
                    }

                    Scheduler_OnCompleteJob(e.Job);
                    break;

                case SxrpcSchedulerEventCode.Failed:
                    Scheduler_OnFailedJob(e.Job, e.SxRpcCode);
                    break;

                case SxrpcSchedulerEventCode.AuthFailed:
                    // Always reported under BasicAuthorization, whatever the job's command was,
                    // and with the request's own node instead of a DeviceManager lookup.
                    RaiseCommandResponse(((SxRpcJob)e.Job).Request.Node, SxRpcCommand.BasicAuthorization, TransferStatus.AuthFailed);
                    break;

                // Any other code raises nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// ネットワークノードリストの高速更新を行う。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetNodeListCompleted(object sender, UpdateNodeInformationEventArgs e)
        {
            // An empty list raises nothing, so the GetNodeList caller gets no response at all in
            // that case.
            if (e.NodeInfoArr.Count() > 0)
            {
                RaiseGetNodeListResponse(e.ParentNodeInfo, TransferStatus.Complete, e.NodeInfoArr);
            }
        }

        private void OnGetNodeListCompleted_RealTime(object sender, UpdateNodeInformationEventArgs e)
        {
            if (e.NodeInfoArr.Count() > 0)
            {
                // Forwards the original argument object unchanged.
                GetNodeListResponse?.Invoke(this, e);
            }
        }
        /// <summary>
        /// ネットワークノードステータスを更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetNodeStatusCompleted(object sender, MvdsRpc.Scheduler.SxsJobEventArgs e)
        {
            if (e.Job is SxRpcJob sxJob)
            {
                if (sxJob.Request is GetNodeStatus sxGetNodeStatusReq)
                {
                    // Any result code other than Success becomes Error, and the INI is still
                    // passed along.
                    var result = sxGetNodeStatusReq.ResultCode == SxRpcResultCode.Success
                        ? TransferStatus.Complete
                        : TransferStatus.Error;

                    // Uses the request's own node, not the DeviceManager lookup used by the
                    // scheduler handlers.
                    RaiseGetNodeStatusResponse(sxGetNodeStatusReq.Node, result, sxGetNodeStatusReq.NodeStatus);
                }
            }
        }
    }
}
