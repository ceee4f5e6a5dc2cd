using eDoctor.Common;

namespace eDoctor
{
    public partial class MedicinesStatisticsView : PageBase
    {
        public MedicinesStatisticsView()
        {
            InitializeComponent();
        }
    }
}
