/*
 * Shows the board and drive temperature readouts of one M.2 slot and switches their look by
 * plug-in state. IsPlugIn is registered with OnIsPlugInChanged, so each change of it, from code or
 * a binding, reaches HandleOnIsPlugInChanged. That handler recolours both readouts and sets the
 * drive readout's sensor type. PCBTemperature, SSDTemperature and IsMetric are stored values with
 * no callbacks here.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Norrano.Hardware.Storage.Controller.RAID;
using EnvironmentController = Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;

namespace MelleMex.MetroUserControlers
{
    /// <summary>
    /// M2SSDTemperatureBox.xaml 的互動邏輯
    /// </summary>
    public partial class M2SSDTemperatureBox : UserControl
    {
        #region Dependency Properties
        public static readonly DependencyProperty IsPlugInProperty
            = DependencyProperty.Register("IsPlugIn",
                                          typeof(bool),
                                          typeof(M2SSDTemperatureBox),
                                          new UIPropertyMetadata(false, OnIsPlugInChanged));

        public static readonly DependencyProperty PCBTemperatureProperty
            = DependencyProperty.Register("PCBTemperature",
                                          typeof(double),
                                          typeof(M2SSDTemperatureBox),
                                          new UIPropertyMetadata(0.00d));

        public static readonly DependencyProperty SSDTemperatureProperty
            = DependencyProperty.Register("SSDTemperature",
                                          typeof(double),
                                          typeof(M2SSDTemperatureBox),
                                          new UIPropertyMetadata(0.00d));
        #endregion

        #region Initialization
        public M2SSDTemperatureBox()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Processes
        /// <summary>
        /// Plugged in: both readouts take this control's own foreground, and the drive sensor reads
        /// M.2 SSD temperature. Empty: both readouts turn grey and the drive sensor type becomes
        /// None.
        /// </summary>
        private void HandleOnIsPlugInChanged(Boolean bIsPlugIn)
        {
            if (bIsPlugIn)
            {
                // this.Foreground is read at the moment of the change, so a later change of the
                // control's Foreground does not reach the readouts until IsPlugIn changes again.
                pcbSensorValueBox.Foreground = this.Foreground;
                ssdSensorValueBox.Foreground = this.Foreground;

                // Comparing before assigning avoids setting the same sensor type again, so
                // whatever the readout does on a SensorType change happens only on a real switch.
                if (ssdSensorValueBox.SensorType != EnvironmentController.RAIDSensorTypes.Temperature)
                {
                    ssdSensorValueBox.SensorType = EnvironmentController.RAIDSensorTypes.Temperature;
                }
            }
            else
            {
                // A new grey brush (0x7D on each channel) is made on each unplug. The drive
                // readout reads it back from the board readout, so both share one brush object.
                pcbSensorValueBox.Foreground = new SolidColorBrush(Color.FromRgb(0x7D, 0x7D, 0x7D));
                ssdSensorValueBox.Foreground = pcbSensorValueBox.Foreground;

                if (ssdSensorValueBox.SensorType != EnvironmentController.RAIDSensorTypes.None)
                {
                    ssdSensorValueBox.SensorType = EnvironmentController.RAIDSensorTypes.None;
                }
            }
        }
        #endregion

        #region Properties
        public Boolean IsPlugIn
        {
            get { return (bool)GetValue(IsPlugInProperty); }
            set { SetValue(IsPlugInProperty, value); }
        }

        public Double PCBTemperature
        {
            get { return (double)GetValue(PCBTemperatureProperty); }
            set { SetValue(PCBTemperatureProperty, value); }
        }

        public Double SSDTemperature
        {
            get { return (double)GetValue(SSDTemperatureProperty); }
            set { SetValue(SSDTemperatureProperty, value); }
        }

        /// <summary>
        /// IsMetric defaults to true and has no change callback here, so switching it does not
        /// touch the readouts from this class.
        /// </summary>
        public static readonly DependencyProperty IsMetricProperty
            = DependencyProperty.Register("IsMetric",
                                          typeof(bool),
                                          typeof(M2SSDTemperatureBox),
                                          new UIPropertyMetadata(true));

        public Boolean IsMetric
        {
            get { return (bool)GetValue(IsMetricProperty); }
            set { SetValue(IsMetricProperty, value); }
        }
        #endregion

        #region DependencyProperty's static eventhandler
        /// <summary>
        /// Metadata callbacks are static, so the instance is recovered from obj, and any other
        /// DependencyObject returns early. The cast of NewValue to bool holds because the property
        /// is registered as bool.
        /// </summary>
        private static void OnIsPlugInChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            M2SSDTemperatureBox sender = null;
            bool bIsPlugIn = false;

            sender = obj as M2SSDTemperatureBox;
            if (sender == null)
            {
                return;
            }

            bIsPlugIn = (bool)args.NewValue;
            sender.HandleOnIsPlugInChanged(bIsPlugIn);
        }
        #endregion
    }
}
