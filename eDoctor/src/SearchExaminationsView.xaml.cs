using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
        /// Loads the markup, which declares the header, the referrals grid and the examination
        /// search.
        /// </summary>
        public SearchExaminationsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each key press searches the referred examinations by the text typed so far.
        /// </summary>
        private void txtExamination_KeyUp(object sender, KeyEventArgs e)
        {
            ((SearchExaminationViewModel)DataContext).KeyDownCommand.Execute(txtExamination.Text);
        }
    }
}
