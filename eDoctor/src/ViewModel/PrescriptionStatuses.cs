/*
 * Groups counts of executed, partially executed and prescribed prescriptions with an average
 * prescription cost as settable properties; Reset sets all four back to zero.
 */
using eDoctor.Common;
using eDoctor.Model;
using eDoctor.Repositories;
using GalaSoft.MvvmLight;
using System.Windows;

namespace eDoctor.ViewModel
{
    public class PrescriptionStatuses
    {
        public int ExecutedCount { get; set; }
        public int ExecutedPartiallyCount { get; set; }
        public int PrescribedCount { get; set; }
        public decimal PrescriptionCostAverage { get; set; }
        
        public void Reset()
        {
            ExecutedCount = 0;
            ExecutedPartiallyCount = 0;
            PrescribedCount = 0;
            PrescriptionCostAverage = decimal.Zero;
        }

    }
}
