/*
 * A BackgroundWorker that creates a striped array on a RAID card. The caller sets Level and
 * PhysicalDriveNumbers, then passes the card as the RunWorkerAsync argument. DoWork calls the
 * card's Create and hands the RAIDProcessExitInfo back as the result. Progress reports and
 * cancellation are turned off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Norrano.Hardware.Storage.Controller.RAID.IO;

namespace Norrano.Hardware.Storage.Controller.RAID.Workers
{
	/// <summary>
	/// 建立陣列背景工作者
	/// </summary>
	public class CreateArrayBackgroundWorker :BackgroundWorker
	{
		#region Public Constructor

		/// <summary>
		/// 建構
		/// </summary>
		public CreateArrayBackgroundWorker()
		{
			WorkerReportsProgress = false;

			WorkerSupportsCancellation = false;

			Level = RAIDLevels.Stripe;

			PhysicalDriveNumbers = new List<int>();

			// DoWork is wired once here, so every run uses the Level and drive list set at that
			// moment.
			DoWork += new DoWorkEventHandler(CreateArrayBackgroundWorker_DoWork);
		}

		#endregion

		#region Public Field

        /// <summary>
		/// 陣列形式
		/// </summary>
		public RAIDLevels Level { get; set; }

		/// <summary>
		/// 隸屬陣列的實體硬碟索引鍵集合
		/// </summary>
		public List<int> PhysicalDriveNumbers { get; set; }

		#endregion

		#region Private Method

		private void CreateArrayBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// A sender that is not a BackgroundWorker ends the work with no result.
			if(!(sender is BackgroundWorker))
			{
				return;
			}

			RAIDCardBase targetRAIDCard = e.Argument as RAIDCardBase;

			// A missing card or an empty drive list throws, and BackgroundWorker delivers that
			// exception as the completion error.
			if ((targetRAIDCard == null) || (PhysicalDriveNumbers.Count == 0))
			{
				throw new ArgumentNullException();
			}

			RAIDProcessExitInfo targetProcessExitInfo = null;

			// Only Stripe is handled; any other level throws NotSupportedException.
			if (Level == RAIDLevels.Stripe)
			{
				targetRAIDCard.Create(RAIDLevels.Stripe, PhysicalDriveNumbers, out targetProcessExitInfo);
			}
			else
			{
				throw new NotSupportedException();
			}

			// The exit info from Create becomes the completion result; Create's boolean return is
			// not passed on.
			e.Result = targetProcessExitInfo;
		}

		#endregion

	}

}
