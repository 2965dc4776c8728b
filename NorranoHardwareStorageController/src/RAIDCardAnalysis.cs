/*
 * Static checks over RAID cards. The card-list overload of IsEnvironmentControllerAddressConflict
 * gathers the slave address of each card whose environment controller vendor is not None. It
 * passes those addresses to the address-list overload, which reports a conflict when any address
 * appears more than once. IsSupport reports whether a model value is one of the members declared
 * in RAIDCardModels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Norrano.Hardware.Storage.Controller.RAID.SoftwareBase;
using Norrano.Hardware.Storage.Controller.RAID.HardwareBase;

namespace Norrano.Hardware.Storage.Controller.RAID
{
	/// <summary>
	/// 分析RAID卡
	/// </summary>
	public static class RAIDCardAnalysis
	{
		/// <summary>
		/// 是否為環境控制器位置衝突
		/// </summary>
		/// <param name="sourceRAIDCards">RAID卡集合</param>
		/// <returns></returns>
		public static bool IsEnvironmentControllerAddressConflict(List<RAIDCardBase> sourceRAIDCards)
		{
			bool result = false;

			List<uint> tempSlaveAddress = null;

			// An empty card list means there is no conflict; the list itself must not be null,
			// since Count is read first.
			if(sourceRAIDCards.Count == 0)
			{
				return result;
			}

			tempSlaveAddress = new List<uint>();

			foreach(RAIDCardBase sourceRAIDCard in sourceRAIDCards)
			{
				// Cards whose environment controller vendor is None add no address, so they can
				// never take part in a conflict.
				if(sourceRAIDCard.EnvironmentControllerInfo.Vendor != EnvironmentController.EnvironmentControllerVendors.None)
				{
					tempSlaveAddress.Add(sourceRAIDCard.EnvironmentControllerInfo.SlaveAddress);
				}
			}

			// If every card had vendor None, no address was gathered and the result is false.
			if(tempSlaveAddress.Count == 0)
			{
				return result;
			}

			result = IsEnvironmentControllerAddressConflict(tempSlaveAddress);

			return result;
		}

		/// <summary>
		/// 是否為環境控制器位置衝突
		/// </summary>
		/// <param name="sourceSlaveAddress">環境控制器位置集合</param>
		/// <returns></returns>
		public static bool IsEnvironmentControllerAddressConflict(List<uint> sourceSlaveAddress)
		{
			bool result = false;

			List<uint> targetAddresses = null;

			if (sourceSlaveAddress.Count == 0)
			{
				return result;
			}

			// Duplicates are found by comparing counts: for addresses [64, 66, 64], Distinct gives
			// [64, 66], so 3 != 2 and a conflict is reported.
			targetAddresses = sourceSlaveAddress.Distinct().ToList();

			result = sourceSlaveAddress.Count != targetAddresses.Count;

			return result;
		}

        /// <summary>
        /// 是否有支援
        /// </summary>
        /// <param name="sourceModel">型號</param>
        /// <returns></returns>
        public static bool IsSupport(RAIDCardModels sourceModel)
        {
            bool result = false;

            // Scans every declared member of the enum; an integer cast to RAIDCardModels that
            // matches no member returns false. RAIDCardModels.None is itself declared, so it
            // passes too.
            RAIDCardModels[] supportModels = (RAIDCardModels[])Enum.GetValues(typeof(RAIDCardModels));

            foreach (RAIDCardModels supportModel in supportModels)
            {
                if (sourceModel != supportModel)
                {
                    continue;
                }

                result = true;
                break;
            }

            return result;
        }

    }

}
