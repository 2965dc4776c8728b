using System.Collections.Generic;

using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using Norrano.Hardware.Storage.Controller.RAID.IO;

namespace Norrano.Hardware.Storage.Controller.RAID
{
	/// <summary>
	/// RAID卡基礎
	/// </summary>
	public abstract class RAIDCardBase
	{

		#region Constant Member

		/// <summary>
		/// Text:Enumerator = SCSI
		/// </summary>
		protected const string TXT_ENUMERATOR_SCSI = "SCSI";

		#endregion

		#region Public Method

		/// <summary>
		/// 建立陣列
		/// </summary>
		/// <param name="newLevel">陣列形式</param>
		/// <param name="physicalDiskIndex">隸屬陣列的實體硬碟索引鍵集合</param>
		/// <param name="pProcessExitInfo">Process回報的結束資訊，包含:結束代碼與額外訊息。</param>
		/// <returns></returns>
		public abstract bool Create(RAIDLevels newLevel, List<int> physicalDiskIndex, out RAIDProcessExitInfo pProcessExitInfo);

		/// <summary>
		/// 刪除
		/// </summary>
		/// <param name="physicalDiskIndex">隸屬陣列的實體硬碟索引鍵</param>
		/// <param name="pProcessExitInfo">Process回報的結束資訊，包含:結束代碼與額外訊息。</param>
		/// <returns></returns>
		public abstract bool Delete(int physicalDiskIndex, out RAIDProcessExitInfo pProcessExitInfo);

		/// <summary>
		/// 讀取硬體監控
		/// </summary>
		/// <param name="pCurrentRAIDSensorDatas">目前的更新的RAID感測器資料集合</param>
		/// <returns></returns>
		public abstract bool ReadHardwareMonitor(ref List<RAIDSensorData> pCurrentRAIDSensorDatas);

		/// <summary>
		/// 讀取風扇的模式
		/// </summary>
		/// <param name="pCurrentRAIDFanProfileType">目前的風扇配置類型</param>
		/// <returns></returns>
		public abstract bool ReadFanProfile(out RAIDFanProfileTypes pCurrentRAIDFanProfileType);

		/// <summary>
		/// 寫入風扇的模式
		/// </summary>
		/// <param name="newRAIDFanProfileType">新的風扇配置類型</param>
		/// <returns></returns>
		public abstract bool WriteFanProfile(RAIDFanProfileTypes newRAIDFanProfileType);

		/// <summary>
		/// 讀取實體硬碟資訊
		/// </summary>
		/// <param name="pPhysicalDiskInfos">實體硬碟資訊</param>
		public abstract void ReadPhysicalDiskInfo(ref List<RAIDInternalPhysicalDiskSummary> pPhysicalDiskInfos);

		#endregion

		#region Public Constant Member

		/// <summary>
		/// 工具包提供者
		/// </summary>
		public RAIDToolkitVendors RAIDToolkitVendor { get; set; }

		/// <summary>
		/// 陣列類型
		/// </summary>
		public RAIDTypes RAIDType { get; set; }

		/// <summary>
		/// 隸屬陣列的實體硬碟索引鍵集合
		/// </summary>
		public List<int> PhysicalDriveNumbers { get; set; }

		/// <summary>
		/// 環境控制器資訊
		/// </summary>
		public EnvironmentControllerSummary EnvironmentControllerInfo { get; set; }

		/// <summary>
		/// PCIe資訊
		/// </summary>
		public RAIDPCIeSummary PCIeInfo { get; set; }

        //RAID卡在插槽位置 0為最優先
        public int iSlotIndex { get; set; }

        /// <summary>
        /// 功能
        /// </summary>
        public RAIDCardFeatureTypes Features { get; set; }
        

        #endregion

        #region Internal Method

		/// <summary>
		/// 轉換為存在的硬碟數量
		/// </summary>
		/// <param name="sourcePhysicalDriveNumbers">來源組態中的實體硬碟索引鍵</param>
		/// <returns></returns>
		public static int ToDiskDriveExistCount(List<int> sourcePhysicalDriveNumbers)
		{
			// Negative entries mark empty positions in the configuration and are not counted: [0,
			// -1, 2, -1] gives 2.
			int result = 0;

			for(int i = 0; i< sourcePhysicalDriveNumbers.Count; i++)
			{
				if(sourcePhysicalDriveNumbers[i] < 0)
				{
					continue;
				}

				result++;
			}

			return result;
		}

		#endregion

	}

}
