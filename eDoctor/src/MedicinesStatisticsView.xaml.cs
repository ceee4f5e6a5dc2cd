using eDoctor.Common;
using eDoctor.ViewModel;

namespace eDoctor
{
    public partial class MedicinesStatisticsView : PageBase
    {
        public MedicinesStatisticsView()
        {
            InitializeComponent();
            // The page opens on the list of all medicines, the grid that the export then writes.
            Loaded += (sender, e) => ((MedicinesStatisticsViewModel)DataContext).AllMedicineCommand.Execute(statMedicinesGridView);
        }
    }
}
