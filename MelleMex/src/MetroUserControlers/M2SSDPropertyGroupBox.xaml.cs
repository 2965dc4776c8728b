/*
 * Fills the four M.2 slot boxes of this group from a RAID card's physical disk list, or clears
 * them. The overload that takes a card first marks all four boxes unplugged. It then reads the
 * disk summaries and copies each entry's presence, model and capacity into the box at that entry's
 * position. Entries past the fourth are skipped, and the parameterless overload only does the
 * reset step.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Norrano.Hardware.Storage.Controller;
using Norrano.Hardware.Storage.Controller.RAID;

namespace MelleMex.MetroUserControlers
{
    /// <summary>
    /// M2SSDPropertyGroupBox.xaml 的互動邏輯
    /// </summary>
    public partial class M2SSDPropertyGroupBox : UserControl
    {
        #region Initialization
        public M2SSDPropertyGroupBox()
        {
            this.InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Returns false only for a null card. Once a card is given the result is true, and it does
        /// not depend on what the disk read returns or fills in.
        /// </summary>
        public bool InitializeDevice(RAIDCardBase targetRAIDCard)
        {
            bool bExecResult = false;
            bool bIsPlugIn = false;
            string sModel = string.Empty;
            ulong ulCapacity = 0;

            M2SSDPropertyBox targetM2SSDPropertyBox = null;
            List<RAIDInternalPhysicalDiskSummary> disksummaryList = null;

            if (targetRAIDCard == null)
            {
                return bExecResult;
            }
            else
            {
                bExecResult = true;
            }

            // Resetting first makes a slot that the disk list does not reach show as unplugged.
            // Such a box keeps its earlier Model and Capacity, since only IsPlugIn is reset here.
            m1M2SSDPropertyBox.IsPlugIn = false;
            m2M2SSDPropertyBox.IsPlugIn = false;
            m3M2SSDPropertyBox.IsPlugIn = false;
            m4M2SSDPropertyBox.IsPlugIn = false;

            disksummaryList = new List<RAIDInternalPhysicalDiskSummary>();

            // The list goes in by ref and the loop reads the variable after the call, so a list
            // swapped in through the parameter is the one that gets used.
            targetRAIDCard.ReadPhysicalDiskInfo(ref disksummaryList);

            for (int i = 0; i < disksummaryList.Count; ++i)
            {
                bIsPlugIn = disksummaryList[i].Exists;
                if (bIsPlugIn)
                {
                    sModel = disksummaryList[i].Model;
                    ulCapacity = disksummaryList[i].Capacity;
                }
                else
                {
                    sModel = "N/A";
                    ulCapacity = 0;
                }

                // List position picks the slot: index 0 goes to the first box and 3 to the fourth.
                // For example, with six entries all four boxes are filled, and entries 4 and 5 hit
                // the default and are dropped.
                switch (i)
                {
                    case 0: targetM2SSDPropertyBox = m1M2SSDPropertyBox; break;
                    case 1: targetM2SSDPropertyBox = m2M2SSDPropertyBox; break;
                    case 2: targetM2SSDPropertyBox = m3M2SSDPropertyBox; break;
                    case 3: targetM2SSDPropertyBox = m4M2SSDPropertyBox; break;
                    default: targetM2SSDPropertyBox = null; break;
                }

                if (targetM2SSDPropertyBox != null)
                {
                    targetM2SSDPropertyBox.IsPlugIn = bIsPlugIn;
                    // An empty slot gets the "N/A" and zero set above, so it keeps no earlier
                    // drive's model and capacity.
                    targetM2SSDPropertyBox.Model = sModel;
                    targetM2SSDPropertyBox.Capacity = ulCapacity;
                }
            }

            return bExecResult;
        }

        /// <summary>
        /// Clears only the plug-in flags of the four boxes, leaving their model and capacity as
        /// they were, and always returns true.
        /// </summary>
        public bool InitializeDevice()
        {
            bool bExecResult = true;

            m1M2SSDPropertyBox.IsPlugIn = false;
            m2M2SSDPropertyBox.IsPlugIn = false;
            m3M2SSDPropertyBox.IsPlugIn = false;            
            m4M2SSDPropertyBox.IsPlugIn = false;

            return bExecResult;
        }
    }
}
