/*
 * Drives a menu bar of feature toggle buttons for a RAID card view. FeatureFlag sets which of the
 * configuration and health buttons are enabled. FeatureSelection sets which are checked, then
 * raises the bubbling FeatureButtonClick event carrying that value. A click reaches
 * FeatureSelection through the Checked handlers, so clicks and code that sets the property share
 * one path. The Unchecked handler and SkipIsCheckedEvent keep the last checked button from turning
 * off without that re-check touching the selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Norrano.Hardware.Storage.Controller.RAID;

namespace MelleMex.MetroUserControlers
{
	/// <summary>
	/// Carries the chosen feature with FeatureButtonClick.
	/// </summary>
	public class RAIDCardFeatureButtonClickRoutedEventArgs : RoutedEventArgs
	{
		/// <summary>
		/// The FeatureSelection value at raise time; it can hold more than one flag if the
		/// selection did.
		/// </summary>
		public RAIDCardFeatureTypes NewFeatureFlag { get; private set; }

		public RAIDCardFeatureButtonClickRoutedEventArgs(RoutedEvent routedEvent, RAIDCardFeatureTypes newFeatureFlag)
			: base(routedEvent)
		{
			NewFeatureFlag = newFeatureFlag;
		}
	}

	/// <summary>
	/// RAIDCardFeatureMenuBar.xaml 的互動邏輯
	/// </summary>
	public partial class RAIDCardFeatureMenuBar : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Handlers are typed RoutedEventHandler, so they must cast the args to
		/// RAIDCardFeatureButtonClickRoutedEventArgs to read the feature; bubbling lets ancestor
		/// elements handle it too.
		/// </summary>
		public static readonly RoutedEvent FeatureButtonClickEvent =
			EventManager.RegisterRoutedEvent("FeatureButtonClick",
											 RoutingStrategy.Bubble,
											 typeof(RoutedEventHandler),
											 typeof(RAIDCardFeatureMenuBar));

		public event RoutedEventHandler FeatureButtonClick
		{
			add		{	AddHandler(FeatureButtonClickEvent, value);		}
			remove	{	RemoveHandler(FeatureButtonClickEvent, value);	}
		}

		public static readonly DependencyProperty FeatureFlagProperty =
			DependencyProperty.Register("FeatureFlag",
										typeof(RAIDCardFeatureTypes),
										typeof(RAIDCardFeatureMenuBar),
										new UIPropertyMetadata(RAIDCardFeatureTypes.None,
															   new PropertyChangedCallback(RAIDCardFeatureMenuBar.OnFeatureFlagChanged)));

		public RAIDCardFeatureTypes FeatureFlag
		{
			get { return (RAIDCardFeatureTypes)GetValue(FeatureFlagProperty); }
			set { SetValue(FeatureFlagProperty, value); }
		}

		/// <summary>
		/// WPF calls the change callback only when the value actually changes, so assigning the
		/// current selection again neither re-syncs the buttons nor raises the event.
		/// </summary>
		public static readonly DependencyProperty FeatureSelectionProperty = 
			DependencyProperty.Register("FeatureSelection",
										typeof(RAIDCardFeatureTypes),
										typeof(RAIDCardFeatureMenuBar),
										new UIPropertyMetadata(RAIDCardFeatureTypes.None,
															   new PropertyChangedCallback(RAIDCardFeatureMenuBar.OnFeatureSelectionChanged)));

		public RAIDCardFeatureTypes FeatureSelection
		{
			get { return (RAIDCardFeatureTypes)GetValue(FeatureSelectionProperty); }
			set { SetValue(FeatureSelectionProperty, value); }
		}

		/// <summary>
		/// A one-shot flag: the Unchecked handler sets it just before re-checking a button, and the
		/// next Checked handler clears it and returns, so that re-check never assigns
		/// FeatureSelection.
		/// </summary>
		public bool SkipIsCheckedEvent { get; private set; }

		public RAIDCardFeatureMenuBar()
		{
			this.InitializeComponent();
		}

		protected void RaiseFeatureButtonClickEvent(RAIDCardFeatureTypes newFeatureFlag)
		{
			RAIDCardFeatureButtonClickRoutedEventArgs newEventArgs =
				new RAIDCardFeatureButtonClickRoutedEventArgs(FeatureButtonClickEvent, newFeatureFlag);
			RaiseEvent(newEventArgs);
		}

		/// <summary>
		/// True only if the grid has children and every ToggleButton among them has IsChecked
		/// exactly false; an empty grid gives false, non-toggle children are ignored, and an
		/// indeterminate (null) state counts as checked.
		/// </summary>
		private bool CheckAllUnchecked()
		{
			bool result = false;

			if (this.featureUniformGrid.Children.Count == 0)
			{	return result;	}

			result = true;
			for (int index = 0; index < this.featureUniformGrid.Children.Count; ++index)
			{
				ToggleButton toggleButton = this.featureUniformGrid.Children[index] as ToggleButton;

				if (toggleButton != null)
				{
					if (toggleButton.IsChecked != false)
					{
						result = false;
						break;
					}
				}
			}

			return result;
		}

		private void HandleOnFeatureFlagChanged(RAIDCardFeatureTypes newFeatureFlag)
		{
			// HasFlag lets a combined value such as Configuration|Health enable both buttons,
			// while any flag not set disables its button.
			this.configurationToggleButton.IsEnabled =
				newFeatureFlag.HasFlag(RAIDCardFeatureTypes.Configuration);

			this.healthToggleButton.IsEnabled =
				newFeatureFlag.HasFlag(RAIDCardFeatureTypes.Health);
		}

		private void HandleOnFeatureSelectionChanged(RAIDCardFeatureTypes newFeatureFlag)
		{
			// These assignments can fire the Checked and Unchecked handlers re-entrantly, before
			// the event below is raised.
			this.configurationToggleButton.IsChecked =
				newFeatureFlag.HasFlag(RAIDCardFeatureTypes.Configuration);

			this.healthToggleButton.IsChecked =
				newFeatureFlag.HasFlag(RAIDCardFeatureTypes.Health);

			RaiseFeatureButtonClickEvent(newFeatureFlag);
		}

		private void ConfigurationToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			// Marking the event handled stops this Checked event from bubbling further.
			if (this.SkipIsCheckedEvent)
			{
				this.SkipIsCheckedEvent = false;
				e.Handled = true;
				return;
			}

			// Going through the property runs its callback, e.g. clicking health while
			// configuration is selected makes FeatureSelection Health, unchecks configuration and
			// raises the event with Health.
			FeatureSelection = RAIDCardFeatureTypes.Configuration;
		}

		private void HealthToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			if (this.SkipIsCheckedEvent)
			{
				this.SkipIsCheckedEvent = false;
				e.Handled = true;
				return;
			}

			FeatureSelection = RAIDCardFeatureTypes.Health;
		}

		/// <summary>
		/// Shared by both buttons' Unchecked events.
		/// </summary>
		private void FeatureToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			ToggleButton thisToggleButton = null;
			thisToggleButton = sender as ToggleButton;

			if (thisToggleButton == null)
			{
				// A sender that is not a ToggleButton leaves the event unhandled so it keeps
				// bubbling.
				e.Handled = false;
				return;
			}

			e.Handled = true;

			if (!CheckAllUnchecked())
			{	return;		}

			// Example: clicking the only checked button unchecks it, leaving all unchecked, so it
			// is checked again; the flag makes its Checked handler return, FeatureSelection keeps
			// its value and no event is raised.
			this.SkipIsCheckedEvent = true;
			thisToggleButton.IsChecked = true;
		}

		private static void OnFeatureFlagChanged(DependencyObject obj,
												 DependencyPropertyChangedEventArgs args)
		{
			RAIDCardFeatureMenuBar ownerMenuBar = null;
			RAIDCardFeatureTypes newFeatureFlag = RAIDCardFeatureTypes.None;

			// The callback is static and shared, so the cast recovers the instance whose property
			// changed.
			ownerMenuBar = obj as RAIDCardFeatureMenuBar;
			if (ownerMenuBar == null)
			{	return;		}

			newFeatureFlag = (RAIDCardFeatureTypes)args.NewValue;

			// None is ignored, so setting FeatureFlag back to None leaves the buttons' enabled
			// states as they were.
			if (newFeatureFlag == RAIDCardFeatureTypes.None)
			{	return;		}

			ownerMenuBar.HandleOnFeatureFlagChanged(newFeatureFlag);
		}

		private static void OnFeatureSelectionChanged(DependencyObject obj,
													  DependencyPropertyChangedEventArgs args)
		{
			RAIDCardFeatureMenuBar ownerMenuBar = null;
			RAIDCardFeatureTypes newFeatureFlag = RAIDCardFeatureTypes.None;

			ownerMenuBar = obj as RAIDCardFeatureMenuBar;
			if (ownerMenuBar == null)
			{	return;		}

			newFeatureFlag = (RAIDCardFeatureTypes)args.NewValue;

			// None is ignored, so the buttons and the event only follow a real feature value.
			if (newFeatureFlag == RAIDCardFeatureTypes.None)
			{	return;		}

			ownerMenuBar.HandleOnFeatureSelectionChanged(newFeatureFlag);
		}
	}
}
