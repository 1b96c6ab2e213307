/*
 * A WPF user control whose view model is taken by constructor injection and kept in DataContext,
 * so bindings in the XAML read from it.
 */
using System.Windows.Controls;
using TordalorAppDeployInfrastructure;

namespace UpdateModule
{
  /// <summary>
  /// Interaction logic for UpdateProgress.xaml
  /// </summary>
  public partial class UpdateProgress : UserControl, IUpdateProgressView
    {
        public UpdateProgress(IUpdateProgressViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        #region Implementation of IView

        public IViewModel ViewModel
        {
            get
            {
                // DataContext must hold an IUpdateProgressViewModel or this cast throws.
                return (IUpdateProgressViewModel)DataContext;    
            }
            set
            {
                DataContext = value;
            }
        }

        #endregion
    }
}
