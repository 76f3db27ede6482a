/*
 * Keeps the application-wide set of registered devices and device groups, and links them to the
 * live node list found on the network. The Instance getter creates the manager on first use and
 * loads the saved file. The constructor starts the node list's background service, whose
 * online-status events, along with packets passed to UpdateMasterNodeList, refresh matching Device
 * objects by MAC address. Save and Load write and read devices and groups as XML. AddDeviceGroup,
 * SortUp, SortDown and RemoveDeviceGroup treat SortIndex as a 0-based position.
 */
using MvdsRpc;
using Garlatix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace lordaTra.Data
{
	/// <summary>
	/// DeviceManages
	/// </summary>
	public class DeviceManager
	{
		/// <summary>
		/// 保存先のファイル名
		/// </summary>
		public const string DatFileName = "Server.dat";

		public const int MaxDeviceNum = 3000;
		public const int MaxGroupNum = 100;

		private static DeviceManager _instance = null;
		/// <summary>
		/// Lists the model strings accepted by GetAllNodes and IsTargetNode; nodes of other models
		/// are left out there.
		/// </summary>
		private readonly string[] DeviceFilter = new string[] { "MV-500T", "MV-500R" };

		private NodeInfoCollection MasterNodeList { get; set; }
		public EventHandler<object> MasterNodeListAddedNewNode;
		public EventHandler<object> MasterNodeListDeviceUpdated;

		private DeviceCollection _devices = new DeviceCollection();
		private DeviceGroupCollection _groups = new DeviceGroupCollection();

		/// <summary>
		/// Guards the device collection in Save, Load, GetDevice, AddDevice and RemoveDevice; group
		/// operations run without it.
		/// </summary>
		private object _lockObj = new object();

		/// <summary>
		///	Singleton constructor
		/// </summary>
		public DeviceManager()
		{
			_devices = new DeviceCollection();
			_groups = new DeviceGroupCollection();
			MasterNodeList = new NodeInfoCollection();
			// Discovery starts as soon as the manager exists, and Dispose stops it. The events
			// subscribed below report online-state changes and newly found nodes.
			MasterNodeList.StartBackgroundService(2000);
			MasterNodeList.NodeOnlineStatusChangedEvent += MasterNodeList_NodeOnlineStatusChangedEvent;
			MasterNodeList.NodeInfoAddedEvent += MasterNodeList_NodeInfoAddedEvent;
		}

		public void Dispose()
		{
			MasterNodeList?.ShutdownBackgroundService();
		}

		public static DeviceManager Instance
		{
			get
			{
				// First access builds the manager and loads the default save file. If that file is
				// missing or unreadable, the load is ignored and the lists stay empty.
				if (null == _instance)
				{
					_instance = new DeviceManager();
					_instance.Load(null);
				}
				return _instance;
			}
		}

		private KeyedCollection<long, Data.Device> Devices { get { return _devices.Collection; } }
		private KeyedCollection<long, Data.DeviceGroup> Groups { get { return _groups.Collection; } }

		/// <summary>
		/// 指定したMACアドレスを持つExtenderを取得します
		/// </summary>
		/// <param name="macAddress">MACアドレス</param>
		/// <returns>Extender情報</returns>
		public NodeInfo GetNodeInfo(string macAddress)
		{
			var list = this.MasterNodeList;
			if (null == list)
				return null;

			// Compares MAC text case-sensitively with the node's formatted address, so the caller
			// must pass the same format that NodeInfo's ToString produces.
			return list.FirstOrDefault(node => (0 == string.Compare(node.MacAddr.ToString(), macAddress)));
		}

		/// <summary>
		/// 有効な対象Deviceの一覧を取得します
		/// </summary>
		/// <returns></returns>
		public List<MvdsRpc.NodeInfo> GetAllNodes()
		{
			return this.MasterNodeList.Where(info => DeviceFilter.Contains(info.Model)).ToList();
		}

		/// <summary>
		/// ネットワーク上にあるDevice一覧をクリアします
		/// </summary>
		public void ClearNodeList()
		{
			this.MasterNodeList.Clear();
		}

		/// <summary>
		/// 当該Nodeが対象デバイスであるかどうかをチェックします（Resources.MV_500T または Resources.MV_500R であるかどうか）
		/// </summary>
		/// <param name="node"></param>
		/// <returns>true（対象） / false（対象外）</returns>
		public bool IsTargetNode(NodeInfo node)
		{
			return DeviceFilter.Contains(node.Model);
		}

		/// <summary>
		///	データファイルパスを返却します
		/// </summary>
		/// <returns></returns>
		public string GetSavePath()
		{
			// For example: %APPDATA%\garlatix\garlatix Media Transporter E model\Server.dat.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "garlatix", "garlatix Media Transporter E model", DeviceManager.DatFileName);
		}

		/// <summary>
		/// A null or empty path means the default file under the application-data folder. Returns
		/// false if that folder cannot be created or any write step throws.
		/// </summary>
		public bool Save(string filePath)
		{
			string path = filePath;
			if (string.IsNullOrEmpty(path))
				path = GetSavePath();
			if (!Directory.Exists(Path.GetDirectoryName(path)))
			{
				if (false == Utilities.CreateDirectorySafely(Path.GetDirectoryName(path)))
					return false;
			}

			var xmlData = new DevicesXml();
			lock (_lockObj)
			{
				// NextDeviceId is written only when devices exist; otherwise it keeps the
				// DevicesXml default.
				if (0 < _devices.Count)
				{
					// Device情報をXmlに保存
					xmlData.NextDeviceId = _devices.NextId;
					xmlData.DeviceList.AddRange(Devices.Select(device => new DeviceTag()
					{
						Id = device.Id,
						Name = device.Name,
						MACAddress = device.MACAddress,
						Model = device.Model,
						Password = device.Password
					}));
				}
			}

			if (0 < _groups.Count)
			{
				// グループ情報をXmlに保存
				xmlData.NextGroupId = _groups.NextId;
				xmlData.GroupList.AddRange(Groups.Select( group => new DeviceGroupTag()
					{
						Id = group.Id,
						Name = group.Name,
						SortIndex = group.SortIndex,
						DeviceList = group.DeviceList
					}));
			}

			// The XML bytes go through the helper's Encrypt before writing, and Load reverses this
			// with Decrypt. FileMode.Create overwrites any earlier file.
			try
			{
				byte[] xmlArray;
				if (false == XmlHelper.Serialize<DevicesXml>(xmlData, out xmlArray))
					return false;

				byte[] writeData = ByteArrayObfuscationHelper.Encrypt(xmlArray);

				using (FileStream fs = new FileStream(path, FileMode.Create))
				{
					fs.Write(writeData, 0, writeData.Length);
				}

				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return false;
			}
		}

		/// <summary>
		/// An explicit path must end in .dat, compared case-insensitively; without a path, the
		/// default file must exist. Any read or parse exception returns false, and members are
		/// replaced only after deserialisation gives a non-null result.
		/// </summary>
		public bool Load(string filePath)
		{
			string path = filePath;
			if (string.IsNullOrEmpty(path))
			{
				//パスが指定されていない場合はファイルを検索し、存在しない場合は失敗とします
				path = GetSavePath();
				if (false == File.Exists(path))
					return false;
			}
			//Pathが指定されている場合は拡張子の確認を行います
			else if (0 != string.Compare(Path.GetExtension(path), ".dat", true))
			{
				return false;
			}

			DevicesXml xmlData = null;
			try
			{
				using (FileStream fs = new FileStream(path, FileMode.Open))
				{
					byte[] data = new byte[fs.Length];
					int offset = 0;
					// Read can return fewer bytes than requested, so the loop runs until the
					// buffer is full or the stream ends.
					while (offset < data.Length)
					{
						int readSize = fs.Read(data, offset, data.Length - offset);
						if (readSize == 0)
							break;
						offset += readSize;
					}

					//XMLへの変換を行います
					xmlData = XmlHelper.Deserialize<DevicesXml>(ByteArrayObfuscationHelper.Decrypt(data));

					if (xmlData == null)
						return false;

					lock (_lockObj)
					{
						_instance.LoadMembers(xmlData);
					}
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void LoadMembers(DevicesXml xmlData)
		{
			_devices.Clear();
			if (null != xmlData && 0 < xmlData.DeviceList?.Count)
			{
				// Deviceを読み込み
				_devices.NextId = Math.Max(xmlData.NextDeviceId, xmlData.DeviceList.Max(device => device.Id) + 1);
				xmlData.DeviceList.ForEach(deviceTag =>
				{
					_devices.Add(new Device()
					{
						Id = deviceTag.Id,
						Name = deviceTag.Name,
						MACAddress = deviceTag.MACAddress,
						Model = deviceTag.Model,
						Password = deviceTag.Password
					});
				}
				);
			}

			// グループ情報を読み込み
			_groups.Clear();
			if (null != xmlData && 0 < xmlData.GroupList?.Count )
			{ 
				// グループを読み込み
				_groups.NextId = Math.Max( xmlData.NextGroupId,  xmlData.GroupList.Max(group => group.Id) + 1);
				xmlData.GroupList.ForEach(groupTag =>
				{
					_groups.Add(new DeviceGroup()
					{
						Id = groupTag.Id,
						Name = groupTag.Name,
						SortIndex = groupTag.SortIndex,
						DeviceList = groupTag.DeviceList
					});
				}
				);
			}
		}

		/// <summary>
		/// Applies a received packet to the node list. MasterNodeListDeviceUpdated is raised only
		/// when the node maps to a registered device, which has already been refreshed through
		/// Device.Update.
		/// </summary>
		public void UpdateMasterNodeList(InformationPacket packet)
		{
			var updatedNode = MasterNodeList.UpdateItem(packet);
			if( null != updatedNode && UpdateDeviceStatus(updatedNode) )
			{  
				MasterNodeListDeviceUpdated?.Invoke(this, updatedNode);
			}
		}

		/// <summary>
		/// A name is free when no device has it. When sourceDevice is given, devices with its MAC
		/// address are skipped, so keeping a device's current name is allowed.
		/// </summary>
		public bool CanSetName(string newName, Device sourceDevice)
		{
			if( sourceDevice == null)
			{
				return this._devices.Collection.All(device => device.Name != newName);
			}
			return this._devices.Collection.All(device => device.MACAddress == sourceDevice.MACAddress || device.Name != newName);
		}

		/// <summary>
		/// Device情報のステータスを更新します
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private bool UpdateDeviceStatus(NodeInfo node)
		{
			// Returns true whenever a registered device with the node's MAC exists, even if Update
			// found no change.
			var dev = GetDevice(node.MacAddr.ToString());
			if (null == dev)
				return false;
			dev.Update(node);
			return true;
		}

		public Device GetDevice(string macAddr)
		{
			Device device = null;
			lock(_lockObj)
			{
				device = Devices.FirstOrDefault(dev => (0 == string.Compare(dev.MACAddress, macAddr)));
			}
			return device;
		}

		public IEnumerable<Device> GetAllDevices()
		{
			return Devices.OrderBy(d => d.Name).ToList();
		}

		public bool CheckDeviceLimit( int newDeviceNum )
		{
			// Example: with 2995 devices, adding 5 is allowed and adding 6 is not.
			return ( Devices.Count + newDeviceNum) <= MaxDeviceNum;
		}

		public int GetDeviceNum { get { return Devices.Count; } }

		/// <summary>
		/// Rejects a duplicate MAC or a full list, then stores a fresh Device holding only the
		/// name, MAC, IP and model. The caller's object, Id and password are not kept.
		/// </summary>
		public bool AddDevice(Device device)
		{
			if (null != GetDevice(device.MACAddress))
				return false;

			if (Devices.Count >= MaxDeviceNum)
				return false;

			Device dev = new Device()
			{
				Name = device.Name,
				MACAddress = device.MACAddress,
				IPAddress = device.IPAddress,
				Model = device.Model
			};
			lock (_lockObj)
			{
				_devices.Add(dev);
			}

			return true;
		}

		public bool RemoveDevice(string macAddr)
		{
			var device = GetDevice(macAddr);
			if (null == device)
				return false;

			// このDeviceが所属するGroupにDeviceが消去されたことを通知
			var groups = Groups.Where(g => g.DeviceList.Any(id=>id == device.Id));
			foreach( var g in groups )
			{
				g.DeviceList.Remove(device.Id);
			}

			lock (_lockObj)
			{
				_devices.Remove(device);
			}
			return true;
		}

		public DeviceGroup GetGroup(string name)
		{
			return Groups.FirstOrDefault(group => (0 == string.Compare(group.Name, name)));
		}

		public IEnumerable<DeviceGroup> GetAllGroups()
		{
			return Groups.ToList();
		}

		public bool CheckGroupLimit()
		{
			return (Groups.Count < MaxGroupNum);
		}

		public bool AddDeviceGroup(DeviceGroup group)
		{
			if (null != GetGroup(group.Name))
				return false;

			if (false == CheckGroupLimit())
				return false;

			// New groups go to the end: with groups at 0 to 2, the new one gets SortIndex 3.
			group.SortIndex = _groups.Count;
			_groups.Add(group);

			return true;
		}

		public bool UpdateDeviceGroup(DeviceGroup newGroup, string oldName)
		{
			var group = GetGroup(oldName);
			if (null == group)
				return false;

			// The group is found by oldName and takes the name, list and SortIndex exactly as
			// given, so later lookups must use the new name.
			group.Name = newGroup.Name;
			group.DeviceList = newGroup.DeviceList;
			group.SortIndex = newGroup.SortIndex;

			return true;
		}

		public void RemoveDeviceGroups(List<string> groupNameList)
		{
			foreach(var groupName in groupNameList)
			{
				RemoveDeviceGroup(groupName);
			}
		}

		public bool RemoveDeviceGroup(string groupName)
		{
			var group = GetGroup(groupName);
			if (null == group)
				return false;

			_groups.Remove(group);
			// Renumbers the remaining groups from 0. For example, removing index 1 from 0, 1, 2
			// leaves 0, 1.
			Sort();

			return true;
		}

		public bool SortUp(string groupName)
		{
			var group = GetGroup(groupName);
			// Index 0 is already first. Otherwise the group swaps SortIndex with the group one
			// position above, and the call fails if no group holds that index.
			if (null == group || group.SortIndex == 0)
				return false;

			var currentIndex = group.SortIndex;
			var newIndex = currentIndex - 1;
			var changeTarget = Groups.FirstOrDefault(g => g.SortIndex == newIndex);
			if (null == changeTarget)
				return false;

			changeTarget.SortIndex = currentIndex;
			group.SortIndex = newIndex;

			return true;
		}

		public bool SortDown(string groupName)
		{
			var group = GetGroup(groupName);
			// Count - 1 is the last position; otherwise this mirrors SortUp, swapping with the
			// group at the next index.
			if (null == group || group.SortIndex == (Groups.Count - 1))
				return false;

			var currentIndex = group.SortIndex;
			var newIndex = currentIndex + 1;
			var changeTarget = Groups.FirstOrDefault(g => g.SortIndex == newIndex);
			if (null == changeTarget)
				return false;

			changeTarget.SortIndex = currentIndex;
			group.SortIndex = newIndex;

			return true;
		}

		private void Sort()
		{
			// OrderBy is stable, so groups sharing a SortIndex keep their collection order before
			// renumbering.
			var orderedGroups = from g in Groups orderby g.SortIndex select g;
			var counter = 0;
			foreach (var group in orderedGroups)
			{
				group.SortIndex = counter++;
			}
		}

		#region イベントハンドラ

		/// <summary>
		/// Refreshes each affected registered device. Nodes without a matching device are skipped,
		/// and MasterNodeListDeviceUpdated is not raised here.
		/// </summary>
		private void MasterNodeList_NodeOnlineStatusChangedEvent(object sender, NodeOnlineStateChangedEventArgs e)
		{
			foreach (var info in e.Nodes)
			{
				UpdateDeviceStatus(info);
			}
		}

		private void MasterNodeList_NodeInfoAddedEvent(object sender, NodeInfoUpdateEventArgs e)
		{
			MasterNodeListAddedNewNode?.Invoke(this, e.Nodes);
		}
		#endregion イベントハンドラ
	}
}
