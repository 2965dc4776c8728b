using System.Collections.Generic;
using System.Windows.Controls;
using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;

namespace MelleMex.MetroUserControlers
{
    /// <summary>
    /// The four M.2 slots of a card: slot n shows the card's sensor "Tn" and its drive's "Sn".
    /// </summary>
    public partial class M2SSDTemperatureGroupBox : UserControl
    {
        public M2SSDTemperatureGroupBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns false for a null card and leaves the boxes as they were. Slot i counts as
        /// plugged in only when the card lists an existing disk at index i, so a shorter list shows
        /// the rest as empty.
        /// </summary>
        public bool InitializeDevice(RAIDCardBase targetRAIDCard)
        {
            List<RAIDInternalPhysicalDiskSummary> disksummaryList = new List<RAIDInternalPhysicalDiskSummary>();
            M2SSDTemperatureBox[] boxes = Boxes();

            if (targetRAIDCard == null)
            {
                return false;
            }

            targetRAIDCard.ReadPhysicalDiskInfo(ref disksummaryList);
            for (int i = 0; i < boxes.Length; ++i)
            {
                boxes[i].IsPlugIn = (i < disksummaryList.Count) && disksummaryList[i].Exists;
            }

            return true;
        }

        public void Update(List<RAIDSensorData> raidSensorDataList)
        {
            M2SSDTemperatureBox[] boxes = Boxes();

            // Titles other than T1 to T4 and S1 to S4 are ignored, and when a title comes twice
            // the later value wins.
            foreach (RAIDSensorData raidSensorData in raidSensorDataList)
            {
                for (int i = 0; i < boxes.Length; ++i)
                {
                    if (raidSensorData.Title == string.Format("T{0}", i + 1))
                    {
                        boxes[i].PCBTemperature = raidSensorData.Value;
                    }
                    else if (raidSensorData.Title == string.Format("S{0}", i + 1))
                    {
                        boxes[i].SSDTemperature = raidSensorData.Value;
                    }
                }
            }
        }

        private M2SSDTemperatureBox[] Boxes()
        {
            return new[] { m1M2SSDTemperatureBox, m2M2SSDTemperatureBox, m3M2SSDTemperatureBox, m4M2SSDTemperatureBox };
        }
    }
}
