/*
 * Shows one RAID sensor reading as formatted text with a unit, driven by three dependency
 * properties. Each static callback casts the sender to the box and passes the new value to an
 * instance handler. Value writes the text, with negative readings dropped. SensorType picks the
 * unit string. IsMetric switches temperatures between Celsius and Fahrenheit and redraws the
 * current Value. The format is chosen from SensorType and IsMetric as they stand when the text is
 * written.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using Norrano.Globalization.Temperature;

namespace MelleMex.MetroUserControlers
{
	/// <summary>
	/// SensorValueBox.xaml 的互動邏輯
	/// </summary>
	public partial class SensorValueBox : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// With a default of 0, the callback does not run until Value changes to something else, so
		/// the text box is first written only then.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value",
											typeof(double),
											typeof(SensorValueBox),
											new UIPropertyMetadata((double)0,
																   new PropertyChangedCallback(SensorValueBox.OnValueChanged)));

		public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

		/// <summary>
		/// Unit has no callback. Within this class it is set only by the sensor-type and IsMetric
		/// handlers, and its default matches the default Temperature type with IsMetric true.
		/// </summary>
		public static readonly DependencyProperty UnitProperty =
			DependencyProperty.Register("Unit",
											typeof(string),
											typeof(SensorValueBox),
											new UIPropertyMetadata("℃"));

		public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

		/// <summary>
		/// The change callback does not run for the default Temperature, so the starting unit comes
		/// from UnitProperty's default and not from HandleOnSensorTypeChanged.
		/// </summary>
		public static readonly DependencyProperty SensorTypeProperty = 
			DependencyProperty.Register("SensorType",
											typeof(RAIDSensorTypes),
											typeof(SensorValueBox),
											new UIPropertyMetadata(RAIDSensorTypes.Temperature,
																   new PropertyChangedCallback(SensorValueBox.OnSensorTypeChanged)));

		public RAIDSensorTypes SensorType
		{
			get { return (RAIDSensorTypes)GetValue(SensorTypeProperty); }
			set { SetValue(SensorTypeProperty, value); }
		}


		//========================================================================================
		public static readonly DependencyProperty IsMetricProperty = 
			DependencyProperty.Register("IsMetric",
											typeof(bool),
											typeof(SensorValueBox),
											new UIPropertyMetadata(true,
																   new PropertyChangedCallback(SensorValueBox.OnIsMetricChanged)));

		public bool IsMetric
        {
            get { return (bool)GetValue(IsMetricProperty); }
            set { SetValue(IsMetricProperty, value); }
        }


		//========================================================================================
		public SensorValueBox()
		{
			this.InitializeComponent();
		}

		
		//========================================================================================
		private void HandleOnValueChanged(double newValue)
		{
			// Only the shown sensor types write text; any other type leaves the last text in
			// place.
			double result = 0.0f;

			switch (SensorType)
			{
				default:
				break;

				case RAIDSensorTypes.Temperature:
				if (IsMetric)
				{
					result = newValue;
					// Celsius shows as a whole number, e.g. 45.6 shows as "46".
					this.valueTextBox.Text = String.Format("{0:0}", result);
				}
				else
				{
					// Fahrenheit keeps two decimals, e.g. 45 °C shows as "113.00".
					result = TemperatureUnitConverter.CelsiusToFahrenheit(newValue);
					this.valueTextBox.Text = String.Format("{0:#0.00}", result);
				}
				break;

				// A fan speed also shows as a whole number, e.g. 1234.6 shows as "1235".
				case RAIDSensorTypes.Fan:
				result = newValue;
				this.valueTextBox.Text = String.Format("{0:0}", result);
				break;
			}
		}

		/// <summary>
		/// Only the unit changes here. The text keeps the number formatted for the old type until
		/// Value or IsMetric next changes.
		/// </summary>
		private void HandleOnSensorTypeChanged(RAIDSensorTypes newSensorType)
		{
			switch (newSensorType)
			{
				default:
				break;

				case RAIDSensorTypes.Temperature:
				// IsMetric is read here, so switching back to Temperature keeps the current scale.
				Unit = IsMetric ? "℃" : "℉";
				break;

				case RAIDSensorTypes.Fan:
				Unit = "RPM";
				break;
			}
		}

		/// <summary>
		/// Updates the unit, then redraws the current Value so the number matches the new unit.
		/// </summary>
		private void HandleOnIsMetricChanged(bool newValue)
		{
			switch (SensorType)
			{
				// Types not listed fall through without a default case and leave Unit as it was.
				case RAIDSensorTypes.Temperature: Unit = newValue ? "℃" : "℉"; break;

				case RAIDSensorTypes.Fan: Unit = "RPM"; break;
			}

			// Goes straight to HandleOnValueChanged, so a negative Value is shown here even though
			// OnValueChanged skips it.
			HandleOnValueChanged(Value);
		}

		//========================================================================================
		private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
			SensorValueBox ownerBox = null;
			double newValue = 0.0f;

			ownerBox = obj as SensorValueBox;
			if (ownerBox == null)
			{	return;		}

			newValue = (double)args.NewValue;
			// Negative readings are dropped and the text keeps the previous value.
			if (newValue < 0.0f)
			{	return;		}
			
			ownerBox.HandleOnValueChanged(newValue);
        }

		private static void OnSensorTypeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
			SensorValueBox ownerBox = null;
			RAIDSensorTypes newValue = RAIDSensorTypes.None;

			ownerBox = obj as SensorValueBox;
			if (ownerBox == null)
			{	return;		}

			// Unlike the other callbacks, None is not filtered out. It reaches the handler, hits
			// the default case there and changes nothing.
			newValue = (RAIDSensorTypes)args.NewValue;

			ownerBox.HandleOnSensorTypeChanged(newValue);
        }

		private static void OnIsMetricChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			SensorValueBox ownerBox = null;
			bool newValue = false;

			ownerBox = obj as SensorValueBox;
			if (ownerBox == null)
			{	return;		}

			// Both true and false are passed on, so each toggle updates the unit and rewrites the
			// text.
			newValue = (bool)args.NewValue;

			ownerBox.HandleOnIsMetricChanged(newValue);
		}
	}
}
