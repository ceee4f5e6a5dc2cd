using System.Windows;
using System.Windows.Controls;
using eDoctor.Model;
using Telerik.Windows.Controls;
using eDoctor.Repositories;
using CommonServiceLocator;
using eDoctor.ViewModel;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls.GridView;
using System.Windows.Threading;

namespace eDoctor
{
    public partial class SearchExaminationsView : eDoctor.Common.PageBase
    {
        /// <summary>
        /// Only loads the markup, which declares the header and the referrals grid.
        /// </summary>
        public SearchExaminationsView()
        {
            this.InitializeComponent();
        }
    }
}
