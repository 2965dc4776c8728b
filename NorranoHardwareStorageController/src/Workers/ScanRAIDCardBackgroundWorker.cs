/*
 * Runs RAID card discovery on a background thread. The DoWork handler builds a list, lets
 * RAIDCardManagement.Get fill it, and returns it as e.Result for the completion handler. Progress
 * reporting and cancellation are switched off, so a started scan runs to its end.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Norrano.Hardware.Storage.Controller.RAID.Workers
{
    public class ScanRAIDCardBackgroundWorker : BackgroundWorker
    {
        #region Constructor

        public ScanRAIDCardBackgroundWorker()
        {
            this.WorkerReportsProgress = false;
            this.WorkerSupportsCancellation = false;
            this.DoWork += this.ScanRAIDCardBackgroundWorker_DoWork;
        }

        #endregion

        #region Event Handler

        private void ScanRAIDCardBackgroundWorker_DoWork(
            object sender,
            DoWorkEventArgs e)
        {
            List<RAIDCardBase> raidCards = null;

            // When sender is not a BackgroundWorker, the handler returns with e.Result left unset.
            if (!(sender is BackgroundWorker))
            {
                return;
            }

            raidCards = new List<RAIDCardBase>();

            RAIDCardManagement card_mgmt = new RAIDCardManagement();
            card_mgmt.Get(ref raidCards);

            e.Result = raidCards;
        }

        #endregion
    }
}
