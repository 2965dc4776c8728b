/*
 * Shows live health data for a bound RAID card and lets the user pick its fan profile.
 * InitializeDevice(card) stores the card, binds the temperature group box and reads the current
 * fan profile into the mode panel; a selection change in that panel writes the new profile back. A
 * DispatcherTimer, started on Loaded and stopped on Unloaded, reads the card's sensors on each
 * tick and updates the temperature box and the fan value. The first load uses a one-second first
 * tick, and every tick after that uses ScanTimeInterval. Ticks that come before a card is bound
 * only restart the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.Hardware.Storage.Controller.RAID.Metadata.WinApp;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using System.Windows.Threading;

using MelleMex.MetroUserControlers;

namespace MelleMex.Features
{
    /// <summary>
    /// RAIDHealthPanel.xaml 的互動邏輯
    /// </summary>
    public partial class RAIDHealthPanel : UserControl
    {
        /// <summary>
        /// Interval in milliseconds of the first tick after the first load, so readings appear
        /// after 1 s instead of the 3 s default ScanTimeInterval.
        /// </summary>
        private const int VAL_QUICK_SCANTIME = 1000;

        private object m_raidCardObjectLocker;

        private RAIDCardBase m_raidCardManager;

        /// <summary>
        /// Created lazily by StartHardwareMonitorDispatcherTimer and reused across loads, so its
        /// Tick handler is attached only once.
        /// </summary>
        public DispatcherTimer m_hardwareMonitorDispatcherTimer;
        /// <summary>
        /// Gets or sets a value indicating whether something has been fully loaded into the UI.
        /// </summary>        
        public bool HasLoaded { get; set; }

        /// <summary>
        /// Read on every tick, so a new value takes effect from the next tick without restarting
        /// the timer.
        /// </summary>
        public TimeSpan ScanTimeInterval { get; set; }

        #region Constructor
        public RAIDHealthPanel()
        {
            InitializeComponent();

            this.HasLoaded = false;

            this.ScanTimeInterval = TimeSpan.FromSeconds(3);

            this.m_raidCardObjectLocker = new object();
            this.m_raidCardManager = null;

            this.Loaded += new RoutedEventHandler(RAIDHealthPanel_Loaded);
            this.Unloaded += new RoutedEventHandler(RAIDHealthPanel_Unloaded);
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns false only for a null card; rebinding an equal card returns true without reading
        /// the fan profile again.
        /// </summary>
        public bool InitializeDevice(RAIDCardBase targetRAIDCard)
        {
            bool bSuccess = false;
            RAIDFanProfileTypes appFanProfileType = default(RAIDFanProfileTypes);

            if (null == targetRAIDCard)
            {
                return bSuccess;
            }

            // A card is bound, so the layout that the no-card overload disabled is enabled again.
            this.layoutRootGrid.IsEnabled = true;

            if (null != this.m_raidCardManager)
            {
                if (true == this.m_raidCardManager.Equals(targetRAIDCard))
                {
                    bSuccess = true;
                    return bSuccess;
                }
            }

            lock (this.m_raidCardObjectLocker)
            {
                ///////////////////////////////////////////////////////////////////////
                // Device Initial：
                ///////////////////////////////////////////////////////////////////////

                this.m_raidCardManager = targetRAIDCard;

                bSuccess = true;

                // The temperature box is bound before any tick can use the card's sensor data with
                // it.
                this.ucM2SSDTemperatureGroupBox.InitializeDevice(this.m_raidCardManager);

                // The panel shows the profile the card reports at bind time, which keeps later
                // selection changes relative to the real state.
                m_raidCardManager.ReadFanProfile(out appFanProfileType);
                this.ucFanEasyModePanel.Mode = appFanProfileType;
            }

            return bSuccess;
        }

        /// <summary>
        /// Greys out the layout when no card is present and always returns true; the bound card and
        /// the running timer are left as they are.
        /// </summary>
        public bool InitializeDevice()
        {
            bool bSuccess = true;

            if (true == this.layoutRootGrid.IsEnabled)
            {
                this.layoutRootGrid.IsEnabled = false;
            }

            return bSuccess;
        }
        #endregion
        #region Control Event Handlers

        /// <summary>
        /// The first load gets a quick first tick; later loads, such as returning to this panel,
        /// use the regular interval at once.
        /// </summary>
        private void RAIDHealthPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (false == this.HasLoaded)
            {
                this.HasLoaded = true;

                // Start HardwareMonitorDispatcherTimer
                StartHardwareMonitorDispatcherTimer(false);
            }
            else
            {
                // Start HardwareMonitorDispatcherTimer
                StartHardwareMonitorDispatcherTimer(true);
            }

            return;
        }

        /// <summary>
        /// Stopping here keeps sensor reads from running while the panel is out of the visual tree;
        /// the next Loaded restarts the timer.
        /// </summary>
        private void RAIDHealthPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stop HardwareMonitorDispatcherTimer
            this.StopHardwareMonitorDispatcherTimer();
        }

        /// <summary>
        /// Ignores events whose arguments are not fan-profile arguments, and does nothing while no
        /// card is bound.
        /// </summary>
        private void FanEasyModePanel_SelectionChanged(object sender, RoutedEventArgs e)
        {
            RAIDCardFanProfileButtonClickRoutedEventArgs raidCardFanProfileArgs = null;

            raidCardFanProfileArgs = (e as RAIDCardFanProfileButtonClickRoutedEventArgs);
            if (null == raidCardFanProfileArgs)
            {
                return;
            }

            if (null == m_raidCardManager)
            {
                return;
            }

            this.m_raidCardManager.WriteFanProfile(raidCardFanProfileArgs.NewSelection);

            return;
        }
        #endregion Control Event Handlers

        #region Hardware Monitor
        /// <summary>
        /// Creates the timer and hooks Tick only when it does not exist yet, so repeated loads
        /// never add a second handler. A running timer is stopped before its interval changes and
        /// then started again.
        /// </summary>
        private void StartHardwareMonitorDispatcherTimer(bool bRegularUpdate)
        {
            // 先判斷
            if (null == this.m_hardwareMonitorDispatcherTimer)
            {
                this.m_hardwareMonitorDispatcherTimer = new DispatcherTimer();
                this.m_hardwareMonitorDispatcherTimer.Tick += new EventHandler(HardwareMonitorDispatcherTimer_Tick);
            }
            else if (true == this.m_hardwareMonitorDispatcherTimer.IsEnabled)
            {
                this.m_hardwareMonitorDispatcherTimer.Stop();
            }

            // false means first load: 1000 ms; true uses ScanTimeInterval, 3 s unless changed.
            if (false == bRegularUpdate)// 3秒內
            {
                this.m_hardwareMonitorDispatcherTimer.Interval = TimeSpan.FromMilliseconds(VAL_QUICK_SCANTIME);
            }
            else // 一般情況
            {
                this.m_hardwareMonitorDispatcherTimer.Interval = this.ScanTimeInterval;
            }

            this.m_hardwareMonitorDispatcherTimer.Start();

            return;
        }

        private void StopHardwareMonitorDispatcherTimer()
        {
            if (null != this.m_hardwareMonitorDispatcherTimer)
            {
                if (true == this.m_hardwareMonitorDispatcherTimer.IsEnabled)
                {
                    this.m_hardwareMonitorDispatcherTimer.Stop();
                }
            }
        }

        /// <summary>
        /// The timer is stopped while the sensors are read and started again at the end, so the
        /// interval counts from the end of each read.
        /// </summary>
        private void HardwareMonitorDispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            DispatcherTimer timer = null;
            List<RAIDSensorData> raidSensorDataList = null; 

            timer = (sender as DispatcherTimer);
            if (null == timer)
            {
                return;
            }

            timer.Stop();

            // <<<IMPORTANT>>> Update Scan Time Interval
            if (timer.Interval != this.ScanTimeInterval)
            {
                // After the quick first tick this switches to the regular interval; on later ticks
                // it picks up any change to ScanTimeInterval.
                timer.Interval = this.ScanTimeInterval;
            }

            // With no card bound the timer keeps running, so readings begin on the first tick
            // after a card is set.
            if (null == this.m_raidCardManager)
            {
                timer.Start();
                return;
            }

            raidSensorDataList = new List<RAIDSensorData>();
            // The card fills the list passed by reference; it starts empty, so an empty result
            // means there were no readings.
            m_raidCardManager.ReadHardwareMonitor(ref raidSensorDataList);
            // The temperature box is only updated when there is at least one reading, so it keeps
            // its last values otherwise.
            if (0 < raidSensorDataList.Count)
            {
                this.ucM2SSDTemperatureGroupBox.Update(raidSensorDataList);
            }

            // Only the first Fan reading is shown; if there is none, the fan value keeps its last
            // value.
            foreach (var raidSensorData in raidSensorDataList)
            {
                if (RAIDSensorTypes.Fan == raidSensorData.Type)
                {
                    this.fanSensorValueBox.Value = raidSensorData.Value;
                    break;
                }
            }

            timer.Start();

            return;
        }
        #endregion
    }
}
