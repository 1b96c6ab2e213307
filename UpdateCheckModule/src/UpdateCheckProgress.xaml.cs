/*
 * Code-behind for the update-check view: the view model arrives by constructor injection and is
 * stored as the DataContext, so XAML bindings and the ViewModel property share one object.
 */
using System.Windows.Controls;

namespace UpdateCheckModule
{
    /// <summary>
    /// Interaction logic for UpdateCheckProgress.xaml
    /// </summary>
    public partial class UpdateCheckProgress : UserControl, IUpdateCheckProgressView
    {
        public UpdateCheckProgress(IUpdateCheckProgressViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        public TordalorAppDeployInfrastructure.IViewModel ViewModel
        {
            get => (IUpdateCheckProgressViewModel) DataContext;
            set => DataContext = value;
        }
    }
}
