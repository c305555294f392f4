// Stand-in for MvvmCross's view presenter contract: shows and closes the view of a view model.
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(IMvxViewModel viewModel);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}
