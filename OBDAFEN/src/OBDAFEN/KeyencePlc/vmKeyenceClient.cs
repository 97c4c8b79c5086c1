/*
 * Hosts a Windows Forms control that talks to a PLC over TCP, keeps a table of named variables,
 * polls their values and writes queued changes back. Start pings the device, opens a TcpClient and
 * launches the polling thread StartChannel. Each 20 ms pass of that thread sends queued writes
 * through UpdateVariable, and every CycleTime it reads every variable through ReadVariables,
 * raises OnDataChanged and posts grid updates. Replies arrive in tcpclient_Received, which stores
 * the first line and wakes SendCommand. A second thread, MonitorConnection, pings at intervals
 * when AutoRecover is on and stops or restarts the link. Settings persist to INI files, and logs
 * go to a list and a daily text file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using IL.TcpCommunicationLib;
using Nini.Config;
using OBDAFEN.PubVarFuncs;
using OBDAFEN.FloatControl;
using GridContextMenus;
using PlcGridControllers;

using Microsoft.VisualStudio.Shell;

namespace OBDAFEN.KeyencePlc
{
	/// <summary>
	/// Description of vmKeyenceClient.
	/// </summary>
	[ProvideToolboxControl("OBDAFEN Controls", false)]
	public class vmKeyenceClient : UserControl
	{
		/// <summary>
		/// Handler shapes whose sender is always this control: onLineStateChanged uses the first
		/// and OnDataChanged the second.
		/// </summary>
		[Serializable]public delegate void TcpIpEventHandler<TEventArgs>(vmKeyenceClient sender, TEventArgs e) where TEventArgs : EventArgs;
		public delegate void vmPlcEventHandler<TEventArgs>(vmKeyenceClient sender, TEventArgs e)where TEventArgs:EventArgs;
		/// <summary>
		/// Raised on the polling thread by ReadVariables, at most once per read pass and only when
		/// at least one value changed, so handlers that touch controls must marshal to the UI
		/// thread themselves.
		/// </summary>
		public event vmPlcEventHandler<DataChangedEventArgs> OnDataChanged;

		/// <summary>
		/// A public delegate field rather than an event. Start invokes it after each successful
		/// connect and Stop after each stop, each time with a newly built argument object, so
		/// callers read IsConnected for the new state.
		/// </summary>
		public TcpIpEventHandler<vmTcpIpNotifyEventArgs> onLineStateChanged;
		/// <summary>
		/// Name of the variable the Set button writes; while it is null or empty, btnSetValue_Click
		/// does nothing.
		/// </summary>
		public string _strSelectedVariableName;
		public string _strAddr;

		string _ip = "";
		bool _showvar = false;
		/// <summary>
		/// Gates the grid updates in ReadVariables: when false, no value is posted to the UI
		/// thread, though values are still read and OnDataChanged still fires.
		/// </summary>
		[Description("在测试页显示变量数值。在选择不显示时，可节省CPU时间,也可记录到日志文件。")]
		[Category("OBDAFEN")]
		public bool ShowVariableContent {
			get { return _showvar;}
			set {
				_showvar=value;
				// Only after the handle exists is the change mirrored into the checkbox; its
				// CheckedChanged handler writes the same value back to _showvar.
				if(IsHandleCreated)this.BeginInvoke(new Action(()=>{chkShowVariables.Checked=value;}));
			}
		}
		[Category("OBDAFEN")]
		[Description("显示/隐藏控件的关于页面")]
		public bool ShowAboutPage{
			// True while the About page is one of the tab control's children. The setter has no
			// effect before the handle is created, because its work is posted with BeginInvoke.
			get { return this.tabControl1.Contains(tabAbout);}
			set {
				if(IsHandleCreated)BeginInvoke(new Action(delegate {
				        if(value && !tabControl1.Contains(tabAbout))
				        	tabControl1.TabPages.Add(tabAbout);
				        if(!value && tabControl1.Contains(tabAbout))
				        	tabControl1.TabPages.Remove(tabAbout);
				}));
			}
		}
		
		int _interval = 1000;
		[Category("OBDAFEN")]
		[Description("监控线路的间隔时间")]
		public int MonitorInterval{
			get { return _interval;}
			set { _interval = value;}
		}

		string _fpath;//存储变量的文件名
		[Browsable(false)]
		public string FilePath {
			get { return _fpath;}
			set { _fpath=value;}
		}
		/// <summary>
		/// Variables keyed by name. btnEditVariables_Click replaces it with the editor's
		/// dictionary, and LoadSettingsFile clears and refills it. ReadVariables locks it through
		/// the Variables property, which returns this same object.
		/// </summary>
		Dictionary<string, Variable> _vars = new Dictionary<string, Variable>();
		[Browsable(false)]
		public Dictionary<string, Variable> Variables {
			get { return _vars;}
		}
		/// <summary>
		/// True while the variable editor dialog is open; StartChannel skips both writes and reads
		/// during that time.
		/// </summary>
		bool Changingvariables = false;
		string _errmsg="";
		[Browsable(false)]
		public string ErrMsg {
			get { return _errmsg; }
			// Every assignment is also passed to AddLog, so error text reaches the log list and
			// file when logging is on; an empty string is ignored by AddLog.
			set { _errmsg = value;AddLog(_errmsg);}
		}
		/// <summary>
		/// Null until the first Start. Start closes and replaces it, and in simulation Stop sets it
		/// back to null, which is what makes IsConnected false there.
		/// </summary>
		TcpClient _tcpclient=null;
		UpperLink upperLink;
		TcpChannelEventHandler<TcpChannelReceivedEventArgs> OnReceived;
		
		[Description("是否进行仿真测试")]
		[Category("OBDAFEN")]
		public bool Simulate{get;set;}
		
		[Category("OBDAFEN")]
		[Description("远端设备的IP地址")]
		public string IpAddr {
			get { return _ip;}
			// Ping parses _ip with IPAddress.Parse, so only a numeric address works; any other
			// text makes Parse throw, which Ping catches and returns false.
			set { _ip=value;if(IsHandleCreated)BeginInvoke(new Action(()=>{txtIpAddr.Text=value;}));}
		}
		
		/// <summary>
		/// The port text box handlers overwrite this, and text that is not an integer sets it to 0,
		/// because that is what int.TryParse writes on failure.
		/// </summary>
		int _port=8501;
		[Category("OBDAFEN")]
		[Description("远端设备的TCP/IP端口号")]
		public int PortNum {
			get { return _port;}
			set { _port=value;if(IsHandleCreated)BeginInvoke(new Action(()=>{txtPort.Text=value.ToString();}));}
		}
		
		/// <summary>
		/// Passed twice to the TcpClient constructor in Start and read nowhere else here.
		/// </summary>
		int _idletime=-1;
		/// <summary>
		/// 空闲时间，当在此时间内没有接收到数据，则断开连接，-1表示不断开连接
		/// </summary>
		[Description("空闲时间，当在此时间内没有接收到数据，则断开连接，-1表示不断开连接")]
		[Category("OBDAFEN")]
		public int IdleTime {
			get { return _idletime;}
			set { _idletime=value;}
		}
		
		/// <summary>
		/// Passed to the TcpClient constructor in Start.
		/// </summary>
		int _connretries=-1;
		/// <summary>
		/// 连接重试次数，连接失败后再重新连接的次数，-1表示始终重试
		/// </summary>
		[Description("在连接失败时重新连接的最大次数。")]
		[Category("OBDAFEN")]
		public int ConnRetries {
			get { return _connretries;}
			set { _connretries=value;}
		}
		
		[Description("在测试页显示收发的内容信息。在选择不显示时，也可记录到日志文件。")]
		[Category("OBDAFEN")]
		public bool ShowTransContents {
			// Reads and writes the same _showvar field and checkbox as ShowVariableContent, so the
			// two properties always hold the same value.
			get { return _showvar;}
			set {
				_showvar=value;
				if(IsHandleCreated)this.BeginInvoke(new Action(()=>{chkShowVariables.Checked=value;}));
			}
		}
		
		[Category("OBDAFEN")]
		[Description("Ping的时间间隔(ms)")]
		public int PingInterval {
			// Maps straight onto the Windows Forms timer, which requires a positive interval.
			get { return this.pingTimer.Interval;}
			set { pingTimer.Interval=value;}
		}
		
		/// <summary>
		/// Affects both the received text written to the log in tcpclient_Received and the value
		/// column of the grid.
		/// </summary>
		bool _showtransInHex = false;
		[Category("OBDAFEN")]
		[Description("在测试页以16进制显示收发的内容信息")]
		public bool ShowContentsInHex {
			get { return _showtransInHex;}
			set {
				this._showtransInHex=value;
				if (IsHandleCreated){
					BeginInvoke(new Action(
						() =>{
							// Setting Checked raises chkShowHex_CheckedChanged, which calls this
							// setter again. This comparison stops that from repeating the
							// conversion. Only the values below the header are converted; the
							// names stay, as selecting a row reads them.
							if (chkShowHex.Checked != value){
								chkShowHex.Checked=value;
								for(int i=1;i< variableGrid.Rows.Count; i++){
									if (value)
										variableGrid[i,2].Value=vmPubVarFuncs.StringValuesToHexString(variableGrid[i,2].Value.ToString());
									else
										variableGrid[i,2].Value=vmPubVarFuncs.HexStringValuesToString(variableGrid[i,2].Value.ToString());
								}
							}
						}));
				}
			}
		}
		/// <summary>
		/// OutputLogMsg returns at once while this is false. File logging also needs EnableLog,
		/// because AddLog returns before it calls OutputLogMsg when display logging is off.
		/// </summary>
		bool _saveLog2File = false;
		[Description("是否保存日志到指定目录中，文件名为控件名+年月日的文本文件")]
		[Category("OBDAFEN")]
		public bool SaveToLogFile {
			get { return _saveLog2File;}
			set {
				_saveLog2File=value;
				if (IsHandleCreated)BeginInvoke(new Action(()=>{chkSaveLogToFile.Checked=value;}));
			}
		}
		bool _showlog = false;
		[Description("是否显示日志到日志页面")]
		[Category("OBDAFEN")]
		public bool EnableLog{
			get { return _showlog;}
			set {
				_showlog=value;
				if (IsHandleCreated)BeginInvoke(new Action(()=>{chkEnableLog.Checked=value;}));
			}
		}
		
		/// <summary>
		/// Created on demand by InitControls and OutputLogMsg when the folder does not exist.
		/// </summary>
		string _logpath="";
		[Category("OBDAFEN")]
		[Description("用于存放日志文件的文件夹，如果不存在，则创建之")]
		public string LogFilePath {
			get { return _logpath;}
			set {
				_logpath=value;
				if (IsHandleCreated)BeginInvoke(new Action(()=>{txtLogPath.Text=value;}));
			}
		}
		
		/// <summary>
		/// AddLog removes the oldest list item each time the count goes past this. For example, at
		/// 30 the 31st line pushes out the first one. txtMaxLogLines_TextChanged keeps it at least
		/// 1.
		/// </summary>
		int _maxloglines= 30;

		[Description("日志列表中显示的最大行数，超过此行数的旧日志会删除")]
		[Category("OBDAFEN")]
		public int MaxLogShownLines {
			get { return _maxloglines;}
			set {
				_maxloglines=value;
				if (IsHandleCreated)BeginInvoke(new Action(()=>{txtMaxLogLines.Text=value.ToString();}));						
			}
		}
		/// <summary>
		/// Zero means expanded. Any other value is the height to restore, which is how the Collapse
		/// getter derives its state.
		/// </summary>
		int oldheight =0;
		/// <summary>
		/// 设置是否缩小显示
		/// </summary>
		[Description("缩小或还原显示")]
		[Category("OBDAFEN")]
		public 	bool Collapse {
			get { return oldheight != 0;}
			set {
				// Shrinks the control so only the tab header row and the status strip show. For
				// example, with a first-tab bottom of 22 and a 22 px strip, the height becomes 44.
				if (value && oldheight == 0){
					oldheight=this.Height;
					var r=tabControl1.GetTabRect(0);
					this.Height=r.Bottom + statusStrip1.Height;
					this.BringToFront();
				}
				// Restores only if a height was saved, so setting false twice does nothing the
				// second time.
				if (!value && oldheight >0){
					this.Height=oldheight;
					oldheight = 0;
				}
				this.Invalidate();
			}
		}
		
		/// <summary>
		/// Read by MonitorConnection, which skips all checks while it is false, and by
		/// pingTimer_Tick, which then stops the manual ping timer.
		/// </summary>
		bool _ar = false;
		/// <summary>
		/// 是否自动重连
		/// </summary>
		[Category("OBDAFEN")]
		[Description("使能线路检测，必要时尝试恢复")]
		public bool AutoRecover {
			get { return _ar;}
			set {
				_ar=value;
				// Mirrors the new value into the checkbox; that checkbox's handler writes the same
				// value back.
				if (IsHandleCreated)BeginInvoke(new Action(UpdateAutoRecoverCheck));
			}
		}
		/// <summary>
		/// Cancelled only by StopMonitoring and never recreated, so the monitoring thread runs at
		/// most once per control.
		/// </summary>
		CancellationTokenSource ctsMonitoring = new CancellationTokenSource();
		Thread MonitoringThread = null;
		/// <summary>
		/// Period of the MonitorConnection checks, in ms. It is loaded from and saved under the
		/// SOCKETPLLING key.
		/// </summary>
		int _intervalping = 3000;//超时时间
		/// <summary>
		/// Replaced by Start before each new polling thread, and cancelled by Stop and EndPolling.
		/// </summary>
		CancellationTokenSource ctsCheckChannel = new CancellationTokenSource();
		Thread thCheckChannel = null;
		/// <summary>
		/// Auto-reset: whichever of StartChannel or MonitorConnection exits sets it, and Stop waits
		/// on it with a 5 s limit.
		/// </summary>
		AutoResetEvent evEndCheckChannel = new AutoResetEvent(false);
		/// <summary>
		/// Pending writes. Set fills it on the caller's thread, UpdateVariable drains it on the
		/// polling thread, and in simulation ReadVariables takes values from it. These three lock
		/// the queue itself.
		/// </summary>
		Queue<Variable> SetVariables=new Queue<Variable>();
		DockExtender dockExtender1;
		IFloaty floaty1;
		/// <summary>
		/// One controller instance shared by every cell that refreshSrcGrid creates.
		/// </summary>
		GridCellContextMenuController cellContextMenu=new GridCellContextMenuController();
		/// <summary>
		/// Serialises file appends from the UI, polling and monitoring threads, which all reach
		/// OutputLogMsg through AddLog.
		/// </summary>
		object logfilelockobj = new object();
		/// <summary>
		/// How long SendCommand waits for a reply before giving up and returning null.
		/// </summary>
		int _waittime=1000;
		/// <summary>
		/// 等待命令回应的时间,单位为ms
		/// </summary>
		[Description("等待命令回应的最长时间(ms)")]
		[Category("OBDAFEN")]
		public int WaitTime {
			get { return _waittime;}
			set { _waittime=value;}
		}
		int _cycletime=500;
		/// <summary>
		/// 轮询PLC数据的时间间隔,单位ms
		/// </summary>
		[Category("OBDAFEN")]
		[Description("轮询PLC数据的时间间隔")]
		public int CycleTime {
			get { return _cycletime;}
			set {
				_cycletime=value;
				// Values below 20 become 20, the length of one StartChannel pass, so a read then
				// happens on every pass.
				if (_cycletime < 20) _cycletime=20;
				if (IsHandleCreated)BeginInvoke(new Action(()=>{txtCycleTime.Text=value.ToString();}));
			}
		}
		/// <summary>
		/// When true, UpdateVariable reads each written value back, compares it, and retries up to
		/// 5 times.
		/// </summary>
		bool bVerifyWriting = false;
		/// <summary>
		/// A negative value is a countdown in ms that StartChannel advances by 20 each pass; when
		/// it reaches zero the application exits. vmKeyenceClient_Load sets it.
		/// </summary>
		int _intv2reset = 0;
		/// <summary>
		/// Ticks of pingTimer since the Ping button was last pressed; pingTimer_Tick stops the
		/// timer at 1000.
		/// </summary>
		int _pingticks = 0;
		/// <summary>
		/// Mirrors the Keep ping checkbox; while it is true, each tick appends the tick count to
		/// the status text.
		/// </summary>
		bool infomsgshown = false;
		/// <summary>
		/// The 10×10 collapse handle near the right edge, vertically centred on the first tab's
		/// header. Load and Resize recompute it.
		/// </summary>
		Rectangle _handleLocation= new Rectangle();
		Point _handleMouseDown;
		
		[Browsable(false)]
		[Category("OBDAFEN")]
		[Description("True:如果是仿真状态或者已经连接成功")]
		public bool IsConnected{
			// In simulation, any non-null client counts as connected; otherwise the socket's own
			// state decides.
			get { return (_tcpclient!=null && (Simulate || _tcpclient.IsConnected())); }
		}
		
		/// <summary>
		/// One Ping instance shared by the UI timer and the monitoring thread.
		/// </summary>
		System.Net.NetworkInformation.Ping pinger = new System.Net.NetworkInformation.Ping();
		int _pingtimeout=5000;
		[Category("OBDAFEN")]
		[Description("Ping的超时时间，超过此时间就认为网络断开")]
		public int PingTimeout {
			get { return _pingtimeout;}
			set { _pingtimeout=value;}
		}
		
		/// <summary>
		/// Last reply line. tcpclient_Received writes it on the channel's thread, SendCommand reads
		/// it, and both hold respmsglockobj.
		/// </summary>
		string respmsg=null;
		object respmsglockobj =new object();
		/// <summary>
		/// Signalled for each received block; SendCommand resets it before sending, so only a reply
		/// after the send can wake it.
		/// </summary>
		AutoResetEvent evRespMsg = new AutoResetEvent(false);
		
		/// <summary>
		/// Variables that changed in the current read pass. It is reused between passes; 200 is
		/// only its starting capacity.
		/// </summary>
		List<Variable> VarChanged=new List<Variable>(200);
		
		public vmKeyenceClient()
		{
			InitializeComponent();

			//设置版本号
			Version v1=System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			// Shows the executing assembly's four-part version on the About page.
			lblVersion.Text=string.Format("v{0}.{1}.{2}.{3}",
			             v1.Major,
			             v1.Minor,
			             v1.Build,
			             v1.Revision);
			
			bool bIsDesignerHosted = vmPubVarFuncs.IsDesignerHosted(this);//检查控件是否在设计状态
			Simulate = false;
			this._ar = false;
			InitSrcGrid();
			refreshSrcGrid();
			// The monitoring thread starts only at run time, so no background thread runs inside
			// the designer.
			if (!bIsDesignerHosted){
				MonitoringThread = new Thread(MonitorConnection);//開始一个线程，监控线路通信是否正常，必要时自动恢复
				MonitoringThread.IsBackground = true;
				MonitoringThread.Start();
			}
			
			this.dockExtender1 = new DockExtender(this);
			this.floaty1 = this.dockExtender1.Attach(this.variableGrid, this.variableGrid, null);
			floaty1.DockOnInside=false;//DockExtender1默认值为DockOnInside=False,DockOnHostOnly=True;

			//默认不允许鼠标停靠到宿主窗体内部，只有在宿主窗体外部时，才允许停靠；
			floaty1.DockOnHostOnly=true;//默认只允许在宿主窗体停靠
			
			variableGrid.Text=this.Name;
			// Built with this control. ReadVariables and UpdateVariable make every PLC read and
			// write through it.
			upperLink = new UpperLink(this);

		}		
		/// <summary>
		/// 是否连接成功
		/// </summary>
		/// <returns></returns>
		public bool Ping(out long timeused)
		{
			// timeused stays -1 in simulation and when Parse or Send throws. The catch turns those
			// exceptions into a false result.
			timeused =-1;
			bool bret = false;
			if (Simulate)
				return true;
			try {
				System.Net.IPAddress pingAdr = System.Net.IPAddress.Parse(_ip);//声明地址ip地址
				
				// 调用ping对象的同步Send方法，传入目标地址，超时时间，返回一个PingReply对象
				PingReply pingReply = pinger.Send(pingAdr, _pingtimeout);
				timeused = pingReply.RoundtripTime;
				// A slow reply above 100 ms still counts as success but is written to the log as a
				// warning.
				if (pingReply.Status != System.Net.NetworkInformation.IPStatus.Success)
					ErrMsg = "异常状态：" + pingReply.Status.ToString() +" 耗时(ms)=" +timeused.ToString();
				else if (timeused>100)ErrMsg ="ping耗时有点久，可能存在网络问题。耗时(ms)="+ timeused.ToString();
					
				bret = pingReply.Status == System.Net.NetworkInformation.IPStatus.Success;
			} catch {
			}
			return bret;
		}
		/// <summary>
		/// 获取变量数值
		/// </summary>
		/// <param name="varname"></param>
		/// <returns></returns>
		public string Get(string varname)
		{
			string retval = "";
			// Returns the cached value from the last read pass, not a live read; an unknown name
			// gives an empty result.
			if (_vars.ContainsKey(varname)) retval = _vars[varname].Value;
			return retval;
		}
		/// <summary>
		/// 设置变量数值
		/// </summary>
		/// <param name="varname">变量名称</param>
		/// <param name="data">数据</param>
		/// <returns></returns>
		public bool Set(string varname, string data)
		{
			// Clears the previous error first, so after a false return ErrMsg holds only this
			// call's reason.
			ErrMsg="";			
			if (!IsConnected){
				ErrMsg="网络未连接，特征值写入不成功.";
				return false;
			}
			// Dictionary keys are unique, so at most one entry matches and SingleOrDefault cannot
			// throw here.
			var found = _vars.Where(v=>v.Key==varname).Select(v=>v.Value).SingleOrDefault();
			if (found == null){
				ErrMsg = $"特征值项:\"{varname}\"不存在";
				return false;
			}
			// The value is set on a separate Variable built from the entry. If that leaves an
			// ErrMsg, the request is refused and nothing is queued.
			var newV=new Variable(found);
			newV.Value = data;
			if (newV.ErrMsg.Length > 0){
				ErrMsg=newV.ErrMsg;
				return false;
			}
			// True means queued, not written: UpdateVariable sends the value on the polling thread
			// in its next 20 ms pass.
			lock (SetVariables) SetVariables.Enqueue(newV);
			return true;
		}
		#region IDisposeable
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				StopMonitoring();//必须先结束socket courrier线程。因为它会阻塞socket.
				vmPubVarFuncs.CloseUsbDog();
			}
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		
		
		private void UpdateAutoRecoverCheck() =>	chkAutoRecover.Checked=_ar;

		/// <summary>
		/// 保存日志到文本文件
		/// </summary>
		/// <param name="msg"></param>
		void OutputLogMsg(string msg)
		{
			// Does nothing unless file saving is on. A folder that cannot be created drops this
			// line and posts a notice to the list instead.
			if (!_saveLog2File) return;
			try {
				if (!Directory.Exists(_logpath))
					Directory.CreateDirectory(_logpath);
			} catch (Exception ex) {
				// Posted like AddLog's lines, as this runs on the polling and monitor threads too.
				if (IsHandleCreated) BeginInvoke(new Action(()=>{ lstLog.Items.Add(DateTime.Now.ToString() + " 无法创建日志目录：" + ex.Message); }));
				return;
			}
			// One file per control per day. A control named plc1 appends to plc1_ followed by the
			// eight-digit date and .txt inside _logpath.
			var fn = this.Name + "_" + DateTime.Now.ToString("yyyyMMdd");
			fn = _logpath + @"\" + fn + ".txt";
			lock (logfilelockobj) {
				try {
					// The file is opened in append mode and closed for each line, so it is not
					// held open between messages.
					var sw = new StreamWriter(fn, true);
					sw.WriteLine(msg);
					sw.Close();
				} catch (Exception ex) {
					Console.WriteLine(this.Name + "\r\n" + ex.Message);
				}
			}
		}

		/// <summary>
		/// 添加日志(可能是跨线程操作，因为它使用BeginInvoke)
		/// </summary>
		/// <param name="msg"></param>
		public void AddLog(string msg)
		{
			// Logging off or an empty message does nothing at all, not even a file write.
			if (!this._showlog || msg=="") return;
			// The timestamp is added here, so the list, the status label and the file line all
			// carry the same stamp.
			msg = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff") +"\t"+ msg.Replace("\r","");
			if (IsHandleCreated)BeginInvoke(new Action(()=>{
				lstLog.Items.Add(msg);
				if (lstLog.Items.Count > _maxloglines ) lstLog.Items.RemoveAt(0);
				// Scrolls so the newest lines fill the visible height of the list.
				lstLog.TopIndex = lstLog.Items.Count - (lstLog.Height / lstLog.ItemHeight);
				lblStatus.Text=msg.Replace('\t',' ');
			}));
			// The file is written on the calling thread right away, while the list update runs
			// later on the UI thread.
			OutputLogMsg(msg);
		}
		/// <summary>
		/// 接受服务端返回的数据(TcpClient)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void tcpclient_Received(TcpChannel sender, TcpChannelReceivedEventArgs e)
		{
			// Keeps only the text before the first carriage return as the reply; for "abc\r\n"
			// SendCommand gets "abc". The hex form is used only for the log.
			if (!e.AreBytesAvailable) return;
			var respData = e.AsciiStringReceived;
			string strRespData = respData;
			if (_showtransInHex) strRespData =vmPubVarFuncs.StringToHexString(respData,true);
			
			AddLog("recv<=" + strRespData);
			lock (respmsglockobj){
				respmsg = respData.Split('\r')[0];
			}
			// Wakes a SendCommand waiting in WaitOne.
			evRespMsg.Set();
		}
		void AttachChannelEvents(TcpChannel e)
		{
			// Only a TcpClient gets the connection-attempt and no-data handlers. The empty handler
			// on onSocketConnectionFailed takes no action.
			if (e == null) return;
			e.onSocketNullOrNotConnected += new TcpChannelEventHandler<TcpChannelNotifyEventArgs>(tcpChannel_SocketNullOrNotConnected);
			e.onProcessingThreadException+= new TcpChannelEventHandler<TcpChannelNotifyEventArgs>(tcpChannel_ProcessingThreadException);
			var tcpClient = e as TcpClient;//如果tcpChannel是TcpClient对象
			if(tcpClient!=null){
				tcpClient.onConnectionAttempt+= new TcpChannelEventHandler<TcpChannelNotifyEventArgs>(tcpClient_ConnectionAttempt);
				tcpClient.onSocketConnectionFailed+= delegate{};
			    tcpClient.onNoDataRead+= new TcpChannelEventHandler<TcpChannelNotifyEventArgs>(tcpClient_NoDataRead);
			}
		}
		/// <summary>
		/// Runs on the channel's thread, so the message is posted to the UI thread before logging.
		/// </summary>
		void tcpChannel_SocketNullOrNotConnected(TcpChannel sender, TcpChannelNotifyEventArgs e)
		{
			var msg = sender.RemoteEP.ToString() + " socket is null or not connected";
			if (IsHandleCreated) BeginInvoke(new Action(()=>{ AddLog(msg); }));
		}
		void tcpChannel_ProcessingThreadException(TcpChannel sender, TcpChannelNotifyEventArgs e)
		{
			if (IsHandleCreated) BeginInvoke(new Action(()=>{ OutputNotification("ProcessingThreadException", sender, e); }));
		}
		void tcpClient_ConnectionAttempt(TcpChannel sender, TcpChannelNotifyEventArgs e)
		{
			if (IsHandleCreated) BeginInvoke(new Action(()=>{ OutputNotification("ConnectionAttempt", sender, e); }));
		}
		void tcpClient_NoDataRead(TcpChannel sender, TcpChannelNotifyEventArgs e)
		{
			// Stop runs on the channel's thread: it stops the ping timer, ends the polling thread
			// and closes the client. Only the button and notification are posted to the UI thread.
			Stop();
			if (IsHandleCreated) BeginInvoke(new Action(()=>{
				btnConnect.Text = "Connect";
				tabTest.Invalidate();
				OutputNotification("NoDataRead", sender, e);
			}));
		}
		/// <summary>
		/// 每秒刷新Ping时间的值
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void pingTimer_Tick(object sender, EventArgs e)
		{
			// Runs on the UI thread, and the synchronous Ping can block it for up to PingTimeout.
			long timeused = 0;
			if (!Ping(out timeused)) 
				lblStatus.Text = "Remote device is unreachable";
			else
				lblStatus.Text = $"ping time:{timeused}ms";

			_pingticks ++;
			// The timer keeps running only while Keep ping is checked, the count has not reached
			// 1000 and AutoRecover is off. With Keep ping unchecked, it stops after the first
			// tick.
			if (!(chkContinuousPing.Checked && _pingticks != 1000) || this._ar)
				pingTimer.Stop();//停止定时器.

			if (infomsgshown){
				lblStatus.Text+="　"+_pingticks;
			}
			// With AutoRecover on, Keep ping is unchecked, which also clears infomsgshown through
			// its handler.
			if (_ar)
				chkContinuousPing.Checked = false;//因为可以自动连接了，所以不需要按钮锁.
		}
		/// <summary>
		/// 添加日志消息到日志中（统一数据格式）
		/// </summary>
		/// <param name="notifName"></param>
		/// <param name="tcpChannelSender"></param>
		/// <param name="e"></param>
		public void OutputNotification(string notifName, TcpChannel tcpChannelSender, TcpChannelNotifyEventArgs e)
		{
			// Writes to the console as well, then to the log through AddLog, which skips it while
			// logging is off.
			Console.WriteLine("{0}, {1}, {2}, {3}", tcpChannelSender.Id, notifName, e.Data, e.Ex);
			string str = "Notify:" + tcpChannelSender.RemoteEP+"\t"+notifName+": "+e.Data;
			AddLog(str);
		}
		/// <summary>
		/// 手动启动Ping定时器
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void btnPing_Click(object sender, EventArgs e)
		{
			// Restarts the count so a continuous ping can run up to 1000 ticks again.
			_pingticks=0;
			pingTimer.Start();
		}
		/// <summary>
		/// 清除日志记录
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void btnClearLog_Click(object sender, EventArgs e)
		{
			lstLog.Items.Clear();
		}
		/// <summary>
		/// 切换变量显示
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void chkShowVariables_CheckedChanged(object sender, EventArgs e)
		{
			_showvar = chkShowVariables.Checked;
		}
		//用记事本打开日志文件
		void btnOpenLogFile_Click(object sender, EventArgs e)
		{
			openFileDialog1 = new OpenFileDialog();
			openFileDialog1.InitialDirectory = txtLogPath.Text;
			openFileDialog1.RestoreDirectory = true;
			openFileDialog1.FilterIndex = 1;
			if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
			var fn = openFileDialog1.FileName;
			// Copies the chosen file to the TEMP folder, overwriting any copy of the same name,
			// and opens the copy in Notepad.
			var tempfolder = Environment.GetEnvironmentVariable("TEMP");
			tempfolder += @"\" + Path.GetFileName(fn);
			File.Copy(fn, tempfolder, true);
			Process.Start("notepad.exe", tempfolder);
		}
		/// <summary>
		/// 启动/停止通信（根据Start和Stop方法 决定）
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void btnConnect_Click(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			// The button caption is the state: Connect means idle. It switches to Break only when
			// Start succeeds.
			if (btnConnect.Text == "Connect"){
				if (Start()) btnConnect.Text = "Break";
			}else{
				Stop();
				btnConnect.Text = "Connect";
 			}
			this.Cursor = Cursors.Default;			
		}
		/// <summary>
		/// 切换日志显示状态
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void chkEnableLog_CheckedChanged(object sender, EventArgs e)
		{
			_showlog = chkEnableLog.Checked;
			// File saving, path and line limit are enabled only while logging is on.
			chkSaveLogToFile.Enabled=_showlog;
			txtLogPath.Enabled=_showlog;
			txtMaxLogLines.Enabled=_showlog;			
		}
		/// <summary>
		/// 打开/关闭保存日志到文本文件选项
		/// </summary>
		void chkSaveLogToFile_CheckedChanged(object sender, EventArgs e) =>	_saveLog2File=chkSaveLogToFile.Checked;
		
		void txtIpAddr_TextChanged(object sender, EventArgs e) => _ip=txtIpAddr.Text;

		/// <summary>
		/// Runs on each keystroke, so a partly typed or empty port sets _port to 0 until the text
		/// parses.
		/// </summary>
		void txtPort_TextChanged(object sender, EventArgs e) => int.TryParse(txtPort.Text,out _port);
		
		void txtPort_Leave(object sender, EventArgs e) => int.TryParse(txtPort.Text,out _port);

		void txtLogPath_TextChanged(object sender, EventArgs e) =>	_logpath=txtLogPath.Text;

		void txtMaxLogLines_TextChanged(object sender, EventArgs e)
		{
			int.TryParse(txtMaxLogLines.Text,out _maxloglines);
			// Text that does not parse gives 0, which becomes 1 here.
			if (_maxloglines < 1) _maxloglines = 1;
		}

		/// <summary>
		/// Goes through the property so the grid values are converted; the property's check stops
		/// this handler from recursing.
		/// </summary>
		void chkShowHex_CheckedChanged(object sender, EventArgs e) =>	ShowContentsInHex=chkShowHex.Checked;
		
		void btnGetValue_Click(object sender, EventArgs e) =>	Get(txtValue.Text);

		private void btnSetValue_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(_strSelectedVariableName)) return;
			Set(this._strSelectedVariableName, txtValue.Text);
		}
		private void chkContinuousPing_CheckedChanged(object sender, EventArgs e) =>	infomsgshown=chkContinuousPing.Checked;
		
		private void btnActivate_Click(object sender, EventArgs e)
		{
			OBDAFEN.ActivationControls.ActivationForm activationForm = new OBDAFEN.ActivationControls.ActivationForm();
			activationForm.ShowDialog();
		}
		private void chkAutoRecover_CheckedChanged(object sender, EventArgs e) =>	_ar=chkAutoRecover.Checked;

		void txtCycleTime_TextChanged(object sender, EventArgs e)
		{
			int cycle = 0;
			// Only positive integers are accepted; any other text leaves the previous cycle time.
			if (int.TryParse(txtCycleTime.Text, out cycle) && cycle > 0) _cycletime = cycle;
		}

		void btnEditVariables_Click(object sender, EventArgs e)
		{
			this.Cursor=Cursors.WaitCursor;
			// Holding the lock makes the dialog wait for any read pass already in progress, and
			// Changingvariables stops StartChannel from starting new ones.
			lock (_vars) {
				this.Cursor=Cursors.Arrow;
				Changingvariables = true;
				VariableEditor ve=new VariableEditor(_vars);
			    // Cancel leaves the current variables untouched.
			    if (ve.ShowDialog() == DialogResult.Cancel)
			    {
			    	this.Changingvariables = false;
			    	return;
			    }
			    // Replaces the dictionary with the editor's result; the grid is rebuilt after the
			    // lock is released.
			    _vars=ve.Variables;
			}
			refreshSrcGrid();
			this.Changingvariables = false;
		}
		void vmKeyenceClient_Load(object sender, EventArgs e)
		{
			var tabrect = tabControl1.GetTabRect(0);
			_handleLocation =new Rectangle(this.Width-14,tabrect.Top + (tabrect.Height- 10 )/2,10,10);
			InitControls();
			if (IsConnected) {
				btnConnect.Text = "Break";
				lblStatus.Text = "Connection is operational";
				tabTest.Refresh();
			}
			// Logging is forced on for the licence check so the ErrMsg texts below reach the log,
			// then restored.
			bool showlog= _showlog;
			_showlog=true;
			_intv2reset=-1;
			int cnt = 0;
			switch (vmPubVarFuncs.IsLegalSoftware(ref cnt)) {
				case -1:
					ErrMsg = "控件未激活（可能正在使用已超期的临时授权文件）幺半小时后将自动退出";
					// Starts the countdown: StartChannel adds 20 per pass, so 1800000 needs 90000
					// passes of at least 20 ms of connected polling before the exit.
					_intv2reset=-1800000;
					break;
				case 0:
					_intv2reset=0;
					// Case 0 hides the Activate button.
					btnActivate.Visible=false;
					break;
				case 1:
					_intv2reset=0;
					ErrMsg = $"临时授权，剩余天数：“{cnt}”";
					break;
				case 2:
					_intv2reset=0;
					btnActivate.Text="临时授权（无次数限制）";
					break;
			}
			_showlog= showlog;
		}
		/// <summary>
		/// 初始化表格
		/// </summary>
		void InitSrcGrid()
		{
			if (variableGrid.RowsCount > 0)	return; //已经初始化过了
			variableGrid.BorderStyle = BorderStyle.FixedSingle;
			variableGrid.ColumnsCount = 3;
			// Row 0 is the fixed header; variables start at row 1.
			variableGrid.FixedRows = 1;
			variableGrid.SelectionMode = SourceGrid.GridSelectionMode.Column;
			DevAge.Drawing.RectangleBorder headBorder = new DevAge.Drawing.RectangleBorder(new DevAge.Drawing.BorderLine(Color.DarkGreen), new DevAge.Drawing.BorderLine(Color.DarkGreen));
			DevAge.Drawing.VisualElements.ColumnHeader hback = new DevAge.Drawing.VisualElements.ColumnHeader();
			hback.Border =headBorder;
			hback.BackColor =Color.ForestGreen;
			hback.BackgroundColorStyle = DevAge.Drawing.BackgroundColorStyle.Linear;
									
			variableGrid.Rows.Insert(0);
			var headView = new SourceGrid.Cells.Views.ColumnHeader();
			headView.Font = new Font(variableGrid.Font,FontStyle.Regular);
			headView.Background= hback;
			headView.ForeColor = Color.White;
			var header1=new SourceGrid.Cells.ColumnHeader("Name"){AutomaticSortEnabled = false};
			variableGrid[0,0] = header1;
			variableGrid[0,0].View =headView;
			variableGrid[0,0].View.TextAlignment= DevAge.Drawing.ContentAlignment.MiddleCenter;
			variableGrid.Columns[0].Width=100;
			var header2=new SourceGrid.Cells.ColumnHeader("Type"){AutomaticSortEnabled = false};
			variableGrid[0,1] = header2;
			variableGrid[0,1].View = headView;
			variableGrid[0,1].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;
			variableGrid.Columns[1].Width=100;

			var header3=new SourceGrid.Cells.ColumnHeader("Values"){AutomaticSortEnabled = false};
			variableGrid[0,2] = header3;
			variableGrid[0,2].View = headView;
			variableGrid[0,2].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;
			variableGrid.Columns[2].Width=150;

			variableGrid.Columns[0].AutoSizeMode = SourceGrid.AutoSizeMode.EnableAutoSize;
			variableGrid.MinimumWidth = 60;

			variableGrid.AutoSizeCells();
			variableGrid.AutoStretchColumnsToFitWidth = true;
			variableGrid.Columns.StretchToFit();//会强行Stretch 所有行。
		}
		/// <summary>
		/// 清空表格内容
		/// </summary>
		void clearSrcGrid()
		{
			// The count is taken now, but the removal runs later on the UI thread and always
			// deletes row 1, so everything below the header goes.
			int n = variableGrid.RowsCount;
			if (n == 1) return;
			if (IsHandleCreated) BeginInvoke(new Action(()=>{
			    for (int i = 1; i < n; i++)
			        variableGrid.Rows.Remove(1);
			}));
		}
		/// <summary>
		/// 刷新表格
		/// </summary>
		void refreshSrcGrid()
		{
			clearSrcGrid();
			VariableSelectionController selectionController=new VariableSelectionController(this);
			// Rows follow the dictionary's enumeration order, and ReadVariables fills the value
			// column in the same order from row 1.
			foreach (var j in _vars)
			{
				var row = variableGrid.RowsCount;
				variableGrid.Rows.Insert(row);
				var v = j.Value;
				variableGrid[row,0] = new SourceGrid.Cells.Cell("",typeof(string));
				variableGrid[row,0].Value=v.Name;
				variableGrid[row,0].AddController(selectionController);
				variableGrid[row,0].AddController(cellContextMenu);

				variableGrid[row, 1] = new SourceGrid.Cells.Cell("",typeof(string));
				// The Type column shows device plus address. Strings also show their size, so
				// device D at 100 with size 10 reads D100.10[str].
				switch (v.Type) {
					case Variable.DataType.Bit:
						variableGrid[row, 1].Value = $"{v.Device}{v.StartAddr}";
						break;
					case Variable.DataType.String:
						variableGrid[row, 1].Value =$"{v.Device}{v.StartAddr}.{v.Size.ToString("0")}[str]";
						break;
					default:
						variableGrid[row, 1].Value =v.Device +v.StartAddr.ToString();
						break;
				}
				variableGrid[row,1].AddController(selectionController);
				variableGrid[row,1].AddController(cellContextMenu);

				variableGrid[row,2] = new SourceGrid.Cells.Cell("",typeof(string));
				// The value column is read-only; values change only through Set.
				variableGrid[row,2].Editor.EnableEdit=false;
				variableGrid[row,2].AddController(selectionController);
				variableGrid[row,2].AddController(cellContextMenu);
			}	
			if (IsConnected)
				btnConnect.Text = "Break";
			else
				btnConnect.Text = "Connect";

		}
		/// <summary>
		/// 启动与下位机的通信
		/// </summary>
		/// <returns></returns>
		public bool Start()
		{
			long timeused=0;
			// Outside simulation, an unreachable device fails Start before any socket is created.
			if (!Simulate) if (!Ping(out timeused)) return false;
			// Already connected counts as success without reconnecting.
			if (IsConnected) return true;
			OnReceived = tcpclient_Received;
			// A client left from a failed connect or a dropped link is closed before it is replaced.
			if (_tcpclient != null) _tcpclient.Close();
			_tcpclient = new TcpClient(OnReceived,"TCPCLIENT", _idletime, _connretries, 10, _idletime, 5, 131072, 131072);
			AttachChannelEvents(_tcpclient);
			// In simulation no socket connect is made; IsConnected becomes true because _tcpclient
			// is now non-null.
			if (Simulate || _tcpclient.Connect(IpAddr, PortNum)) {
				// A polling thread left from a dropped link is ended first. A fresh token source is
				// needed because the previous Stop may have cancelled the old one, which would end
				// the new thread at once.
				EndPolling();
				ctsCheckChannel.Dispose();
				ctsCheckChannel = new CancellationTokenSource();
				thCheckChannel = new Thread(StartChannel);
				thCheckChannel.IsBackground = true;
				thCheckChannel.Start();
				if (!this.Disposing && this.IsHandleCreated)
					BeginInvoke(new Action(()=>{
									   btnConnect.Text= "Break";
									   ErrMsg="Connection established";
									   picConnectionLed.Invalidate();
									}
								));
				// Writes queued before this connect are dropped.
				SetVariables.Clear();
				if (onLineStateChanged != null) onLineStateChanged(this, new vmTcpIpNotifyEventArgs());
				return true;
			}
			return false;
		}
		/// <summary>
		/// 关闭通信
		/// </summary>
		public void Stop()
		{
			// Also stops the manual ping timer.
			this.pingTimer.Stop();
			if (thCheckChannel!=null && thCheckChannel.IsAlive)
			{
				ctsCheckChannel.Cancel();//传送停止指令到线程里
				// Wait up to 5 s for the polling loop to finish before aborting it, then for the
				// thread itself to end, so a Dispose right after finds it gone.
				if (!evEndCheckChannel.WaitOne(5000)) thCheckChannel.Abort();
				thCheckChannel.Join();
			}
			
			// In simulation the client is never connected, so it is dropped instead of closed.
			if (!Simulate && _tcpclient != null)_tcpclient.Close();
			if (Simulate) _tcpclient = null;
			// Raised on whichever thread called Stop: the UI thread, the channel thread or the
			// monitoring thread.
			if (onLineStateChanged != null) onLineStateChanged(this, new vmTcpIpNotifyEventArgs());
			
			if (!this.Disposing && this.IsHandleCreated){
				BeginInvoke(new Action(()=>{
                          btnConnect.Text= "Connect";//改变显示文字
						  ErrMsg="Connection broken";
						  tabTest.Refresh();
					}
					));
			}
		}
				
		/// <summary>
		/// Cancels the polling thread, if one runs, and waits for it to end.
		/// </summary>
		void EndPolling()
		{
			// Unlike Stop, this waits with no time limit and does not touch the connection.
			if (thCheckChannel!=null && thCheckChannel.IsAlive)
			{
				ctsCheckChannel.Cancel();
				thCheckChannel.Join();
			}
		}
		/// <summary>
		/// (强制)关闭连接
		/// </summary>
		void StopMonitoring()
		{
			// Each thread is waited for itself: the end event they share may have gone to a Stop
			// running on the monitor thread.
			EndPolling();
			// Ends the monitoring thread; Dispose calls this before releasing components.
			if (MonitoringThread!=null && MonitoringThread.IsAlive)
			{
				ctsMonitoring.Cancel();
				MonitoringThread.Join();
			}
			if (!Simulate && _tcpclient!=null)_tcpclient.Close();
		}
		/// <summary>
		/// 显示连接状态的led。当在线时显示绿色，否则显示红色。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void tabTest_Paint(object sender, PaintEventArgs e)
		{
			// Draws the LED on the tab page surface at the picture box's bounds; Start and Stop
			// invalidate or refresh to redraw it.
			Rectangle r=new Rectangle(picConnectionLed.Location, picConnectionLed.Size);
			var gPath = new System.Drawing.Drawing2D.GraphicsPath();
			gPath.AddEllipse(r);
			var cgb1 = new System.Drawing.Drawing2D.PathGradientBrush(gPath);
			
			// Green shades when connected, red otherwise.
			if (IsConnected) 	{
				cgb1.CenterColor = Color.LightGreen;
				cgb1.SurroundColors = new Color[] { Color.DarkGreen };
			}else{
				cgb1.CenterColor = Color.Red;
				cgb1.SurroundColors = new Color[] { Color.DarkRed };
			}
			cgb1.CenterPoint = new PointF(r.Left + r.Width / 2,
			                              r.Top + r.Height / 2);
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			e.Graphics.FillEllipse(cgb1, r);
			e.Graphics.DrawEllipse(Pens.DarkGray, r);
			gPath.Dispose();
			cgb1.Dispose();
		}
		/// <summary>
		/// 初始化界面
		/// </summary>
		void InitControls()
		{
			try {
				// A folder that cannot be created only writes to the console; OutputLogMsg tries
				// again for each line.
				if (!Directory.Exists(_logpath))
					Directory.CreateDirectory(_logpath);
			} catch (Exception ex) {
				Console.WriteLine(ex.Message + "\r\n" + _logpath);
			}

			// Each assignment raises the control's change handler, which writes the same value
			// back to its field.
			txtIpAddr.Text=_ip;
			txtPort.Text=_port.ToString();
			txtCycleTime.Text= _cycletime.ToString();
			chkSaveLogToFile.Checked=_saveLog2File;
			chkEnableLog.Checked=_showlog;
			
			txtLogPath.Text=_logpath;
			txtMaxLogLines.Text=_maxloglines.ToString();
			chkAutoRecover.Checked= this._ar;
			chkShowVariables.Checked= this._showvar;
			this.refreshSrcGrid();
		}
		/// <summary>
		/// 加载设置
		/// </summary>
		public void LoadSettings()
		{
			// Both names sit in the application's startup folder and derive from the control's
			// Name.
			var fn=System.Windows.Forms.Application.StartupPath +@"\"+ this.Name+"_Config.ini";
			var fn2=System.Windows.Forms.Application.StartupPath +@"\"+ this.Name+"_Config.dat";
			if (!(File.Exists(fn) || File.Exists(fn2))) return;
			
			if (File.Exists(fn) && File.Exists(fn2)){
				var file1=new FileInfo(fn);
				var file2=new FileInfo(fn2);
				// When both files exist, the longer one is loaded; equal lengths pick the .dat
				// file.
				if (file1.Length > file2.Length)
					LoadSettingsFile(fn);
				else
					LoadSettingsFile(fn2);
				
			}else if (File.Exists(fn))
				LoadSettingsFile(fn);
			else if (File.Exists(fn2))
				LoadSettingsFile(fn2);
		}
		public void SaveSettings()
		{
			string fn = System.Windows.Forms.Application.StartupPath +@"\"+ this.Name+"_Config.ini";
			string fn2 = System.Windows.Forms.Application.StartupPath +@"\"+ this.Name+"_Config.dat";

			// Both files get identical content.
			SaveSettingsFile(fn);
			SaveSettingsFile(fn2);
		}

		/// <summary>
		/// 加载设置
		/// </summary>
		/// <param name="setupfilename"></param>
		bool LoadSettingsFile(string setupfilename)
		{
			try {
				IConfigSource configSource = new IniConfigSource(setupfilename);
				IConfig cfg = configSource.Configs["Setup"];
			    
				// A missing key or an unparseable number throws and is caught below. Fields
				// assigned before the failure keep their new values.
				_ip = cfg.Get("PLCIP");
			    _port = cfg.GetInt("PLCPORT");
			    
			    _cycletime=cfg.GetInt("CycleTime");
				_saveLog2File = cfg.GetBoolean("SAVELOG2FILE");
				_logpath = cfg.Get("LOGPATH");
				_showlog = cfg.GetBoolean("SHOWLOG");
				_maxloglines = cfg.GetInt("MAXLOGLINES");

			    this._ar = cfg.GetBoolean("AUTORECOVER");
			    this._intervalping = cfg.GetInt("SOCKETPLLING");
			    this._showvar = cfg.GetBoolean("SHOWVARCONTENTS");
			    
				cfg = configSource.Configs["Variables"];
				// Each key becomes a variable name, and its value string is parsed by the Variable
				// constructor.
				_vars.Clear();
				var s = cfg.GetKeys();
				foreach (string k in s) {
					var s2 = cfg.Get(k);
					_vars.Add(k, new Variable(s2));
				}
			} catch (Exception ex) {
				AddLog(ex.Message);
				return false;
			}
			
			// Controls and grid are refreshed only after a complete load.
			InitControls();
			return true;
		}
		/// <summary>
		/// 保存设置
		/// </summary>
		/// <param name="setupfilename"></param>
		void SaveSettingsFile(string setupfilename)
		{
			//save setting
			IniConfigSource configSource = new IniConfigSource();
			// Key names must match those read in LoadSettingsFile.
			IConfig cfg = configSource.AddConfig("Setup");
			cfg.Set("PLCIP", this._ip);
			cfg.Set("PLCPORT", this._port);
			
			cfg.Set("CycleTime", this._cycletime);
			cfg.Set("SAVELOG2FILE", this._saveLog2File);
			cfg.Set("SHOWLOG", this._showlog);
			cfg.Set("LOGPATH", this._logpath);
			cfg.Set("MAXLOGLINES", this._maxloglines);
			
			cfg.Set("AUTORECOVER", this._ar);
			cfg.Set("SOCKETPLLING", this._intervalping);
			cfg.Set("SHOWVARCONTENTS", this._showvar);
			
			// Each variable's ToString is the text LoadSettingsFile later passes back to the
			// Variable constructor.
			cfg = configSource.AddConfig("Variables");
			foreach (var kvp in _vars) {
				cfg.Set(kvp.Key, kvp.Value.ToString());
			}
			configSource.Save(setupfilename);
		}
			#region comunicate to PLC
			#region variable access
			/// <summary>
			/// 修改变量数值到PLC中去。
			/// </summary>
			/// <returns></returns>
			private bool UpdateVariable()
			{
				// Runs on the polling thread, holding the queue lock while sending, so Set blocks
				// until the drain finishes.
				string retstr = "";

				try {
					lock (SetVariables) {
						// In simulation the queue is left for ReadVariables to consume.
						if (Simulate) return true;
						while (SetVariables.Count()>0) {
							//依次修改数据
							Variable v = SetVariables.Dequeue();//并把它从队列中移除
							Variable r = new Variable(v); //注意此处：它不是指向同一内存块
							int i;
							// Up to 5 attempts when verifying; without verification the loop ends
							// after the first write.
							for (i = 0; i < 5; i++) {
								switch (v.Type) {
									case Variable.DataType.Bit:
										{
											// Only the reply code "00" is treated as success here,
											// both for the write and for the read-back.
											retstr = upperLink.WriteBoolean(v.Device,v.StartAddr, v.rawValue);
											if (!bVerifyWriting) break;
											//读
											if (retstr == "00") retstr = upperLink.ReadBoolean(v.Device,v.StartAddr, v.Size, out r.rawValue);
										} break;
									case Variable.DataType.Int16:
										{
											retstr = upperLink.WriteInt16(v.Device,v.StartAddr, v.rawValue);
											if (!bVerifyWriting) break;
											//读
											if (retstr == "00") retstr = upperLink.ReadInt16(v.Device,v.StartAddr, v.Size, out r.rawValue);
										} break;
									case Variable.DataType.UInt16:
										{
											retstr = upperLink.WriteUInt16(v.Device,v.StartAddr, v.rawValue);
											if (!bVerifyWriting) break;
											//读
											if (retstr == "00") retstr = upperLink.ReadUInt16(v.Device,v.StartAddr, v.Size, out r.rawValue);
										} break;
									case Variable.DataType.Int32:
										{
											retstr = upperLink.WriteInt32(v.Device,v.StartAddr, v.rawValue);
											if (!bVerifyWriting) break;
											//读
											if (retstr == "00") retstr = upperLink.ReadInt32(v.Device,v.StartAddr, v.Size, out r.rawValue);
										}break;
									case Variable.DataType.UInt32:
										{
											retstr = upperLink.WriteUInt32(v.Device,v.StartAddr, v.rawValue);
											if (!bVerifyWriting) break;
											//读
											if (retstr == "00") retstr = upperLink.ReadUInt32(v.Device,v.StartAddr, v.Size, out r.rawValue);
										}break;
									case Variable.DataType.Float:
										{
											retstr =upperLink.WriteFloat(v.Device, v.StartAddr,v.rawValue);
											if (!bVerifyWriting) break;
											if (retstr == "00") retstr = upperLink.ReadFloat(v.Device,v.StartAddr, v.Size, out r.rawValue);
										}break;
									case Variable.DataType.Double:
										{
											retstr = upperLink.WriteDouble(v.Device, v.StartAddr, v.rawValue);
											if (!bVerifyWriting) break;
											if (retstr == "00") retstr = upperLink.ReadDouble(v.Device,v.StartAddr, v.Size, out r.rawValue);
										}break;
									case Variable.DataType.String:
										{
											retstr = upperLink.WriteString(v.Device, v.StartAddr, v.rawValue, v.Size, v.StringType== Variable.StringFormat.ASCII);
											if (!bVerifyWriting) break;
											if (retstr == "00") retstr = upperLink.ReadString(v.Device,v.StartAddr, v.Size, out r.rawValue, v.StringType== Variable.StringFormat.ASCII);
										}break;
								}//end of switch
								if (bVerifyWriting) {
									// A retry happens when the reply is not "00" or the read-back
									// copy differs from the queued value.
									if (retstr == "00" && r.Equals(v))break;
								}else break;//不校验写入时跳出for循环
							}//end of for
							// Failure is logged per variable, and the loop goes on to the next
							// queued one.
							if (i == 5 || retstr != "00") ErrMsg = $"修改特征值点'{v.Name}'不成功, 属性值：{v.Value}";
						}
					}
				} catch (Exception ex) {
					ErrMsg = ex.Message;
					return false;
				}
				// The result reflects the last reply only; with an empty queue no reply is
				// received and false is returned.
				return (retstr == "00");
			}
			/// <summary>
			/// 装载变量到Grid中去
			/// <remarks>采取填充方式</remarks>
			/// </summary>
			/// <returns></returns>
			bool ReadVariables()
			{
				try {
					// Locks the same dictionary that btnEditVariables_Click locks, so an edit and
					// a read pass never overlap.
					lock (this.Variables) {
                       int row=1;
						foreach (var item in Variables) {
							//数值发生变化之前
							Variable v=item.Value;
							// Snapshot of the value before this pass, used to detect change.
							string tmpval=this.Variables[item.Key].Value;
							
							//进行通信获取数值并更新到变量列表中
							string retstr="";
							if (!Simulate){
								switch (v.Type) {
									case Variable.DataType.Bit:
										// The out argument writes straight into the dictionary's
										// Variable, so the cached value updates as soon as the
										// read returns.
										retstr = upperLink.ReadBoolean(v.Device,v.StartAddr,(byte)v.Size, out v.rawValue);
										break;
									case Variable.DataType.Int16:
										retstr = upperLink.ReadInt16(v.Device,v.StartAddr, v.Size, out v.rawValue);
										break;
									case Variable.DataType.UInt16:
										retstr = upperLink.ReadUInt16(v.Device,v.StartAddr, v.Size, out v.rawValue);
										break;
									case Variable.DataType.Int32:
										retstr = upperLink.ReadInt32(v.Device,v.StartAddr, v.Size, out v.rawValue);
										break;
									case Variable.DataType.UInt32:
										retstr = upperLink.ReadUInt32(v.Device,v.StartAddr, v.Size, out v.rawValue);
										break;
									case Variable.DataType.Float:
										retstr = upperLink.ReadFloat(v.Device,v.StartAddr, v.Size, out v.rawValue);
										break;
									case Variable.DataType.Double:
										retstr = upperLink.ReadDouble(v.Device,v.StartAddr, v.Size, out v.rawValue);
										break;
									case Variable.DataType.String:
										retstr = upperLink.ReadString(v.Device,v.StartAddr, v.Size, out v.rawValue, v.StringType== Variable.StringFormat.ASCII);
										break;
								}
							}else{
								// In simulation, a pending write whose name matches the queue head
								// becomes the read value, so queued writes are seen only in
								// variable order.
								lock (SetVariables)
									if (SetVariables.Count > 0 && SetVariables.Peek().Name == v.Name)//需要从SetVariables中获取值(仿真的情况下)
										v = SetVariables.Dequeue();//
							}
							// A changed value is added to VarChanged and copied back into the
							// dictionary entry.
							if (tmpval != v.Value) {
								VarChanged.Add(v);//发生变化的变量，添加到变量列表中
								//添加到字典中
								_vars[item.Key].Value=v.Value;
							}
							// Posted actions run in order on the UI thread; each writes the next
							// row because row is incremented inside them.
							if (this.IsHandleCreated && this.ShowVariableContent)
								this.BeginInvoke(new Action(
									()=>{
								           if (variableGrid.Visible)
											{
												if (ShowContentsInHex)
													variableGrid[row, 2].Value = vmPubVarFuncs.StringToHexString(v.Value, true);
												else
													variableGrid[row, 2].Value = v.Value;
												row++;
											}
											}										
								));
						}//end of for
						if (this.IsHandleCreated && this.ShowVariableContent)
							this.BeginInvoke(new Action(()=>{
                             if (variableGrid.Visible)
											variableGrid.Refresh();
										}));//刷新表格变量				
						// Handlers run synchronously on this thread before the list is cleared.
						lock (VarChanged) {
							if (VarChanged.Count > 0) {
								if (OnDataChanged != null) OnDataChanged(this, new DataChangedEventArgs(VarChanged));
								VarChanged.Clear();
							}
						}
					}
				} catch (Exception ex) {
					ErrMsg = ex.Message;
					return false;
				}
				return true;
			}
			#endregion

			void StartChannel()
			{
				// The first read happens immediately after connecting, before any cycle delay.
				ReadVariables();//首次装载
				// Passes per read: CycleTime 500 gives 25. A text-box cycle under 20 gives 0, and
				// then a read happens on every pass.
				int i=_cycletime/20;
				while (true) {
					if (ctsCheckChannel.Token.IsCancellationRequested) break;
					Thread.Sleep(20);
					// While disconnected or editing, nothing is sent or read and the countdown
					// does not advance.
					if ((!Simulate && !IsConnected) || this.Changingvariables) continue;
					if (Changingvariables) continue;
					//如果没有初始化成功(不是授权文件，而是USB等存在问题)
					if (_intv2reset <0){
						this._intv2reset +=20;
						if (_intv2reset >= 0){
							this._showlog=true;
							ErrMsg=this.Name + " USB加密狗有问题(可能已断开)，程序无法运行。";
							Application.Exit();//退出程序
						}
					}
					// Writes are sent on every 20 ms pass, so a queued value waits at most one
					// pass plus the previous pass's work.
					UpdateVariable();//发送数值，不期待收到回复
					i--;
					if (i > 0) continue;
					// This reloads the countdown for the following reads. With CycleTime 500 it
					// gives 25 passes of at least 20 ms each, as for the first read.
					i =_cycletime/20;
					ReadVariables();//轮询、接收数值，并触发接收事件
				}//end of while
				// This signals Stop that the polling loop has ended. MonitorConnection sets the
				// same event when it exits.
				evEndCheckChannel.Set();
			}

			#region for Monitoring port(Ethhernet port) connection
			/// <summary>
			/// 发送指令并等待回应（特殊方式实现）
			/// </summary>
			/// <param name="s"></param>
			/// <returns></returns>
			internal string SendCommand(string s)
			{
				// Clearing the event first means only a reply after this send can satisfy the
				// wait.
				evRespMsg.Reset();//之前的信号清空
				_tcpclient.Send(s);
				AddLog("send=>" + s);//记录发送的内容.
				// Returns null on timeout; a reply that comes later is stored in respmsg and
				// signals the event for the next command.
				if (!evRespMsg.WaitOne(_waittime)) {
					this.ErrMsg = "超时，无回应。";
					return null;
				}

				string r = "";
				lock (respmsglockobj) {
					r = respmsg;
				}
				return r;
			}
			/// <summary>
			/// 监控PLC连接是否正常，如果不正常自动尝试重连
			/// </summary>
			void MonitorConnection()
			{
				DateTime first = DateTime.Now;
				// Passes between checks: the default 3000 ms gives 60 passes of 50 ms.
				int cnt = this._intervalping / 50;
				while (true) {
					if (ctsMonitoring.Token.IsCancellationRequested) break;
					Thread.Sleep(50);
					cnt--;
					if (cnt >0) continue;
					cnt = _intervalping/50;
					var dt = DateTime.Now-first;
					// Waits until a full interval has passed since the thread started, and does
					// nothing while AutoRecover is off.
					if ((dt.TotalMilliseconds < this._intervalping) || (!this._ar))
						continue;//没到监控时间间隔
					if (Simulate) continue;//仿真的情况下
					long tmpval = 0;

					//如果Ping不成功，停止通信；否则在断开时重新连接。
					if (!Ping(out tmpval)) Stop(); else {
						if (!IsConnected) Start();
					}
				}//end of while 	
				evEndCheckChannel.Set();
				Console.WriteLine("监控退出了.");
			}
			#endregion
			#endregion

		/// <summary>
		/// Keeps the collapse handle aligned with the tab header after a resize.
		/// </summary>
		void UpdateHandleLocation(object sender, EventArgs e){
			var boundsRect = tabControl1.GetTabRect(0);
			_handleLocation = new Rectangle(this.Width - 14, boundsRect.Top + (boundsRect.Height - 10)/ 2, 10, 10);
		}

		void ToggleCollapse(object sender, MouseEventArgs e)
		{
			// Only clicks inside the handle square toggle the collapsed state.
			if (_handleLocation.Contains(e.Location))
				this.Collapse=!this.Collapse;
		}

		void TrackHandleMouse(object sender, MouseEventArgs e){
			_handleMouseDown =e.Location;
			// Repaints just the handle area as the mouse moves.
			Invalidate(_handleLocation, true);
		}

		#region Windows Forms Designer generated code
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ToolStripStatusLabel lblStatus;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabSetup;
		private System.Windows.Forms.GroupBox grpVariables;
		private System.Windows.Forms.Button btnEditVariables;
		private System.Windows.Forms.TextBox txtCycleTime;
		private System.Windows.Forms.Label lblCycleTime;
		private System.Windows.Forms.GroupBox grpConnection;
		private System.Windows.Forms.CheckBox chkAutoRecover;
		private System.Windows.Forms.TextBox txtIpAddr;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.Label lblIpAddr;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.GroupBox grpLog;
		private System.Windows.Forms.CheckBox chkEnableLog;
		private System.Windows.Forms.TextBox txtMaxLogLines;
		private System.Windows.Forms.Label lblMaxLogLines;
		private System.Windows.Forms.TextBox txtLogPath;
		private System.Windows.Forms.Label lblLogPath;
		private System.Windows.Forms.CheckBox chkSaveLogToFile;
		private System.Windows.Forms.TabPage tabTest;
		private System.Windows.Forms.Label lblSelectedCaption;
		private System.Windows.Forms.Button btnSetValue;
		private System.Windows.Forms.TextBox txtValue;
		private System.Windows.Forms.CheckBox chkContinuousPing;
		private System.Windows.Forms.CheckBox chkShowVariables;
		private System.Windows.Forms.Button btnPing;
		private System.Windows.Forms.PictureBox picConnectionLed;
		private System.Windows.Forms.CheckBox chkShowHex;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.TabPage tabLog;
		private System.Windows.Forms.Button btnOpenLogFile;
		private System.Windows.Forms.Button btnClearLog;
		private System.Windows.Forms.ListBox lstLog;
		private System.Windows.Forms.TabPage tabAbout;
		private System.Windows.Forms.Button btnActivate;
		private System.Windows.Forms.PictureBox picLogo;
		private System.Windows.Forms.Label lblCompany;
		private System.Windows.Forms.LinkLabel lnkWebsite;
		private System.Windows.Forms.Label lblContact;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblProduct;
		public SourceGrid.Grid variableGrid;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Timer pingTimer;
		public System.Windows.Forms.Label lblSelectedVariable;
		private System.Windows.Forms.Label lblAboutTitle;

		/// <summary>
		/// Builds the Setup, Test, Log and About pages. It wires the change handlers that copy text
		/// and checkbox edits into fields, and hooks Load, Resize, MouseClick and MouseMove to the
		/// code above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(vmKeyenceClient));
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabSetup = new System.Windows.Forms.TabPage();
			this.grpVariables = new System.Windows.Forms.GroupBox();
			this.btnEditVariables = new System.Windows.Forms.Button();
			this.txtCycleTime = new System.Windows.Forms.TextBox();
			this.lblCycleTime = new System.Windows.Forms.Label();
			this.grpConnection = new System.Windows.Forms.GroupBox();
			this.chkAutoRecover = new System.Windows.Forms.CheckBox();
			this.txtIpAddr = new System.Windows.Forms.TextBox();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.lblIpAddr = new System.Windows.Forms.Label();
			this.lblPort = new System.Windows.Forms.Label();
			this.grpLog = new System.Windows.Forms.GroupBox();
			this.chkEnableLog = new System.Windows.Forms.CheckBox();
			this.txtMaxLogLines = new System.Windows.Forms.TextBox();
			this.lblMaxLogLines = new System.Windows.Forms.Label();
			this.txtLogPath = new System.Windows.Forms.TextBox();
			this.lblLogPath = new System.Windows.Forms.Label();
			this.chkSaveLogToFile = new System.Windows.Forms.CheckBox();
			this.tabTest = new System.Windows.Forms.TabPage();
			this.variableGrid = new SourceGrid.Grid();
			this.lblSelectedVariable = new System.Windows.Forms.Label();
			this.lblSelectedCaption = new System.Windows.Forms.Label();
			this.btnSetValue = new System.Windows.Forms.Button();
			this.txtValue = new System.Windows.Forms.TextBox();
			this.chkContinuousPing = new System.Windows.Forms.CheckBox();
			this.chkShowVariables = new System.Windows.Forms.CheckBox();
			this.btnPing = new System.Windows.Forms.Button();
			this.picConnectionLed = new System.Windows.Forms.PictureBox();
			this.chkShowHex = new System.Windows.Forms.CheckBox();
			this.btnConnect = new System.Windows.Forms.Button();
			this.tabLog = new System.Windows.Forms.TabPage();
			this.btnOpenLogFile = new System.Windows.Forms.Button();
			this.btnClearLog = new System.Windows.Forms.Button();
			this.lstLog = new System.Windows.Forms.ListBox();
			this.tabAbout = new System.Windows.Forms.TabPage();
			this.lblAboutTitle = new System.Windows.Forms.Label();
			this.btnActivate = new System.Windows.Forms.Button();
			this.picLogo = new System.Windows.Forms.PictureBox();
			this.lblCompany = new System.Windows.Forms.Label();
			this.lnkWebsite = new System.Windows.Forms.LinkLabel();
			this.lblContact = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblProduct = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.pingTimer = new System.Windows.Forms.Timer(this.components);
			this.statusStrip1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabSetup.SuspendLayout();
			this.grpVariables.SuspendLayout();
			this.grpConnection.SuspendLayout();
			this.grpLog.SuspendLayout();
			this.tabTest.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picConnectionLed)).BeginInit();
			this.tabLog.SuspendLayout();
			this.tabAbout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripStatusLabel1,
			this.lblStatus});
			this.statusStrip1.Location = new System.Drawing.Point(0, 381);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(264, 22);
			this.statusStrip1.TabIndex = 3;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
			// 
			// lblStatus
			// 
			this.lblStatus.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.lblStatus.ForeColor = System.Drawing.Color.Red;
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(32, 17);
			this.lblStatus.Text = "Idle";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabSetup);
			this.tabControl1.Controls.Add(this.tabTest);
			this.tabControl1.Controls.Add(this.tabLog);
			this.tabControl1.Controls.Add(this.tabAbout);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(264, 381);
			this.tabControl1.TabIndex = 4;
			// 
			// tabSetup
			// 
			this.tabSetup.Controls.Add(this.grpVariables);
			this.tabSetup.Controls.Add(this.grpConnection);
			this.tabSetup.Controls.Add(this.grpLog);
			this.tabSetup.Location = new System.Drawing.Point(4, 22);
			this.tabSetup.Name = "tabSetup";
			this.tabSetup.Padding = new System.Windows.Forms.Padding(3);
			this.tabSetup.Size = new System.Drawing.Size(256, 355);
			this.tabSetup.TabIndex = 0;
			this.tabSetup.Text = "Setup";
			this.tabSetup.UseVisualStyleBackColor = true;
			// 
			// grpVariables
			// 
			this.grpVariables.Controls.Add(this.btnEditVariables);
			this.grpVariables.Controls.Add(this.txtCycleTime);
			this.grpVariables.Controls.Add(this.lblCycleTime);
			this.grpVariables.Location = new System.Drawing.Point(6, 136);
			this.grpVariables.Name = "grpVariables";
			this.grpVariables.Size = new System.Drawing.Size(242, 92);
			this.grpVariables.TabIndex = 15;
			this.grpVariables.TabStop = false;
			this.grpVariables.Text = "Variables";
			// 
			// btnEditVariables
			// 
			this.btnEditVariables.Location = new System.Drawing.Point(31, 51);
			this.btnEditVariables.Name = "btnEditVariables";
			this.btnEditVariables.Size = new System.Drawing.Size(170, 23);
			this.btnEditVariables.TabIndex = 12;
			this.btnEditVariables.Text = "Edit variables...";
			this.btnEditVariables.UseVisualStyleBackColor = true;
			this.btnEditVariables.Click += new System.EventHandler(this.btnEditVariables_Click);
			// 
			// txtCycleTime
			// 
			this.txtCycleTime.Location = new System.Drawing.Point(130, 24);
			this.txtCycleTime.Name = "txtCycleTime";
			this.txtCycleTime.Size = new System.Drawing.Size(71, 21);
			this.txtCycleTime.TabIndex = 8;
			this.txtCycleTime.Text = "500";
			this.txtCycleTime.TextChanged += new System.EventHandler(this.txtCycleTime_TextChanged);
			// 
			// lblCycleTime
			// 
			this.lblCycleTime.AutoSize = true;
			this.lblCycleTime.Location = new System.Drawing.Point(33, 28);
			this.lblCycleTime.Name = "lblCycleTime";
			this.lblCycleTime.Size = new System.Drawing.Size(89, 12);
			this.lblCycleTime.TabIndex = 9;
			this.lblCycleTime.Text = "Cycle time(ms):";
			// 
			// grpConnection
			// 
			this.grpConnection.Controls.Add(this.chkAutoRecover);
			this.grpConnection.Controls.Add(this.txtIpAddr);
			this.grpConnection.Controls.Add(this.txtPort);
			this.grpConnection.Controls.Add(this.lblIpAddr);
			this.grpConnection.Controls.Add(this.lblPort);
			this.grpConnection.Location = new System.Drawing.Point(6, 12);
			this.grpConnection.Name = "grpConnection";
			this.grpConnection.Size = new System.Drawing.Size(242, 117);
			this.grpConnection.TabIndex = 13;
			this.grpConnection.TabStop = false;
			this.grpConnection.Text = "Connect";
			// 
			// chkAutoRecover
			// 
			this.chkAutoRecover.AutoSize = true;
			this.chkAutoRecover.Location = new System.Drawing.Point(82, 86);
			this.chkAutoRecover.Name = "chkAutoRecover";
			this.chkAutoRecover.Size = new System.Drawing.Size(96, 16);
			this.chkAutoRecover.TabIndex = 12;
			this.chkAutoRecover.Text = "Auto recover";
			this.chkAutoRecover.UseVisualStyleBackColor = true;
			this.chkAutoRecover.CheckedChanged += new System.EventHandler(this.chkAutoRecover_CheckedChanged);
			// 
			// txtIpAddr
			// 
			this.txtIpAddr.Location = new System.Drawing.Point(105, 22);
			this.txtIpAddr.Name = "txtIpAddr";
			this.txtIpAddr.Size = new System.Drawing.Size(99, 21);
			this.txtIpAddr.TabIndex = 2;
			this.txtIpAddr.Text = "192.168.0.10";
			this.txtIpAddr.TextChanged += new System.EventHandler(this.txtIpAddr_TextChanged);
			// 
			// txtPort
			// 
			this.txtPort.Location = new System.Drawing.Point(105, 52);
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new System.Drawing.Size(99, 21);
			this.txtPort.TabIndex = 3;
			this.txtPort.Text = "8501";
			this.txtPort.TextChanged += new System.EventHandler(this.txtPort_TextChanged);
			this.txtPort.Leave += new System.EventHandler(this.txtPort_Leave);
			// 
			// lblIpAddr
			// 
			this.lblIpAddr.AutoSize = true;
			this.lblIpAddr.Location = new System.Drawing.Point(54, 27);
			this.lblIpAddr.Name = "lblIpAddr";
			this.lblIpAddr.Size = new System.Drawing.Size(41, 12);
			this.lblIpAddr.TabIndex = 4;
			this.lblIpAddr.Text = "IP:";
			// 
			// lblPort
			// 
			this.lblPort.AutoSize = true;
			this.lblPort.Location = new System.Drawing.Point(54, 57);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(41, 12);
			this.lblPort.TabIndex = 5;
			this.lblPort.Text = "Port:";
			// 
			// grpLog
			// 
			this.grpLog.Controls.Add(this.chkEnableLog);
			this.grpLog.Controls.Add(this.txtMaxLogLines);
			this.grpLog.Controls.Add(this.lblMaxLogLines);
			this.grpLog.Controls.Add(this.txtLogPath);
			this.grpLog.Controls.Add(this.lblLogPath);
			this.grpLog.Controls.Add(this.chkSaveLogToFile);
			this.grpLog.Location = new System.Drawing.Point(6, 231);
			this.grpLog.Name = "grpLog";
			this.grpLog.Size = new System.Drawing.Size(242, 117);
			this.grpLog.TabIndex = 12;
			this.grpLog.TabStop = false;
			this.grpLog.Text = "Log";
			// 
			// chkEnableLog
			// 
			this.chkEnableLog.AutoSize = true;
			this.chkEnableLog.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkEnableLog.Location = new System.Drawing.Point(23, 20);
			this.chkEnableLog.Name = "chkEnableLog";
			this.chkEnableLog.Size = new System.Drawing.Size(72, 16);
			this.chkEnableLog.TabIndex = 18;
			this.chkEnableLog.Text = "Enable log";
			this.chkEnableLog.UseVisualStyleBackColor = true;
			this.chkEnableLog.CheckedChanged += new System.EventHandler(this.chkEnableLog_CheckedChanged);
			// 
			// txtMaxLogLines
			// 
			this.txtMaxLogLines.Location = new System.Drawing.Point(93, 75);
			this.txtMaxLogLines.Name = "txtMaxLogLines";
			this.txtMaxLogLines.Size = new System.Drawing.Size(48, 21);
			this.txtMaxLogLines.TabIndex = 15;
			this.txtMaxLogLines.Text = "30";
			this.txtMaxLogLines.TextChanged += new System.EventHandler(this.txtMaxLogLines_TextChanged);
			// 
			// lblMaxLogLines
			// 
			this.lblMaxLogLines.AutoSize = true;
			this.lblMaxLogLines.Location = new System.Drawing.Point(9, 79);
			this.lblMaxLogLines.Name = "lblMaxLogLines";
			this.lblMaxLogLines.Size = new System.Drawing.Size(77, 12);
			this.lblMaxLogLines.TabIndex = 14;
			this.lblMaxLogLines.Text = "Max lines:";
			// 
			// txtLogPath
			// 
			this.txtLogPath.Location = new System.Drawing.Point(93, 46);
			this.txtLogPath.Name = "txtLogPath";
			this.txtLogPath.Size = new System.Drawing.Size(111, 21);
			this.txtLogPath.TabIndex = 13;
			this.txtLogPath.Text = "";
			this.txtLogPath.TextChanged += new System.EventHandler(this.txtLogPath_TextChanged);
			// 
			// lblLogPath
			// 
			this.lblLogPath.AutoSize = true;
			this.lblLogPath.Location = new System.Drawing.Point(33, 49);
			this.lblLogPath.Name = "lblLogPath";
			this.lblLogPath.Size = new System.Drawing.Size(53, 12);
			this.lblLogPath.TabIndex = 5;
			this.lblLogPath.Text = "Log path:";
			// 
			// chkSaveLogToFile
			// 
			this.chkSaveLogToFile.AutoSize = true;
			this.chkSaveLogToFile.Location = new System.Drawing.Point(120, 20);
			this.chkSaveLogToFile.Name = "chkSaveLogToFile";
			this.chkSaveLogToFile.Size = new System.Drawing.Size(84, 16);
			this.chkSaveLogToFile.TabIndex = 2;
			this.chkSaveLogToFile.Text = "Save to file";
			this.chkSaveLogToFile.UseVisualStyleBackColor = true;
			this.chkSaveLogToFile.CheckedChanged += new System.EventHandler(this.chkSaveLogToFile_CheckedChanged);
			// 
			// tabTest
			// 
			this.tabTest.Controls.Add(this.variableGrid);
			this.tabTest.Controls.Add(this.lblSelectedVariable);
			this.tabTest.Controls.Add(this.lblSelectedCaption);
			this.tabTest.Controls.Add(this.btnSetValue);
			this.tabTest.Controls.Add(this.txtValue);
			this.tabTest.Controls.Add(this.chkContinuousPing);
			this.tabTest.Controls.Add(this.chkShowVariables);
			this.tabTest.Controls.Add(this.btnPing);
			this.tabTest.Controls.Add(this.picConnectionLed);
			this.tabTest.Controls.Add(this.chkShowHex);
			this.tabTest.Controls.Add(this.btnConnect);
			this.tabTest.Location = new System.Drawing.Point(4, 22);
			this.tabTest.Name = "tabTest";
			this.tabTest.Padding = new System.Windows.Forms.Padding(3);
			this.tabTest.Size = new System.Drawing.Size(258, 357);
			this.tabTest.TabIndex = 1;
			this.tabTest.Text = "Test";
			this.tabTest.UseVisualStyleBackColor = true;
			this.tabTest.Paint += new System.Windows.Forms.PaintEventHandler(this.tabTest_Paint);
			// 
			// variableGrid
			// 
			this.variableGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.variableGrid.EnableSort = true;
			this.variableGrid.Location = new System.Drawing.Point(6, 74);
			this.variableGrid.Name = "variableGrid";
			this.variableGrid.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
			this.variableGrid.SelectionMode = SourceGrid.GridSelectionMode.Row;
			this.variableGrid.Size = new System.Drawing.Size(246, 220);
			this.variableGrid.TabIndex = 38;
			this.variableGrid.TabStop = true;
			this.variableGrid.ToolTipText = "";
			// 
			// lblSelectedVariable
			// 
			this.lblSelectedVariable.Location = new System.Drawing.Point(74, 305);
			this.lblSelectedVariable.Name = "lblSelectedVariable";
			this.lblSelectedVariable.Size = new System.Drawing.Size(169, 22);
			this.lblSelectedVariable.TabIndex = 37;
			this.lblSelectedVariable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblSelectedCaption
			// 
			this.lblSelectedCaption.AutoSize = true;
			this.lblSelectedCaption.Location = new System.Drawing.Point(7, 310);
			this.lblSelectedCaption.Name = "lblSelectedCaption";
			this.lblSelectedCaption.Size = new System.Drawing.Size(65, 12);
			this.lblSelectedCaption.TabIndex = 36;
			this.lblSelectedCaption.Text = "Selected:";
			// 
			// btnSetValue
			// 
			this.btnSetValue.Location = new System.Drawing.Point(199, 331);
			this.btnSetValue.Name = "btnSetValue";
			this.btnSetValue.Size = new System.Drawing.Size(49, 23);
			this.btnSetValue.TabIndex = 35;
			this.btnSetValue.Text = "Set";
			this.btnSetValue.UseVisualStyleBackColor = true;
			this.btnSetValue.Click += new System.EventHandler(this.btnSetValue_Click);
			// 
			// txtValue
			// 
			this.txtValue.Location = new System.Drawing.Point(17, 332);
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size(173, 21);
			this.txtValue.TabIndex = 34;
			// 
			// chkContinuousPing
			// 
			this.chkContinuousPing.AutoSize = true;
			this.chkContinuousPing.Location = new System.Drawing.Point(151, 49);
			this.chkContinuousPing.Name = "chkContinuousPing";
			this.chkContinuousPing.Size = new System.Drawing.Size(72, 16);
			this.chkContinuousPing.TabIndex = 28;
			this.chkContinuousPing.Text = "Keep ping";
			this.chkContinuousPing.UseVisualStyleBackColor = true;
			this.chkContinuousPing.CheckedChanged += new System.EventHandler(this.chkContinuousPing_CheckedChanged);
			// 
			// chkShowVariables
			// 
			this.chkShowVariables.AutoSize = true;
			this.chkShowVariables.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkShowVariables.Location = new System.Drawing.Point(151, 13);
			this.chkShowVariables.Name = "chkShowVariables";
			this.chkShowVariables.Size = new System.Drawing.Size(96, 16);
			this.chkShowVariables.TabIndex = 27;
			this.chkShowVariables.Text = "Show values";
			this.chkShowVariables.UseVisualStyleBackColor = true;
			this.chkShowVariables.CheckedChanged += new System.EventHandler(this.chkShowVariables_CheckedChanged);
			// 
			// btnPing
			// 
			this.btnPing.Location = new System.Drawing.Point(9, 39);
			this.btnPing.Name = "btnPing";
			this.btnPing.Size = new System.Drawing.Size(75, 23);
			this.btnPing.TabIndex = 14;
			this.btnPing.Text = "Ping";
			this.btnPing.UseVisualStyleBackColor = true;
			this.btnPing.Click += new System.EventHandler(this.btnPing_Click);
			// 
			// picConnectionLed
			// 
			this.picConnectionLed.BackColor = System.Drawing.Color.Transparent;
			this.picConnectionLed.Location = new System.Drawing.Point(95, 12);
			this.picConnectionLed.Name = "picConnectionLed";
			this.picConnectionLed.Size = new System.Drawing.Size(20, 20);
			this.picConnectionLed.TabIndex = 12;
			this.picConnectionLed.TabStop = false;
			// 
			// chkShowHex
			// 
			this.chkShowHex.AutoSize = true;
			this.chkShowHex.Location = new System.Drawing.Point(151, 31);
			this.chkShowHex.Name = "chkShowHex";
			this.chkShowHex.Size = new System.Drawing.Size(84, 16);
			this.chkShowHex.TabIndex = 6;
			this.chkShowHex.Text = "Hex display";
			this.chkShowHex.UseVisualStyleBackColor = true;
			this.chkShowHex.CheckedChanged += new System.EventHandler(this.chkShowHex_CheckedChanged);
			// 
			// btnConnect
			// 
			this.btnConnect.Location = new System.Drawing.Point(9, 10);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(75, 23);
			this.btnConnect.TabIndex = 3;
			this.btnConnect.Text = "Connect";
			this.btnConnect.UseVisualStyleBackColor = true;
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// tabLog
			// 
			this.tabLog.Controls.Add(this.btnOpenLogFile);
			this.tabLog.Controls.Add(this.btnClearLog);
			this.tabLog.Controls.Add(this.lstLog);
			this.tabLog.Location = new System.Drawing.Point(4, 22);
			this.tabLog.Name = "tabLog";
			this.tabLog.Size = new System.Drawing.Size(258, 357);
			this.tabLog.TabIndex = 2;
			this.tabLog.Text = "Log";
			this.tabLog.UseVisualStyleBackColor = true;
			// 
			// btnOpenLogFile
			// 
			this.btnOpenLogFile.Location = new System.Drawing.Point(3, 334);
			this.btnOpenLogFile.Name = "btnOpenLogFile";
			this.btnOpenLogFile.Size = new System.Drawing.Size(92, 23);
			this.btnOpenLogFile.TabIndex = 3;
			this.btnOpenLogFile.Text = "Open log file";
			this.btnOpenLogFile.UseVisualStyleBackColor = true;
			this.btnOpenLogFile.Click += new System.EventHandler(this.btnOpenLogFile_Click);
			// 
			// btnClearLog
			// 
			this.btnClearLog.Location = new System.Drawing.Point(173, 332);
			this.btnClearLog.Name = "btnClearLog";
			this.btnClearLog.Size = new System.Drawing.Size(75, 23);
			this.btnClearLog.TabIndex = 2;
			this.btnClearLog.Text = "Clear";
			this.btnClearLog.UseVisualStyleBackColor = true;
			this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
			// 
			// lstLog
			// 
			this.lstLog.FormattingEnabled = true;
			this.lstLog.HorizontalScrollbar = true;
			this.lstLog.ItemHeight = 12;
			this.lstLog.Location = new System.Drawing.Point(0, 2);
			this.lstLog.Name = "lstLog";
			this.lstLog.Size = new System.Drawing.Size(255, 328);
			this.lstLog.TabIndex = 1;
			// 
			// tabAbout
			// 
			this.tabAbout.Controls.Add(this.lblAboutTitle);
			this.tabAbout.Controls.Add(this.btnActivate);
			this.tabAbout.Controls.Add(this.picLogo);
			this.tabAbout.Controls.Add(this.lblCompany);
			this.tabAbout.Controls.Add(this.lnkWebsite);
			this.tabAbout.Controls.Add(this.lblContact);
			this.tabAbout.Controls.Add(this.lblVersion);
			this.tabAbout.Controls.Add(this.lblProduct);
			this.tabAbout.Location = new System.Drawing.Point(4, 22);
			this.tabAbout.Name = "tabAbout";
			this.tabAbout.Padding = new System.Windows.Forms.Padding(3);
			this.tabAbout.Size = new System.Drawing.Size(258, 357);
			this.tabAbout.TabIndex = 3;
			this.tabAbout.Text = "About";
			this.tabAbout.UseVisualStyleBackColor = true;
			// 
			// lblAboutTitle
			// 
			this.lblAboutTitle.AutoSize = true;
			this.lblAboutTitle.Font = new System.Drawing.Font("Microsoft YaHei", 16F);
			this.lblAboutTitle.Location = new System.Drawing.Point(38, 70);
			this.lblAboutTitle.Name = "lblAboutTitle";
			this.lblAboutTitle.Size = new System.Drawing.Size(186, 22);
			this.lblAboutTitle.TabIndex = 15;
			this.lblAboutTitle.Text = "PLC Communication";
			// 
			// btnActivate
			// 
			this.btnActivate.Location = new System.Drawing.Point(140, 293);
			this.btnActivate.Name = "btnActivate";
			this.btnActivate.Size = new System.Drawing.Size(75, 23);
			this.btnActivate.TabIndex = 12;
			this.btnActivate.Text = "Activate";
			this.btnActivate.UseVisualStyleBackColor = true;
			this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
			// 
			// picLogo
			// 
			this.picLogo.Image = ((System.Drawing.Image)(resources.GetObject("picLogo.Image")));
			this.picLogo.Location = new System.Drawing.Point(13, 135);
			this.picLogo.Name = "picLogo";
			this.picLogo.Size = new System.Drawing.Size(63, 44);
			this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picLogo.TabIndex = 10;
			this.picLogo.TabStop = false;
			// 
			// lblCompany
			// 
			this.lblCompany.AutoSize = true;
			this.lblCompany.Font = new System.Drawing.Font("Microsoft YaHei", 16F);
			this.lblCompany.Location = new System.Drawing.Point(12, 42);
			this.lblCompany.Name = "lblCompany";
			this.lblCompany.Size = new System.Drawing.Size(241, 22);
			this.lblCompany.TabIndex = 8;
			this.lblCompany.Text = "Example Automation Co.";
			// 
			// lnkWebsite
			// 
			this.lnkWebsite.AutoSize = true;
			this.lnkWebsite.Location = new System.Drawing.Point(63, 249);
			this.lnkWebsite.Name = "lnkWebsite";
			this.lnkWebsite.Size = new System.Drawing.Size(125, 12);
			this.lnkWebsite.TabIndex = 7;
			this.lnkWebsite.TabStop = true;
			this.lnkWebsite.Text = "www.vendor.example";
			// 
			// lblContact
			// 
			this.lblContact.AutoSize = true;
			this.lblContact.Location = new System.Drawing.Point(55, 221);
			this.lblContact.Name = "lblContact";
			this.lblContact.Size = new System.Drawing.Size(149, 12);
			this.lblContact.TabIndex = 6;
			this.lblContact.Text = "support@vendor.example";
			// 
			// lblVersion
			// 
			this.lblVersion.AutoSize = true;
			this.lblVersion.Location = new System.Drawing.Point(105, 166);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(83, 12);
			this.lblVersion.TabIndex = 5;
			this.lblVersion.Text = "v1.0.0.0";
			// 
			// lblProduct
			// 
			this.lblProduct.AutoSize = true;
			this.lblProduct.Font = new System.Drawing.Font("Microsoft YaHei", 16F);
			this.lblProduct.Location = new System.Drawing.Point(82, 135);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new System.Drawing.Size(142, 22);
			this.lblProduct.TabIndex = 4;
			this.lblProduct.Text = "Keyence PLC";
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "Log files (*.txt)|*.txt|All files (*.*)|*.*";
			// 
			// pingTimer
			// 
			this.pingTimer.Interval = 1000;
			this.pingTimer.Tick += new System.EventHandler(this.pingTimer_Tick);
			// 
			// vmKeyenceClient
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.statusStrip1);
			this.Name = "vmKeyenceClient";
			this.Size = new System.Drawing.Size(264, 403);
			this.Load += new System.EventHandler(this.vmKeyenceClient_Load);
			this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ToggleCollapse);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TrackHandleMouse);
			this.Resize += new System.EventHandler(this.UpdateHandleLocation);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabSetup.ResumeLayout(false);
			this.grpVariables.ResumeLayout(false);
			this.grpVariables.PerformLayout();
			this.grpConnection.ResumeLayout(false);
			this.grpConnection.PerformLayout();
			this.grpLog.ResumeLayout(false);
			this.grpLog.PerformLayout();
			this.tabTest.ResumeLayout(false);
			this.tabTest.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picConnectionLed)).EndInit();
			this.tabLog.ResumeLayout(false);
			this.tabAbout.ResumeLayout(false);
			this.tabAbout.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
    }
}
