/*
 * Detects RAID cards on the motherboard and fills the caller's list with card objects. Get clears
 * the list and asks MotherboardSupportRules which path to take. Ordinary boards use a per-slot
 * scan, and special boards that are supported use a scan driven by a to-do item. The per-slot scan
 * reads PCIe slot info, maps each slot to bus addresses and finds the physical disk numbers behind
 * them. It then reads the card model from the environment controller at twice the slot's EC
 * address and builds a GC4XM2G4 or GC4XM2HR card. The I2C switch methods hand a slot name to
 * PCIeBusDetection so that later controller reads reach that slot.
 */
using System;
using System.Collections.Generic;
using System.Management;

using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using Norrano.Hardware.Storage.Controller.RAID.IO;
using Norrano.Hardware.Storage.Controller.RAID.SoftwareBase;
using Norrano.Hardware.Storage.Controller.RAID.HardwareBase;
using Norrano.Hardware.Storage.Controller.RAID.Rules;

using Norrano.ComputerSystemHardware.PCI;
using Norrano.ComputerSystemHardware.PCI.MassStorage;
using Norrano.WmiAcpi.RAID;

using System.Globalization;
using Norrano.ComputerSystemHardware.MassStorage;
using Norrano.ComputerSystemHardware.Logic;

namespace Norrano.Hardware.Storage.Controller.RAID
{
	/// <summary>
	/// RAID卡管理
	/// </summary>
	public class RAIDCardManagement
	{
		
		/// <summary>
		/// 建構
		/// </summary>
		public RAIDCardManagement()
		{
		}

		/// <summary>
		/// 取得
		/// 偵測主機板上的RAID卡。
		/// </summary>
		/// <param name="pCurrentRAIDCards">目前的RAID卡集合</param>
		/// <returns></returns>
		public bool Get(ref List<RAIDCardBase> pCurrentRAIDCards)
		{
			bool result = false;

            RAIDCardToDoTypes targetToDoItem = RAIDCardToDoTypes.None;

			// A null list returns false with no hardware access.
			if (pCurrentRAIDCards == null)
			{
				return result;
			}

			// Clearing first means the list holds only cards found by this call, even when
			// detection fails partway.
			if (pCurrentRAIDCards.Count > 0)
			{
				pCurrentRAIDCards.Clear();
			}
			
			// The out value from IsSpecialCase is replaced by IsSupport before the second branch
			// uses it. A board that is special but unsupported takes neither branch, so the list
			// stays empty and the result stays false.
			if (!MotherboardSupportRules.IsSpecialCase(out targetToDoItem))
			{
				result = RetrieveMixedRAIDCard(ref pCurrentRAIDCards);
			}
			else if (MotherboardSupportRules.IsSupport(out targetToDoItem))
			{
				result = RetrieveMixedRAIDCard(targetToDoItem, ref pCurrentRAIDCards);
			}

			return result;
		}

        /// <summary>
        /// Turns the slot of a detected PCIe device into a slot name and enables the I2C switch for
        /// it, always with the fixed switch id 0x20000000.
        /// </summary>
        public void EnableI2cSwitchBySlot(PCIeDeviceDetectingInfo srcInfo)
        {
            PCIeBusDetection pcieBusDetection = PCIeBusDetection.Instance;
            uint uSwitchConid = 0x20000000;
            string slotName="";
            // Slots SLOT1 to SLOT5 map to names of the same text; any other slot ID falls to the
            // default.
            switch (srcInfo.SlotID)
            {
                case Norrano.WmiAcpi.RAID.PCIeSlotIDs.SLOT1:
                    slotName="SLOT1";
                    break;
                case Norrano.WmiAcpi.RAID.PCIeSlotIDs.SLOT2:
                    slotName="SLOT2";
                    break;
                case Norrano.WmiAcpi.RAID.PCIeSlotIDs.SLOT3:
                    slotName="SLOT3";
                    break;
                case Norrano.WmiAcpi.RAID.PCIeSlotIDs.SLOT4:
                    slotName="SLOT4";
                    break;
                case Norrano.WmiAcpi.RAID.PCIeSlotIDs.SLOT5:
                    slotName="SLOT5";
                    break;
                // Slot IDs outside SLOT1 to SLOT5 send "OFF" to the switch.
                default:
                    slotName="OFF";
                    break;
            }

            pcieBusDetection.EnableI2cSwitchbySlotItem(uSwitchConid, slotName);

        }

        /// <summary>
        /// Same as EnableI2cSwitchBySlot but keyed on the slot title, compared without regard to
        /// case; for example "pcie slot3 x16_2" gives "SLOT2".
        /// </summary>
        public void EnableI2cSwitchBySlotEx(string sPCIeInfoTitle )
        {
            PCIeBusDetection pcieBusDetection = PCIeBusDetection.Instance;
            uint uSwitchConid = 0x20000000;
            string slotName = "";


            if (string.Compare(sPCIeInfoTitle, "Pcie Slot3 x16_1", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                slotName = "SLOT1";
            }
            else if (string.Compare(sPCIeInfoTitle, "Pcie Slot3 x16_2", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                slotName = "SLOT2";
            }
            else if (string.Compare(sPCIeInfoTitle, "Pcie Slot3 x16_3", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                slotName = "SLOT3";
            }
            else if (string.Compare(sPCIeInfoTitle, "Pcie Slot3 x16_4", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                slotName = "SLOT4";
            }
            else if (string.Compare(sPCIeInfoTitle, "Pcie Slot3 x16_5", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                slotName = "SLOT5";
            }

            // A title that matches none of the five leaves slotName as the empty string it started
            // with, and the switch call is still made.
            pcieBusDetection.EnableI2cSwitchbySlotItem(uSwitchConid, slotName);

        }

        #region Private Method

        /// <summary>
        /// 擷取 GC-XM2G4 RAID卡
        /// </summary>
        /// <param name="pCurrentRAIDCards">目前的RAID卡集合</param>
        /// <returns></returns>
        [Obsolete("This method is obsolete. Call RetrieveMixedRAIDCard() instead.", true)]
        private bool RetrieveRAIDCardGC4XM2G4(ref List<RAIDCardBase> pCurrentRAIDCards)
		{
			// The Obsolete attribute has its error flag set, so any call to this method is
			// rejected; it stays as the per-slot scan that builds a GC4XM2G4 card for every slot
			// with disks.
			bool result = false;

			List<PCIeDeviceDetectingInfo> targetPCIeInfos = null;

			List<PCIAddress> targetBusAddress = null;

			uint targetSlaveAddress = 0;

			if (pCurrentRAIDCards == null)
			{
				return result;
			}

			if (pCurrentRAIDCards.Count > 0)
			{
				pCurrentRAIDCards.Clear();
			}

			targetPCIeInfos = new List<PCIeDeviceDetectingInfo>();

			result = PCIeBusDetection.Instance.Read(ref targetPCIeInfos);

			if (!result)
			{
				return result;
			}
		
			if(targetPCIeInfos.Count == 0)
			{
				return result;
			}

			foreach (PCIeDeviceDetectingInfo targetPCIeInfo in targetPCIeInfos)
			{
				// A fresh bus-address list each pass keeps one slot's addresses out of the next
				// slot's lookup.
				targetBusAddress = new List<PCIAddress>();

				// Slots reported as not existing are skipped before any bus mapping.
				if (!targetPCIeInfo.Exist)
				{
					continue;
				}

				PCIeSlotLocation.To(targetPCIeInfo.PcieBusAddress, ref targetBusAddress);

				if (targetBusAddress.Count == 0)
				{
					continue;
				}

				List<int> targetPhysicalDriveNumbers = new List<int>();

				// Physical drive numbers are looked up from the slot's bus addresses; a slot with
				// no disks behind it adds no card.
				PCIClassDiskDriveManagement.DiskDriveInstance.GetDevice(targetBusAddress, ref targetPhysicalDriveNumbers);

				if (targetPhysicalDriveNumbers.Count == 0)
				{
					continue;
				}

				targetSlaveAddress = 0;

				// Here an EC address of 0 still builds a card, with slave address 0; a non-zero
				// address is doubled, so 32 gives 64.
				if (targetPCIeInfo.EcAddress > 0)
				{
					targetSlaveAddress = targetPCIeInfo.EcAddress * 2;
				}

				RAIDCardGC4XM2G4 targetRAIDCard = new RAIDCardGC4XM2G4(targetSlaveAddress, RAIDToolkitVendors.Microsoft);
				
				targetRAIDCard.PCIeInfo.Title = targetPCIeInfo.Title;
	
				for (int i = 0; i< targetPhysicalDriveNumbers.Count; i++)
				{
					targetRAIDCard.PhysicalDriveNumbers.Add(targetPhysicalDriveNumbers[i]);
				}

				pCurrentRAIDCards.Add(targetRAIDCard);
			}

			result = true;	
	
			return result;
		}

        /// <summary>
        /// 擷取 GC-XM2G4 RAID卡
        /// </summary>
        /// <param name="sourceToDoItem">來源要做的項目型態</param>
        /// <param name="pCurrentRAIDCards">目前的RAID卡集合</param>
        /// <returns></returns>
        [Obsolete("This method is obsolete. Call RetrieveMixedRAIDCard() instead.", true)]
        private bool RetrieveRAIDCardGC4XM2G4(RAIDCardToDoTypes sourceToDoItem, ref List<RAIDCardBase> pCurrentRAIDCards)
		{
			// Obsolete with the error flag set; it counts the slots that have disks and builds a
			// card only when the to-do item asks for an SMBus slave address scan.
			bool result = false;

			List<PCIeDeviceDetectingInfo> targetPCIeInfos = null;

			List<PCIAddress> targetBusAddress = null;

			List<uint> targetEnvironmentControllerPorts = null;

			int existCount = 0;

            if (pCurrentRAIDCards == null)
			{
				return result;
			}

			if (pCurrentRAIDCards.Count > 0)
			{
				pCurrentRAIDCards.Clear();
			}	

			targetPCIeInfos = new List<PCIeDeviceDetectingInfo>();

			result = PCIeBusDetection.Instance.Read(ref targetPCIeInfos);

			if (!result)
			{
				return result;
			}

			if (targetPCIeInfos.Count == 0)
			{
				return result;
			}
	
			foreach (PCIeDeviceDetectingInfo targetPCIeInfo in targetPCIeInfos)
			{
				targetBusAddress = new List<PCIAddress>();
				
				if (!targetPCIeInfo.Exist)
				{
					continue;
				}

                PCIeSlotLocation.To(targetPCIeInfo.PcieBusAddress, ref targetBusAddress);

				if (targetBusAddress.Count == 0)
				{
					continue;
				}

				List<int> targetPhysicalDriveNumbers = new List<int>();
				
				PCIClassDiskDriveManagement.DiskDriveInstance.GetDevice(targetBusAddress, ref targetPhysicalDriveNumbers);

				if (targetPhysicalDriveNumbers.Count == 0)
				{
					continue;
				}

				// existCount counts the slots that have both bus addresses and disks; it decides
				// whether a single-card board is assumed below.
				existCount++;
			}

			// From here on the result is true even if no card is built, because the slot read
			// itself succeeded.
			result = true;

			if (sourceToDoItem != RAIDCardToDoTypes.ScanSMBusSlaveAddress)
			{
				return result;
			}

			// Exactly one slot with disks is required; zero or several leave the list empty.
			if (existCount != 1)
			{
				return result;
			}
			
			if (targetPCIeInfos.Count == 0)
			{
				return result;
			}

			targetEnvironmentControllerPorts = new List<uint>();

			EnvironmentControllerPortFinder.Find(ref targetEnvironmentControllerPorts);

			// Exactly one environment controller port is required, and it must be non-zero.
			if (targetEnvironmentControllerPorts.Count != 1)
			{
				return result;
			}

			if (targetEnvironmentControllerPorts[0] == 0)
			{
				return result;
			}

			// The card is tied to the first slot entry in the list read above, not to the entry
			// counted in the loop.
			PCIeSlotLocation.To(targetPCIeInfos[0].PcieBusAddress, ref targetBusAddress);

			if (targetBusAddress.Count == 0)
			{
				return result;
			}

			List<int> targetPhysicalDrives = new List<int>();
				
			PCIClassDiskDriveManagement.DiskDriveInstance.GetDevice(targetBusAddress, ref targetPhysicalDrives);

			if (targetPhysicalDrives.Count == 0)
			{
				return result;
			}

			// The port number is doubled to form the slave address, so port 32 gives 64.
			RAIDCardGC4XM2G4 targetRAIDCard = new RAIDCardGC4XM2G4(targetEnvironmentControllerPorts[0] * 2, RAIDToolkitVendors.Microsoft);
			
			targetRAIDCard.PCIeInfo.Title = targetPCIeInfos[0].Title;

			for (int i = 0; i < targetPhysicalDrives.Count; i++)
			{
				targetRAIDCard.PhysicalDriveNumbers.Add(targetPhysicalDrives[i]);
			}

			pCurrentRAIDCards.Add(targetRAIDCard);

			return result;
		}

		/// <summary>
		/// 擷取 RAID卡
		/// </summary>
		/// <param name="pCurrentRAIDCards">目前的RAID卡集合</param>
		/// <returns></returns>
		private bool RetrieveMixedRAIDCard(ref List<RAIDCardBase> pCurrentRAIDCards)
		{
			// Per-slot scan used for ordinary boards: every slot with a non-zero EC address and
			// disks behind it gets one card, chosen by the model that its environment controller
			// reports.
			bool result = false;

			List<PCIeDeviceDetectingInfo> targetPCIeInfos = null;

			List<PCIAddress> targetBusAddress = null;

			uint targetSlaveAddress = 0;

			RAIDCardModels targetModelName = RAIDCardModels.None;

			if (pCurrentRAIDCards == null)
			{
				return result;
			}

			if (pCurrentRAIDCards.Count > 0)
			{
				pCurrentRAIDCards.Clear();
			}

			targetPCIeInfos = new List<PCIeDeviceDetectingInfo>();

			result = PCIeBusDetection.Instance.Read(ref targetPCIeInfos);

			if (!result)
			{
				return result;
			}
		
			if(targetPCIeInfos.Count == 0)
			{
				return result;
			}

			// One bus-address list is shared by the whole loop and cleared at the top of each
			// pass, so a skipped slot leaves no stale addresses behind.
			targetBusAddress = new List<PCIAddress>();

			foreach (PCIeDeviceDetectingInfo targetPCIeInfo in targetPCIeInfos)
			{
			    targetBusAddress.Clear();
				
				targetSlaveAddress = 0;

				// Slots without an EC address are skipped entirely, since no model can be read for
				// them.
				if (targetPCIeInfo.EcAddress == 0)
				{
					continue;
				}

				// The EC address is doubled into the slave address used for the controller; an EC
				// address of 32 gives 64.
				targetSlaveAddress = targetPCIeInfo.EcAddress * 2;

				PCIeSlotLocation.To(targetPCIeInfo.PcieBusAddress, ref targetBusAddress);

				if (targetBusAddress.Count == 0)
				{
					continue;
				}

				List<int> targetPhysicalDriveNumbers = new List<int>();
				
				PCIClassDiskDriveManagement.DiskDriveInstance.GetDevice(targetBusAddress, ref targetPhysicalDriveNumbers);

				if (targetPhysicalDriveNumbers.Count == 0)
				{
					continue;
				}

                // On an Intel W790 board, or when the slot's switch flag is set, the I2C switch is
                // pointed at this slot first. The detector is then created at the slot's I2C
                // location, and only after both steps does the model read below go through that
                // slot. Otherwise Read uses whatever detector instance already exists.
                if (EnvironmentControllerDetector.IsIntelW790Motherboard() || targetPCIeInfo.bIsSwitchFlag)
                {
                    EnableI2cSwitchBySlot(targetPCIeInfo);
                    EnvironmentControllerDetector.CreateInstance(targetPCIeInfo.I2CLocation);
                }

                // The model read from the environment controller decides which card class, if any,
                // is built.
                EnvironmentControllerDetector.Instance.Read(targetSlaveAddress, out targetModelName);

				// GC4XM2G4 and GC4XM2G5 share the GC4XM2G4 class with the Microsoft toolkit,
				// GC4XM2HR uses its own class with the Marvell toolkit, and any other model, None
				// included, adds no card.
				switch (targetModelName)
				{
                    case RAIDCardModels.GC4XM2G4:

                    case RAIDCardModels.GC4XM2G5:
                        {
                            RAIDCardGC4XM2G4 targetMixedRAIDCard = new RAIDCardGC4XM2G4(targetSlaveAddress, RAIDToolkitVendors.Microsoft);
                            // iSlotIndex is this entry's position in the list read at the start;
                            // the base class notes that 0 has the highest priority.
                            targetMixedRAIDCard.iSlotIndex = targetPCIeInfos.IndexOf(targetPCIeInfo);
                            targetMixedRAIDCard.PCIeInfo.Title = targetPCIeInfo.Title;

                            // Drive numbers are copied one by one into the card's own
                            // PhysicalDriveNumbers list.
                            for (int i = 0; i < targetPhysicalDriveNumbers.Count; i++)
                            {
                                targetMixedRAIDCard.PhysicalDriveNumbers.Add(targetPhysicalDriveNumbers[i]);
                            }

                            pCurrentRAIDCards.Add(targetMixedRAIDCard);
                        }

                        break;

                    case RAIDCardModels.GC4XM2HR:
                        {
                            RAIDCardGC4XM2HR targetMixedRAIDCard = new RAIDCardGC4XM2HR(targetSlaveAddress, RAIDToolkitVendors.Marvell);
                            targetMixedRAIDCard.iSlotIndex = targetPCIeInfos.IndexOf(targetPCIeInfo);
                            targetMixedRAIDCard.PCIeInfo.Title = targetPCIeInfo.Title;

                            for (int i = 0; i < targetPhysicalDriveNumbers.Count; i++)
                            {
                                targetMixedRAIDCard.PhysicalDriveNumbers.Add(targetPhysicalDriveNumbers[i]);
                            }

                            pCurrentRAIDCards.Add(targetMixedRAIDCard);
                        }

                        break;
                }
			}

			// True once the slot read succeeded, even if no slot produced a card; callers check
			// the list for cards.
			result = true;	

			return result;
		}

		/// <summary>
		/// 擷取 RAID卡
		/// </summary>
		/// <param name="sourceToDoItem">來源要做的項目型態</param>
		/// <param name="pCurrentRAIDCards">目前的RAID卡集合</param>
		/// <returns></returns>
		private bool RetrieveMixedRAIDCard(RAIDCardToDoTypes sourceToDoItem, ref List<RAIDCardBase> pCurrentRAIDCards)
		{
			// Scan for special boards: only the SMBus slave address to-do item does work. It needs
			// exactly one supported environment controller port and builds at most one card, from
			// the first slot left after shared slots are removed.
			bool result = false;

			List<PCIeDeviceDetectingInfo> targetPCIeInfos = null;
            List<PCIeDeviceDetectingInfo> tempPCIeInfos = null;

            List<PCIAddress> targetBusAddress = null;

			uint targetSlaveAddress = 0;
			
			RAIDCardModels targetModelName = RAIDCardModels.None;

            // The list made here is replaced inside the SMBus branch before it is filled.
            List<EnvironmentControllerPortInfo> targetECPortInfos = new List<EnvironmentControllerPortInfo>();

			if (pCurrentRAIDCards == null)
			{
				return result;
			}

			if (pCurrentRAIDCards.Count > 0)
			{
				pCurrentRAIDCards.Clear();
			}

			targetPCIeInfos = new List<PCIeDeviceDetectingInfo>();

			result = PCIeBusDetection.Instance.Read(ref targetPCIeInfos);

			if (!result)
			{
				return result;
			}

			if (targetPCIeInfos.Count == 0)
			{
				return result;
			}


            tempPCIeInfos = new List<PCIeDeviceDetectingInfo>();
            targetBusAddress = new List<PCIAddress>();
            // Any other to-do item leaves the list empty, so the result below is false.
            if ((sourceToDoItem == RAIDCardToDoTypes.ScanSMBusSlaveAddress))
            {
                targetECPortInfos = new List<EnvironmentControllerPortInfo>();
                RetrieveEnvironmentControllerPortInfo(ref targetECPortInfos);

                // Only one supported port identifies the single card unambiguously; zero or
                // several ports add no card.
                if (targetECPortInfos.Count == 1)
                {//Check the number of the environmental ports for exist, the targetECPortInfos count should be 1
                    
                    // RemoveShareSlot fills tempPCIeInfos from the slot list, and only its first
                    // entry is used.
                    PCIeBusDetection.RemoveShareSlot(targetPCIeInfos, ref tempPCIeInfos);

                    if (tempPCIeInfos.Count > 0)
                    {
                        PCIeSlotLocation.To(tempPCIeInfos[0].PcieBusAddress, ref targetBusAddress);

                        if (targetBusAddress.Count > 0)
                        {
                            List<int> targetPhysicalDrives = new List<int>();

                            PCIClassDiskDriveManagement.DiskDriveInstance.GetDevice(targetBusAddress, ref targetPhysicalDrives);

                            if (targetPhysicalDrives.Count != 0)
                            {
                                // The slave address from the port info has already been doubled by
                                // RetrieveEnvironmentControllerPortInfo, so it is used as is.
                                targetSlaveAddress = targetECPortInfos[0].SlaveAddress;
                                targetModelName = targetECPortInfos[0].Model;

                                // The model came from the same port scan, so no second controller
                                // read happens; iSlotIndex is not assigned here, unlike in the
                                // per-slot scan.
                                switch (targetModelName)
                                {
                                    case RAIDCardModels.GC4XM2G4:

                                    case RAIDCardModels.GC4XM2G5:
                                        {
                                            RAIDCardGC4XM2G4 targetMixedRAIDCard = new RAIDCardGC4XM2G4(targetSlaveAddress, RAIDToolkitVendors.Microsoft);
                                            targetMixedRAIDCard.PCIeInfo.Title = tempPCIeInfos[0].Title;

                                            for (int i = 0; i < targetPhysicalDrives.Count; i++)
                                            {
                                                targetMixedRAIDCard.PhysicalDriveNumbers.Add(targetPhysicalDrives[i]);
                                            }

                                            pCurrentRAIDCards.Add(targetMixedRAIDCard);
                                        }

                                        break;

                                    case RAIDCardModels.GC4XM2HR:
                                        {
                                            RAIDCardGC4XM2HR targetMixedRAIDCard = new RAIDCardGC4XM2HR(targetSlaveAddress, RAIDToolkitVendors.Marvell);
                                            targetMixedRAIDCard.PCIeInfo.Title = tempPCIeInfos[0].Title;

                                            for (int i = 0; i < targetPhysicalDrives.Count; i++)
                                            {
                                                targetMixedRAIDCard.PhysicalDriveNumbers.Add(targetPhysicalDrives[i]);
                                            }

                                            pCurrentRAIDCards.Add(targetMixedRAIDCard);
                                        }

                                        break;
                                }
                            }
                        }
                    }
                }

            }

            // Unlike the per-slot scan, success here means at least one card was added.
            result = (pCurrentRAIDCards.Count > 0);

			return result;
		}

		/// <summary>
		/// 擷取 RAID卡
		/// </summary>
		/// <param name="sourceToDoItem">來源要做的項目型態</param>
		/// <param name="pCurrentRAIDCards">目前的RAID卡集合</param>
		/// <returns></returns>
		[Obsolete("This method is obsolete. Call RetrieveMixedRAIDCard() instead.", true)]
        private bool RetrieveMixedRAIDCardPrev(RAIDCardToDoTypes sourceToDoItem, ref List<RAIDCardBase> pCurrentRAIDCards)
		{
			// Obsolete with the error flag set; like the older GC4XM2G4 scan, but it reads the
			// model from the controller to choose between the card classes.
			bool result = false;

			List<PCIeDeviceDetectingInfo> targetPCIeInfos = null;

			List<PCIAddress> targetBusAddress = null;

			uint targetSlaveAddress = 0;

			List<uint> targetEnvironmentControllerPorts = null;

			int existCount = 0;
			
			RAIDCardModels targetModelName = RAIDCardModels.None;

			if (pCurrentRAIDCards == null)
			{
				return result;
			}

			if (pCurrentRAIDCards.Count > 0)
			{
				pCurrentRAIDCards.Clear();
			}

			targetPCIeInfos = new List<PCIeDeviceDetectingInfo>();

			result = PCIeBusDetection.Instance.Read(ref targetPCIeInfos);

			if (!result)
			{
				return result;
			}

			if (targetPCIeInfos.Count == 0)
			{
				return result;
			}
	
			targetBusAddress = new List<PCIAddress>();

			foreach (PCIeDeviceDetectingInfo targetPCIeInfo in targetPCIeInfos)
			{
				// The shared list is cleared only when it holds entries from an earlier slot.
				if (targetBusAddress.Count > 0)
				{
					targetBusAddress.Clear();
				}

				PCIeSlotLocation.To(targetPCIeInfo.PcieBusAddress, ref targetBusAddress);

				if (targetBusAddress.Count == 0)
				{
					continue;
				}

				List<int> targetPhysicalDriveNumbers = new List<int>();

				PCIClassDiskDriveManagement.DiskDriveInstance.GetDevice(targetBusAddress, ref targetPhysicalDriveNumbers);

				if (targetPhysicalDriveNumbers.Count == 0)
				{
					continue;
				}

				existCount++;
			}

			result = true;
            
			if (sourceToDoItem != RAIDCardToDoTypes.ScanSMBusSlaveAddress)
			{
				return result;
			}

			// Exactly one slot with disks must exist before the single environment controller port
			// is trusted.
			if (existCount != 1)
			{
				return result;
			}
			
			if (targetPCIeInfos.Count == 0)
			{
				return result;
			}

			targetEnvironmentControllerPorts = new List<uint>();

			EnvironmentControllerPortFinder.Find(ref targetEnvironmentControllerPorts);

			if (targetEnvironmentControllerPorts.Count != 1)
			{
				return result;
			}

			if (targetEnvironmentControllerPorts[0] == 0)
			{
				return result;
			}

			PCIeSlotLocation.To(targetPCIeInfos[0].PcieBusAddress, ref targetBusAddress);

			if (targetBusAddress.Count == 0)
			{
				return result;
			}

			List<int> targetPhysicalDrives = new List<int>();
				
			PCIClassDiskDriveManagement.DiskDriveInstance.GetDevice(targetBusAddress, ref targetPhysicalDrives);

			if (targetPhysicalDrives.Count == 0)
			{
				return result;
			}

			// Port numbers are doubled into slave addresses, for example 16 gives 32.
			targetSlaveAddress = targetEnvironmentControllerPorts[0] * 2;

			EnvironmentControllerDetector.Instance.Read(targetSlaveAddress, out targetModelName);

			// Same model-to-class choice as the per-slot scan; an unknown model leaves the list
			// empty while result stays true.
			switch (targetModelName)
			{
				case RAIDCardModels.GC4XM2G4:

				case RAIDCardModels.GC4XM2G5:
					{
						RAIDCardGC4XM2G4 targetMixedRAIDCard = new RAIDCardGC4XM2G4(targetSlaveAddress, RAIDToolkitVendors.Microsoft);
						targetMixedRAIDCard.PCIeInfo.Title = targetPCIeInfos[0].Title;

						for (int i = 0; i< targetPhysicalDrives.Count; i++)
						{
							targetMixedRAIDCard.PhysicalDriveNumbers.Add(targetPhysicalDrives[i]);
						}

						pCurrentRAIDCards.Add(targetMixedRAIDCard);
					}

					break;

				case RAIDCardModels.GC4XM2HR:
					{
						RAIDCardGC4XM2HR targetMixedRAIDCard = new RAIDCardGC4XM2HR(targetSlaveAddress, RAIDToolkitVendors.Marvell);
						targetMixedRAIDCard.PCIeInfo.Title = targetPCIeInfos[0].Title;

						for (int i = 0; i < targetPhysicalDrives.Count; i++)
						{
							targetMixedRAIDCard.PhysicalDriveNumbers.Add(targetPhysicalDrives[i]);
						}

						pCurrentRAIDCards.Add(targetMixedRAIDCard);
					}

					break;
			}

			return result;
		}

        /// <summary>
        /// Appends one entry per environment controller port whose model passes IsSupport, storing
        /// the doubled slave address with the model; the caller's list is not cleared first.
        /// </summary>
        private void RetrieveEnvironmentControllerPortInfo(ref List<EnvironmentControllerPortInfo> pECPortInfos)
        {
            List<uint> targetPorts = null;
            uint targetSlaveAddress = 0;
            RAIDCardModels targetModel = RAIDCardModels.None;
    
            targetPorts = new List<uint>();

            EnvironmentControllerPortFinder.Find(ref targetPorts);

            for (int i = 0; i < targetPorts.Count; i++)
            {
                // Ports [16, 20] become slave addresses 32 and 40, and each is read through the
                // current detector instance.
                targetSlaveAddress = targetPorts[i] * 2;

                EnvironmentControllerDetector.Instance.Read(targetSlaveAddress, out targetModel);

                // IsSupport accepts any declared RAIDCardModels value, so only values outside the
                // enum are dropped here.
                if (!RAIDCardAnalysis.IsSupport(targetModel))
                {
                    continue;
                }

                pECPortInfos.Add(new EnvironmentControllerPortInfo(targetSlaveAddress, targetModel));
                
            }

        }
        #endregion

    }

}
